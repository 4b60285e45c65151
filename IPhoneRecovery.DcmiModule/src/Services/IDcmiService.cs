using IPhoneRecovery.Infrastructure.Services;

namespace IPhoneRecovery.DcmiModule.Services
{
    /// <summary>
    /// The recovery module for photos and videos.
    /// </summary>
    public interface IDcmiService : IRecoveryModule
    {
    }
}
