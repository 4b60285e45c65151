using IPhoneRecovery.Infrastructure.Services;

namespace IPhoneRecovery.CalendarsModule.Services
{
    /// <summary>
    /// The recovery module for calendars.
    /// </summary>
    public interface ICalendarsService : IRecoveryModule
    {
    }
}
