/*
 * Keeps the in-room roster: one local User, Me, held apart from a dictionary of the other users
 * keyed by player id. Users enter through AddOnlineUser and leave through RemoveOnlineUser. Each
 * per-field setter looks the id up through GetOnlineUser and writes only when the user is present,
 * so updates for unknown or departed ids are dropped without error. Setters for Me write to it
 * directly, and two of them return a log line describing the new value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRAvatar;
using VRMeeting.AvatarGestureEnum;
using VRMeeting.Viverse.VFB.OMC;

namespace VRMeeting.Users
{
    /// <summary>
    /// [Serializable] lets Unity's serializers read and write these public fields.
    /// </summary>
    [Serializable]
    public class Profile
    {
        public string Id;
        public string Name;
        public string OrgId;
        public string ViveportId;
    }

    public enum UserStatus
    {
        Offline,
        Online,
        Busy,
        Away,
    }

    /// <summary>
    /// Each User starts with its own Profile and UserAvatarInfo, so neither is null unless
    /// reassigned, and its status starts as Online.
    /// </summary>
    public class User
    {
        public Profile Profile = new Profile();
        public UserAvatarInfo AvatarInfo = new UserAvatarInfo();
        public VfbUserInfo MyVfbUserInfo;
        public UserStatus Status = UserStatus.Online;
        /// <summary>
        /// The friend graph data the user publishes (JSON).
        /// </summary>
        public string CommunityData;
        public int CaptionLanguage;
        public bool IsCaptionOrMeetingAvailable;
        public bool IsCaptionStarted;
        public AvatarPoseState UserAvatarPoseState;
        public float SitPoseHmdHeight;
        public bool IsMute;
        public bool IsAccept;
        public bool IsRecording;
        public bool IsHost;
        public bool IsBRBMode;
        public bool AllowPermissionRequest;
        public bool IsPlaying360Video;
        public bool IsPlaying360Image;
        public bool IsGuest;
        public bool IsExternalGuest;
    }

    /// <summary>
    /// The local user (Me) and the other users online in the room, by player id.
    /// </summary>
    public class UsersDataHandler
    {
        /// <summary>
        /// No method of this class places the Me object here; AddOnlineUser stores a newly created
        /// User.
        /// </summary>
        private readonly Dictionary<string, User> onlineUsers = new Dictionary<string, User>();

        public User Me { get; } = new User();

        /// <summary>
        /// The other users in the room; the local user is not among them.
        /// </summary>
        public User[] AllOnlineUsers => onlineUsers.Values.ToArray();

        /// <summary>
        /// Returns null both for a null id, which a dictionary lookup would reject with an
        /// exception, and for an id that is not in the roster.
        /// </summary>
        public User GetOnlineUser(string playerId)
        {
            return playerId != null && onlineUsers.TryGetValue(playerId, out User user) ? user : null;
        }

        /// <summary>
        /// Creates a fresh User with only id and name set. An existing entry for the same id is
        /// replaced, not merged, so its earlier field values are lost and references to the old
        /// User stop following the roster. A null id throws from the dictionary indexer.
        /// </summary>
        public User AddOnlineUser(string playerId, string playerName)
        {
            User user = new User();
            user.Profile.Id = playerId;
            user.Profile.Name = playerName;
            onlineUsers[playerId] = user;
            return user;
        }

        /// <summary>
        /// Removing an absent id does nothing; a null id throws.
        /// </summary>
        public void RemoveOnlineUser(string playerId)
        {
            onlineUsers.Remove(playerId);
        }

        /// <summary>
        /// Returns the log text instead of writing it and leaves logging to the caller; for
        /// example, Sit gives "[UsersData] My avatar pose state: Sit".
        /// </summary>
        public string SetMyAvatarPoseState(AvatarPoseState poseState)
        {
            Me.UserAvatarPoseState = poseState;
            return "[UsersData] My avatar pose state: " + poseState;
        }

        /// <summary>
        /// Same pattern for the height. The number is formatted with the current culture, so 1.2
        /// reads "1.2" under a culture whose decimal separator is a dot.
        /// </summary>
        public string SetMySitPoseHmdHeight(float height)
        {
            Me.SitPoseHmdHeight = height;
            return "[UsersData] My sit pose HMD height: " + height;
        }

        public void SetMyIsMute(bool isMute) => Me.IsMute = isMute;
        public void SetMyIsRecording(bool isRecording) => Me.IsRecording = isRecording;
        public void SetMyIsBRBMode(bool isBRBMode) => Me.IsBRBMode = isBRBMode;

        /// <summary>
        /// None of the setters below creates a User; each reaches only a player already added
        /// through AddOnlineUser.
        /// </summary>
        public void SetOnlineUserOrgId(string playerId, string value) => SetOnlineUser(playerId, user => user.Profile.OrgId = value);
        public void SetOnlineUserCommunityData(string playerId, string value) => SetOnlineUser(playerId, user => user.CommunityData = value);
        public void SetOnlineUserStatus(string playerId, UserStatus value) => SetOnlineUser(playerId, user => user.Status = value);
        public void SetOnlineUserCaptionLanguage(string playerId, int value) => SetOnlineUser(playerId, user => user.CaptionLanguage = value);
        public void SetOnlineUserIsCaptionOrMeetingAvailable(string playerId, bool value) => SetOnlineUser(playerId, user => user.IsCaptionOrMeetingAvailable = value);
        public void SetOnlineUserIsCaptionStarted(string playerId, bool value) => SetOnlineUser(playerId, user => user.IsCaptionStarted = value);
        public void SetOnlineUserAvatarPoseState(string playerId, AvatarPoseState value) => SetOnlineUser(playerId, user => user.UserAvatarPoseState = value);
        public void SetOnlineUserSitPoseHmdHeight(string playerId, float value) => SetOnlineUser(playerId, user => user.SitPoseHmdHeight = value);
        public void SetOnlineUserIkType(string playerId, IKType value) => SetOnlineUser(playerId, user => user.AvatarInfo.IkType = value);
        public void SetOnlineUserEyeTrackingType(string playerId, EyeTrackingType value) => SetOnlineUser(playerId, user => user.AvatarInfo.EyeTrackingType = value);
        public void SetOnlineUserLipSyncType(string playerId, LipSyncType value) => SetOnlineUser(playerId, user => user.AvatarInfo.LipSyncType = value);
        public void SetOnlineUserIsRecording(string playerId, bool value) => SetOnlineUser(playerId, user => user.IsRecording = value);
        public void SetOnlineUserIsHost(string playerId, bool value) => SetOnlineUser(playerId, user => user.IsHost = value);
        public void SetOnlineUserIsBRBMode(string playerId, bool value) => SetOnlineUser(playerId, user => user.IsBRBMode = value);
        public void SetOnlineUserAllowPermissionRequest(string playerId, bool value) => SetOnlineUser(playerId, user => user.AllowPermissionRequest = value);
        public void SetOnlineUserIsPlaying360Video(string playerId, bool value) => SetOnlineUser(playerId, user => user.IsPlaying360Video = value);
        public void SetOnlineUserIsPlaying360Image(string playerId, bool value) => SetOnlineUser(playerId, user => user.IsPlaying360Image = value);
        public void SetOnlineUserIsGuest(string playerId, bool value) => SetOnlineUser(playerId, user => user.IsGuest = value);
        public void SetOnlineUserIsExternalGuest(string playerId, bool value) => SetOnlineUser(playerId, user => user.IsExternalGuest = value);

        /// <summary>
        /// Common path for the per-field setters: GetOnlineUser also covers a null id, and the
        /// assignment runs only when the lookup finds a user.
        /// </summary>
        private void SetOnlineUser(string playerId, Action<User> set)
        {
            User user = GetOnlineUser(playerId);
            if (user != null)
            {
                set(user);
            }
        }
    }
}
