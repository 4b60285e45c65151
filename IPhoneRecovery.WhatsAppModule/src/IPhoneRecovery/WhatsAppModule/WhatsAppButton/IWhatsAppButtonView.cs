/*
 * Button view contract whose settable model points back to this view through its own View
 * property.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.WhatsAppModule.WhatsAppButton
{
    public interface IWhatsAppButtonView : IButtonView
    {
       IWhatsAppButtonViewModel Model { get; set; }
   }
}
