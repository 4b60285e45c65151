/*
 * Aggregator event whose payload names the Type of the tab item to select.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using System;

    using Microsoft.Practices.Composite.Presentation.Events;

    public class TabControlSelectedItemUpdateEvent : CompositePresentationEvent<TabControlSelectedItemUpdateEvent>
    {
        public Type SelectedItemType { get; set; }
    }
}
