/*
 * A WPF user control that keeps its view model in DataContext, so XAML bindings see whichever
 * model is assigned.
 */
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Core.Views
{
    public partial class ModulesViewShell : UserControl, IModulesViewShell
    {
        public ModulesViewShell()
        {
            this.InitializeComponent();
        }

        public IModulesViewShellModel Model
        {
            // Returns null when DataContext is empty or holds an object that doesn't implement
            // IModulesViewShellModel.
            get { return this.DataContext as IModulesViewShellModel; }
            set { this.DataContext = value; }
        }
    }
}
