#region

using MixModes.Synergy.VisualFramework.Windows;

#endregion

namespace IPhoneRecovery.Core.Views {
    /// <summary>
    ///     Interaction logic for PurchaseDialogWindow.xaml
    /// </summary>
    public partial class PurchaseDialogWindow : DialogCustomWindow {

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the PurchaseDialogWindow class.
        /// </summary>
        public PurchaseDialogWindow() {
            // Loads the XAML markup; until it runs, MainGrid is null and the window has no
            // content.
            InitializeComponent();
        }

        #endregion
    }
}
