// Stand-in for UnityEngine.Analytics: events are dropped.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Returns nothing here, while Unity's CustomEvent returns an AnalyticsResult.
        /// </summary>
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
        }

        public static void Transaction(string productId, decimal amount, string currency)
        {
        }
    }
}
