// Stand-in for UnityEngine.Analytics (Unity Analytics service, not available here): an event is printed to the log with its data and sent nowhere.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled,
        TooManyItems,
        SizeLimitReached,
        TooManyRequests,
        InvalidData,
        UnsupportedPlatform,
    }

    public static partial class AnalyticsEvent
    {
        public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null)
        {
            string data = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + ": " + p.Value));
            Debug.Log("Analytics event " + customEventName + " {" + data + "}");
            return AnalyticsResult.Ok;
        }
    }
}
