/*
 * Splash screen view model that accumulates progress messages: each MessageUpdateEvent payload is
 * appended to Status as a new line ending in three dots, which the bound view shows.
 */
using System;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Splash.Views;
using Microsoft.Practices.Composite.Events;

namespace IPhoneRecovery.Splash.ViewModels
{
    public class SplashViewModel : BaseNotifyPropertyChanged, ISplashViewModel
    {
        private string status;

        public SplashViewModel(
          ISplashView view,
          IEventAggregator eventAggregator)
        {
            View = view;
            View.Model = this;
            
            eventAggregator.GetEvent<MessageUpdateEvent>()
                .Subscribe(e_ =>
                {
                    UpdateMessage(e_.Message);
                });
        }

        public ISplashView View { get; set; }

        public string Status
        {
            get
            {
                return status;
            }

            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }

        private void UpdateMessage(string message_)
        {
            // Null or empty messages are dropped. Since status starts null, a first message
            // "Loading modules" yields a newline followed by "Loading modules...", and each later
            // message adds another such line.
            if (string.IsNullOrEmpty(message_))
            {
                return;
            }
            Status += Environment.NewLine + message_ + "...";
        }
    }
}
