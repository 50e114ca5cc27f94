using System;

namespace VRMeeting.Data
{
    /// <summary>
    /// A meeting space of an org: a container (building), or a persistent or dynamic space that belongs to one.
    /// </summary>
    [Serializable]
    public class OrgMeetingAndTypeModel
    {
        public string roomToken;
        /// <summary>
        /// "container", "persistent" or "dynamic"
        /// </summary>
        public string orgMeetingType;
        public string belongToContainer;
    }

    [Serializable]
    public class OrgMeetingAndTypeModels
    {
        public OrgMeetingAndTypeModel[] meetings;
    }
}
