using System;

namespace talnenia.EntitlementDefinitions.EventsToasters
{
    /// <summary>
    /// One toaster definition of the entitlement: the event that triggers it and its display rules.
    /// Ordered by OrderId.
    /// </summary>
    public class EToastersEvent : IComparable<EToastersEvent>
    {
        public int EventId { get; set; }
        public int OrderId { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// Hours after a display during which only a higher priority toaster is shown.
        /// </summary>
        public int BlackoutPeriod { get; set; }
        /// <summary>
        /// Hours to wait after the event before its first display.
        /// </summary>
        public int Delayed { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsRecursive { get; set; }
        public bool RecheckConditionBeforeDisplay { get; set; }

        public int CompareTo(EToastersEvent other)
        {
            return other == null ? 1 : OrderId.CompareTo(other.OrderId);
        }
    }

    /// <summary>
    /// One display of a toaster, kept in the toaster history.
    /// </summary>
    public class EToastersHistoryRecord
    {
        public int EventID { get; set; }
        public int HintID { get; set; }
        public int Priority { get; set; }
        public bool Displayed { get; set; }
        public DateTime LastUpdated { get; set; }
    }

    /// <summary>
    /// One toaster waiting in the display queue.
    /// </summary>
    public class EBTDisplayObject
    {
        public string EventId { get; set; }
        public int HintId { get; set; }
        public int OrderId { get; set; }
        public int Priority { get; set; }
        public bool Displayed { get; set; }
        public DateTime DisplayDateTime { get; set; }
        public System.Collections.Generic.List<EToastersHistoryRecord> HistoryRecords { get; set; }
    }
}
