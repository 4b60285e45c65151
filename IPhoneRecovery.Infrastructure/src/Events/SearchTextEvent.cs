/*
 * Composite event used as its own payload: search text plus a Type naming a tab item.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using System;

    using Microsoft.Practices.Composite.Presentation.Events;

    public class SearchTextEvent : CompositePresentationEvent<SearchTextEvent>
    {
        public string Text { get; set; }
        public Type TabItemType { get; set; }
    }
}
