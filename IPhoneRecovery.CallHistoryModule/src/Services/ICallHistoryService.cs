/*
 * Call history recovery module interface, which adds Display with a sort type string and a
 * timeline flag.
 */
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Models;

namespace IPhoneRecovery.CallHistoryModule.Services
{
    public interface ICallHistoryService : IRecoveryModule
    {
        void Display(string customSortTypeString, bool timeline);
    }
}
