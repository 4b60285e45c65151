/*
 * User control that registers a named element with the injected skin manager when it loads, so the
 * current skin's resources apply to that element.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IPhoneRecovery.Core.Views
{
    public partial class BlankScreenControlView : UserControl, IPhoneRecovery.Infrastructure.Views.IBlankScreenControlView
    {
        private readonly IPhoneRecovery.ApplicationSettings.Common.IChangeSkinManager changeSkinManager;

        public BlankScreenControlView(IPhoneRecovery.ApplicationSettings.Common.IChangeSkinManager iChangeSkinManager)
        {
            this.changeSkinManager = iChangeSkinManager;

            this.InitializeComponent();
        }

        /// <summary>
        /// Runs on Loaded, well after construction, so the manager field is already set by then.
        /// </summary>
        private void DeviceConnectedUserControlView_OnLoaded(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(DeviceConnectedUserControl);
        }
    }
}
