/*
 * A button view model exposes, read-only, the view paired with it.
 */
namespace IPhoneRecovery.WhatsAppModule.WhatsAppButton
{
    public interface IWhatsAppButtonViewModel
    {
         IWhatsAppButtonView View { get; }
    }
}
