/*
 * Empty class whose only member is a parameterless constructor with no body.
 */
namespace IPhoneRecovery.Infrastructure.Services
{
    public class IDashboardButtonViewModel
    {
        public IDashboardButtonViewModel()
        {
        }
    }
}
