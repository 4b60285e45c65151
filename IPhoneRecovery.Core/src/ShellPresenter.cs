/*
 * Acts as the view model of the shell window. It binds itself to the injected view and exposes
 * header texts and a loading flag for binding. Two event subscriptions turn the loading flag on
 * when a background operation starts and off when it completes, and both updates are delivered on
 * the UI thread. Callers must invoke RefreshLicenceInformationHeaderTitleText to rebuild the
 * licence header from the current settings, because nothing in this class does so automatically.
 */
using System.Globalization;
using Microsoft.Practices.Composite;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Utils;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.ApplicationSettings.Common;
using System;

namespace IPhoneRecovery.Core
{
    public class ShellPresenter : BaseNotifyPropertyChanged, IShellPresenter
    {
        #region Private fields

        private string selectedDeviceOrBackupNameHeaderTitleText;
        private string licenceInformationHeaderTitleText;        
        private bool loadingOverMainRegionContentControl;
       
        private IApplicationSettings applicationSettings;
        private IApplicationConfigurationLoader applicationConfigurationLoader;

        #endregion

        #region Constructor

        public ShellPresenter(IShellView view,
                              IEventAggregator eventAggregator,
                              IApplicationSettings applicationSettings,
                              IApplicationConfigurationLoader applicationConfigurationLoader)
        {
            View = view;
            // The view gets this presenter as its ViewModel before the subscriptions are made, so
            // binding is in place by the time the first loading event arrives.
            View.ViewModel = this;
            this.selectedDeviceOrBackupNameHeaderTitleText = string.Empty;
            this.licenceInformationHeaderTitleText = string.Empty;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;

            // With ThreadOption.UIThread the flag changes, and so does PropertyChanged, on the
            // dispatcher thread that WPF binding expects. If two operations overlap, the first
            // completion clears the flag while the other is still running.
            eventAggregator.GetEvent<BackgroundAsyncOperationStarted>().Subscribe(e => SetLoadingOverMainRegionContentControl(true), ThreadOption.UIThread);
            eventAggregator.GetEvent<BackgroundAsyncOperationCompleted>().Subscribe(e => SetLoadingOverMainRegionContentControl(false), ThreadOption.UIThread);
           
        }

        #endregion

        #region Public Properties

        public IShellView View { get; set; }

        #endregion

        #region Private Methods


        private void SetLoadingOverMainRegionContentControl(bool value)
        {
            LoadingOverMainRegionContentControl = value;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The property raises PropertyChanged only when the value actually changes, so repeated
        /// start events produce one notification.
        /// </summary>
        public bool LoadingOverMainRegionContentControl
        {
            get { return loadingOverMainRegionContentControl; }
            set
            {
                if (loadingOverMainRegionContentControl != value)
                {
                    loadingOverMainRegionContentControl = value;
                    OnPropertyChanged("LoadingOverMainRegionContentControl");
                }
            }
        }

        public string SelectedDeviceOrBackupNameHeaderTitleText
        {
            get { return selectedDeviceOrBackupNameHeaderTitleText; }
            set
            {
                if (selectedDeviceOrBackupNameHeaderTitleText != value)
                {
                    selectedDeviceOrBackupNameHeaderTitleText = value;
                    OnPropertyChanged("SelectedDeviceOrBackupNameHeaderTitleText");
                }
            }
        }

        public string LicenceInformationHeaderTitleText
        {
            get { return licenceInformationHeaderTitleText; }
            set
            {
                if (licenceInformationHeaderTitleText != value)
                {
                    licenceInformationHeaderTitleText = value;
                    OnPropertyChanged("LicenceInformationHeaderTitleText");
                }
            }
        }

        /// <summary>
        /// Free and Unlimited show only the mode name, giving for example "Free Version". Every
        /// other mode shows its numeric value as the device limit, except that a value of 6 is
        /// shown as "Unlimited". For example, a mode with value 3 and 1 registered device gives
        /// "&lt;mode name&gt; Version  1 of 3 Devices Registered", with two spaces after "Version".
        /// </summary>
        public void RefreshLicenceInformationHeaderTitleText()
        {
            if (applicationSettings.LicenseMode.Equals(ApplicationSettings.Licence.LicenseMode.Free)
                || applicationSettings.LicenseMode.Equals(ApplicationSettings.Licence.LicenseMode.Unlimited))
            {
                LicenceInformationHeaderTitleText = string.Format("{0} Version", applicationSettings.LicenseMode.ToString());
            }
            else
            {
                int LicenseModeNumber = (int)applicationSettings.LicenseMode;
                string deviceCount = LicenseModeNumber == 6 ? "Unlimited" : LicenseModeNumber.ToString(CultureInfo.InvariantCulture);
                LicenceInformationHeaderTitleText = string.Format("{0} Version  {1} of {2} Devices Registered", applicationSettings.LicenseMode.ToString(), applicationSettings.RegisteredDeviceCount, deviceCount);
            }
        }
        #endregion       
    }
}
