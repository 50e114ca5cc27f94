namespace VRMeeting
{
    public enum SettingsItemId
    {
        VisualQuality,
        Language,
    }
}

namespace VRMeeting.Events.PDS
{
    /// <summary>
    /// A setting the user changed; for the visual quality the value is a VisualQuality.
    /// </summary>
    public class PDSSettingsChangedEvent
    {
        public readonly SettingsItemId settingItemId;
        public readonly int newSettingValue;

        public PDSSettingsChangedEvent(SettingsItemId inSettingItemId, int inNewSettingValue)
        {
            settingItemId = inSettingItemId;
            newSettingValue = inNewSettingValue;
        }
    }
}
