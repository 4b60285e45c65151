/*
 * Composite event used as its own payload, carrying a module name string.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;

    public class HomePageItemSelectedEvent : CompositePresentationEvent<HomePageItemSelectedEvent>
    {
        public string ModuleName { get; set; }
    }
}
