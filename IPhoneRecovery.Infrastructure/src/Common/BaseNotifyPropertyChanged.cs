using System.ComponentModel;

namespace IPhoneRecovery.Infrastructure.Common
{
    /// <summary>
    /// Base of the view models and bindable models: raises PropertyChanged for a property name.
    /// </summary>
    public abstract class BaseNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
