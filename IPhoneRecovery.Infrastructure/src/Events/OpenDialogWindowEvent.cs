/*
 * Declares a composite presentation event, typed on itself, that carries a dialog name.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace IPhoneRecovery.Infrastructure.Events
{
    public class OpenDialogWindowEvent : CompositePresentationEvent<OpenDialogWindowEvent>
    {
        /// <summary>
        /// Open dialog name
        /// </summary>
        public string Name { get; set; }
    }
}
