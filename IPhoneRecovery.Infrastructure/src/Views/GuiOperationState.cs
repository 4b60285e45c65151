/*
 * Steps passed to the encrypted backup window's ShowPageAccordingToState, which show or cancel the
 * password entry and password cracking views.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public enum GuiOperationState
    {
        DisplayEnterPasswordView,
        CancelEnterPasswordView,
        DisplayPasswordCrackingView,
        CancelPasswordCrackingView,
        CrackPasswordCrackingView
    }
}
