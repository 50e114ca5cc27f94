using System;
using VRMeeting.Viverse.VFB.OMC;

namespace VRMeeting.Users
{
    [Serializable]
    public class Profile
    {
        public string Id;
        public string Name;
        public string OrgId;
        public string ViveportId;
    }

    public class User
    {
        public Profile Profile = new Profile();
        public UserAvatarInfo AvatarInfo = new UserAvatarInfo();
        public VfbUserInfo MyVfbUserInfo;
    }

    /// <summary>
    /// The local user (Me).
    /// </summary>
    public class UsersData
    {
        public User Me { get; } = new User();
    }
}
