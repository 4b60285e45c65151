/*
 * Messages recovery module that can also display results, given a custom sort string and timeline
 * flag.
 */
using IPhoneRecovery.Infrastructure.Services;

namespace IPhoneRecovery.MessagesModule.Services
{
    public interface IMessagesService : IRecoveryModule
    {
        void Display(string customSortTypeString, bool timeline);
    }
}
