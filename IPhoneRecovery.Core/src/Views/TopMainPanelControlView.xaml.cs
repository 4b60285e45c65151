/*
 * Code-behind for the top main panel. It stores the skin manager, loads its XAML, and exposes its
 * view model as Model through DataContext. When the panel is initialized, its root element is
 * registered with the skin manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for TopMainPanelControlView.xaml
    /// </summary>
    public partial class TopMainPanelControlView : ITopMainPanelControlView
    {
        #region implementation of Constructors and Destructors

        /// <summary>
        /// implementation of changeSkinManager
        /// </summary>
        private IChangeSkinManager changeSkinManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Create a new instance of <see cref="TopMainPanelControlView"/>.
        /// </summary>
        public TopMainPanelControlView(IChangeSkinManager changeSkinManager)
        {
            // Set before InitializeComponent because the Initialized handler wired in the XAML can
            // run during that call.
            this.changeSkinManager = changeSkinManager;

            InitializeComponent();
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Gets or sets the <see cref="ITopMainPanelControlViewModel"/>.
        /// </summary>
        public ITopMainPanelControlViewModel Model
        {
            get
            {
                // Returns null when DataContext holds some other type.
                return DataContext as ITopMainPanelControlViewModel;
            }

            set
            {
                DataContext = value;
            }
        }

        #endregion

        #region Handlers

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Applies the current skin by registering the named root element created by
            // InitializeComponent.
            changeSkinManager.AddSkinResource(this.TopMainPanelUserControl);
        }
        #endregion
    }
}
