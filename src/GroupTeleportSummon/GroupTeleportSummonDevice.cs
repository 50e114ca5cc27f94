using System.Collections.Generic;
using CommonComponent;

namespace VRMeeting.GroupTeleportSummon
{
    public static class GroupTeleportSummonDevice
    {
        /// <summary>
        /// key profile id, value the index of the zone the user's group was sent to
        /// </summary>
        public static Dictionary<string, int> UserZones { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Splits the room into groups, one id list per zone in zone order: records each user's zone and moves the
        /// local user to the zone of its group.
        /// </summary>
        public static void SeparateGroup(List<List<string>> inGroups)
        {
            string myId = VRMeetingDataManager.instance.UsersData.Me.Profile.Id;
            for (int i = 0; i < inGroups.Count; ++i)
            {
                foreach (string userId in inGroups[i])
                {
                    UserZones[userId] = i;
                    if (userId == myId)
                    {
                        VRSystem.instance.transform.position = VRMeetingSubregionManager.instance.Subregions[i].position;
                    }
                }
            }
        }
    }
}
