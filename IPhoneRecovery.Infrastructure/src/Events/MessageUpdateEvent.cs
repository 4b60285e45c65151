/*
 * Aggregator event whose payload is this class, carrying message text plus flags for main-message,
 * clear-all and replace-last handling.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;

    public class MessageUpdateEvent : CompositePresentationEvent<MessageUpdateEvent>
    {
        /// <summary>
        /// The flags start false, and Message stays null until a publisher sets it.
        /// </summary>
        public MessageUpdateEvent()
        {
            this.MainMessage = false;
            this.ClearMessages = false;
            this.ReplaceLastMessage = false;
        }

        public bool MainMessage { get; set; }
        public string Message { get; set; }
        public bool ClearMessages { get; set; }

        public bool ReplaceLastMessage { get; set; }
    }
}
