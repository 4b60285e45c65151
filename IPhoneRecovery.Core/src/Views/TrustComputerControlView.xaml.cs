/*
 * A user control for the trust-computer prompt. The constructor stores the injected services,
 * attaches the language dictionary and fills two text blocks from the resources. The Initialized
 * handler hands the named root element to the skin manager.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using System.Windows;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for TrustComputerControlView.xaml
    /// </summary>
    public partial class TrustComputerControlView : UserControl, ITrustComputerControlView
    {
        private readonly IConnectedDeviceProvider iConnectedDeviceProvider;
        private readonly IRegionManager regionManager;
        private readonly IServiceLocator serviceLocator;
        private readonly IAnalyticsApi analyticsApi;
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IApplicationCore applicationCore;


        #region Constructor

        /// <summary>
        /// Constructor container dependency injection to application
        /// </summary>
        public TrustComputerControlView(IEventAggregator eventAggregator, IApplicationCore applicationCore, IConnectedDeviceProvider iConnectedDeviceProvider, IRegionManager regionManager, IServiceLocator serviceLocator, IAnalyticsApi analyticsApi, IChangeSkinManager changeSkinManager)
        {
            // Set before InitializeComponent because the Initialized handler that reads it can
            // fire inside that call.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.iConnectedDeviceProvider = iConnectedDeviceProvider;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.analyticsApi = analyticsApi;
            this.changeSkinManager = changeSkinManager;
            this.applicationCore = applicationCore; 
            // Must come before the two FindResource calls, which throw if a key cannot be found.
            LanguagesManager.SetLanguageDictionary(this.Resources);
            // The text is copied once rather than bound, so both blocks keep the strings present
            // at construction even if the resources change later.
            TrustComputerControlViewMainTextPart1.Text = (string)FindResource("TrustComputerControlViewMainTextPart1");
            TrustComputerControlViewMainTextPart2.Text = (string)FindResource("TrustComputerControlViewMainTextPart2");
        }
        #endregion

        #region Private methods
        private void TrustComputerControlView_OnInitialized(object sender, EventArgs e)
        {
            // TrustComputerUserControl is the root element named in markup.
            changeSkinManager.AddSkinResource(TrustComputerUserControl);
        }
        #endregion
    }
}
