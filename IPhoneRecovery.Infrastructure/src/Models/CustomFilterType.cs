/*
 * Filter choices. All is explicitly zero, so it is the enum's default value.
 */
namespace IPhoneRecovery.Infrastructure.Models
{
    public enum CustomFilterType  {
        All = 0,
        Retrieved,
        Recovered,
    };
}
