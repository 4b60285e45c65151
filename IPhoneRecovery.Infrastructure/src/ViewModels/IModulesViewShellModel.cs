/*
 * Holds a settable view whose Model property points back to this model.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IModulesViewShellModel
    {
        IModulesViewShell View { get; set; }
    }
}
