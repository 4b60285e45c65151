/*
 * Pairs with the injected button view by making itself the view's Model, which the view uses as
 * its DataContext.
 */
using IPhoneRecovery.Infrastructure.Common;

namespace IPhoneRecovery.WhatsAppModule.WhatsAppButton
{
    public class WhatsAppButtonViewModel : IWhatsAppButtonViewModel 
    {
        public WhatsAppButtonViewModel(IWhatsAppButtonView view)
        {
            View = view;
            View.Model = this;
        }
        
        public IWhatsAppButtonView View { get; set; }
    }
}
