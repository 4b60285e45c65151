/*
 * Composite event used as its own payload; Process is the process it carries.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using System.Diagnostics;

    using Microsoft.Practices.Composite.Presentation.Events;

    public class AddProcessToKillOnShutdownEvent : CompositePresentationEvent<AddProcessToKillOnShutdownEvent>
    {
        public Process Process { get; set; }
    }
}
