/*
 * Declares the WhatsApp service contract, which adds no members to IRecoveryModule.
 */
using IPhoneRecovery.Infrastructure.Services;

namespace IPhoneRecovery.WhatsAppModule.Services
{
    public interface IWhatsAppService : IRecoveryModule
    {
    }
}
