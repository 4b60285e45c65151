using IPhoneRecovery.Infrastructure.Services;

namespace IPhoneRecovery.InternetHistoryModule.Services
{
    /// <summary>
    /// The recovery module for Safari internet history.
    /// </summary>
    public interface IInternetHistoryService : IRecoveryModule
    {
    }
}
