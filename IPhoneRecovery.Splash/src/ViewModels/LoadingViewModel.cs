/*
 * Holds the state behind the loading window, which the view binds to after the constructor sets
 * this object as its Model. BackgroundAsyncOperation writes Percentage and Status from worker
 * progress, and MainStatus from SetMainStatus, which also clears Status. Each setter raises
 * PropertyChanged with no equality check. Both string properties turn null into an empty string.
 */
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Splash.Views;

namespace IPhoneRecovery.Splash.ViewModels
{
    public class LoadingViewModel : BaseNotifyPropertyChanged, ILoadingViewModel
    {
        private string _mainStatus;
        private string _status;

        public LoadingViewModel(ILoadingView view)
        {
            View = view;
            View.Model = this;

            // Goes through the setter, so PropertyChanged for IsIndeterminate is raised during
            // construction.
            IsIndeterminate = false;
        }

        public string Status
        {
            get
            {
                if (_status == null)
                {
                    _status = string.Empty;
                }
                return _status;
            }

            set
            {
                // Null becomes an empty string, matching the getter's lazy default.
                if (value == null)
                {
                    _status = string.Empty;
                }
                else
                {
                    _status = value;
                }
                OnPropertyChanged("Status");
            }
        }

        public string MainStatus
        {
            get
            {
                if (_mainStatus == null)
                {
                    _mainStatus = string.Empty;
                }
                return _mainStatus;
            }

            set
            {
                if (value == null)
                {
                    _mainStatus = string.Empty;
                }
                else
                {
                    _mainStatus = value;
                }
                OnPropertyChanged("MainStatus");
            }
        }

        public ILoadingView View { get; set; }

        private double _percentage;

        /// <summary>
        /// No range check: a reported percentage such as 40 from ReportProgress(40) is stored as
        /// is.
        /// </summary>
        public double Percentage
        {
            get
            {
                return _percentage;
            }
            set
            {
                _percentage = value;
                OnPropertyChanged("Percentage");
            }
        }

        private bool _isIndeterminate;

        public bool IsIndeterminate
        {
            get
            {
                return _isIndeterminate;
            }
            set
            {
                _isIndeterminate = value;
                OnPropertyChanged("IsIndeterminate");
            }
        }
    }
}
