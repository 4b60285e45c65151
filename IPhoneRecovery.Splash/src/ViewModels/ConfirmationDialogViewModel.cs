/*
 * View model for a confirmation dialog: the constructor links itself to the given view as its
 * Model, and HeaderText and BodyText hold the texts the dialog binds to. Both properties turn null
 * into an empty string on read and write. They raise PropertyChanged on every set, even when the
 * value is unchanged.
 */
using System.Timers;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Splash.ViewModels
{
    public class ConfirmationDialogViewModel : BaseNotifyPropertyChanged, IConfirmationDialogViewModel
    {
        private readonly IEventAggregator eventAggregator;

        public ConfirmationDialogViewModel(
            IConfirmationDialogView view,
            IEventAggregator eventAggregator)
        {
            View = view;
            View.Model = this;
            this.eventAggregator = eventAggregator;
        }

        public IConfirmationDialogView View { get; set; }

        private string _headerText;

        public string HeaderText
        {
            // Lazily replaces a null backing field, so the getter never returns null.
            get
            {
                if (_headerText == null)
                {
                    _headerText = string.Empty;
                }
                return _headerText;
            }

            // Setting null stores an empty string, so HeaderText = null reads back as an empty
            // string.
            set
            {
                if (value == null)
                {
                    _headerText = string.Empty;
                }
                else
                {
                    _headerText = value;
                }
                OnPropertyChanged("HeaderText");
            }
        }

        private string _bodyText;

        public string BodyText
        {
            get
            {
                if (_bodyText == null)
                {
                    _bodyText = string.Empty;
                }
                return _bodyText;
            }

            // Same null-to-empty rule as HeaderText.
            set
            {
                if (value == null)
                {
                    _bodyText = string.Empty;
                }
                else
                {
                    _bodyText = value;
                }
                OnPropertyChanged("BodyText");
            }
        }
    }
}
