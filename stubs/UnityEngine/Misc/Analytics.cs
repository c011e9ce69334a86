// Stand-in for the Unity engine: UnityEngine.Analytics (events are handed to AnalyticsEvent.Sent, nothing leaves the machine).
using System;
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2,
        TooManyItems = 3,
        SizeLimitReached = 4,
        TooManyRequests = 5,
        InvalidData = 6,
        UnsupportedPlatform = 7,
    }

    public static partial class AnalyticsEvent
    {
        public static event Action<string, IDictionary<string, object>> Sent;

        /// <summary>
        /// Each event only goes to the Sent handlers, and Ok comes back even with no handler
        /// attached; Unity Analytics instead passes the event to its service and can return codes
        /// such as NotInitialized or AnalyticsDisabled.
        /// </summary>
        private static AnalyticsResult Send(string eventName, IDictionary<string, object> data)
        {
            Sent?.Invoke(eventName, data ?? new Dictionary<string, object>());
            return AnalyticsResult.Ok;
        }

        private static IDictionary<string, object> With(IDictionary<string, object> eventData, string key, object value)
        {
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            if (value != null)
            {
                data[key] = value;
            }
            return data;
        }

        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null) => Send(eventName, eventData);

        public static AnalyticsResult FirstInteraction(string actionId = null, IDictionary<string, object> eventData = null) => Send("first_interaction", With(eventData, "action_id", actionId));

        public static AnalyticsResult LevelStart(string levelName, IDictionary<string, object> eventData = null) => Send("level_start", With(eventData, "level_name", levelName));

        public static AnalyticsResult LevelComplete(string levelName, IDictionary<string, object> eventData = null) => Send("level_complete", With(eventData, "level_name", levelName));

        public static AnalyticsResult LevelFail(string levelName, IDictionary<string, object> eventData = null) => Send("level_fail", With(eventData, "level_name", levelName));

        public static AnalyticsResult LevelUp(string newLevelName, IDictionary<string, object> eventData = null) => Send("level_up", With(eventData, "new_level_name", newLevelName));

        public static AnalyticsResult TutorialStep(int stepIndex, string tutorialId = null, IDictionary<string, object> eventData = null) => Send("tutorial_step", With(With(eventData, "step_index", stepIndex), "tutorial_id", tutorialId));
    }
}
