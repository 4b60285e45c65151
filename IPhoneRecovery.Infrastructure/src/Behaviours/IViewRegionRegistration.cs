/*
 * Declares a contract for types that report a region name through a read-only string.
 */
namespace IPhoneRecovery.Infrastructure.Behaviours
{
    public interface IViewRegionRegistration
    {
        string RegionName { get; }
    }
}
