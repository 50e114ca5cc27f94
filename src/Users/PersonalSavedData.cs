using System;

namespace VRMeeting.Users
{
    [Serializable]
    public class PersonalSetting
    {
        /// <summary>
        /// The user's language, such as "en-US".
        /// </summary>
        public string preferedLanguage = "en-US";
    }

    [Serializable]
    public class PersonalData
    {
        public PersonalSetting setting = new PersonalSetting();
    }

    /// <summary>
    /// What the local user keeps on this device.
    /// </summary>
    public class PersonalSavedData
    {
        public PersonalData CurrentData = new PersonalData();
    }
}
