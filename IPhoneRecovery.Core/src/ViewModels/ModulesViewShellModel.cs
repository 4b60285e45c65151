/*
 * Links a shell view and its model both ways: the constructor keeps the view and sets the view's
 * Model to this instance.
 */
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Core.ViewModels
{
    public class ModulesViewShellModel : IModulesViewShellModel
    {
        public ModulesViewShellModel(IModulesViewShell view)
        {
            View = view;
            View.Model = this;
        }

        public IModulesViewShell View { get; set; }

    }
}
