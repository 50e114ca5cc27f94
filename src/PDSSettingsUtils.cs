using UnityEngine;

namespace VRMeeting
{
    public enum VisualQuality
    {
        Low,
        Mid,
        High,
    }

    /// <summary>
    /// The user's settings kept on this device.
    /// </summary>
    public static class PDSSettingsUtils
    {
        private const string POLYGON_STREAMING_BUDGET_KEY = "PDSPolygonStreamingBudget";
        private const string VISUAL_QUALITY_KEY = "PDSVisualQuality";

        /// <summary>
        /// Turns on the features still in BETA (such as the polygon streaming budget setting).
        /// </summary>
        public static bool ForceBETAFeatureConfig = false;

        /// <summary>
        /// Sends the services' requests to their stage servers instead.
        /// </summary>
        public static bool ForceStageServerLocationConfig = false;

        /// <summary>
        /// The budget the user entered last, or "" when there is none.
        /// </summary>
        public static string LoadPolygonStreamingBudgetFromLocal()
        {
            return PlayerPrefs.GetString(POLYGON_STREAMING_BUDGET_KEY, "");
        }

        public static void SavePolygonStreamingBudgetLocally(string inBudget)
        {
            PlayerPrefs.SetString(POLYGON_STREAMING_BUDGET_KEY, inBudget);
            PlayerPrefs.Save();
        }

        public static VisualQuality GetVisualQuality()
        {
            return (VisualQuality)PlayerPrefs.GetInt(VISUAL_QUALITY_KEY, (int)VisualQuality.Mid);
        }
    }
}
