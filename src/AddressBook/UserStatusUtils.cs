using System;
using VRMeeting.Users;

namespace VRMeeting
{
    public static class AddressBookUtils
    {
        /// <summary>
        /// Whether users' online status comes from the friend graph (the community data players publish).
        /// </summary>
        public static bool IsSupportFriendGraph = true;
    }
}

namespace VRMeeting.AddressBook
{
    public static class UserStatusUtils
    {
        /// <summary>
        /// The status for a friend graph status string ("online", "busy", "away"); anything else is offline.
        /// </summary>
        public static UserStatus GetStatusType(string inStatus)
        {
            UserStatus status;
            return Enum.TryParse(inStatus, true, out status) ? status : UserStatus.Offline;
        }
    }
}

namespace VRMeeting.FriendGraph.Model
{
    public class UserRelationship
    {
        public string OnlineStatus;
    }
}
