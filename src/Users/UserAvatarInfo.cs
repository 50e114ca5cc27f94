/*
 * Per-user avatar record: which avatar is in use (the key, a preset index or the customized model
 * data), whether customized data and a snapshot picture have arrived, and the tracking and
 * lip-sync modes the avatar runs with.
 */
using UnityEngine;
using VRAvatar;
using VRAvatar.AvatarData;

namespace VRMeeting.Users
{
    public class UserAvatarInfo
    {
        public enum AvatarDataStatus
        {
            HasData,
            NoData,
        }

        public string AvatarKey;
        /// <summary>
        /// The preset avatar in use; -1 when the customized avatar is.
        /// </summary>
        public int AvatarIndex = -1;
        public AvatarDataStatus CustomizedAvatarDataStatus = AvatarDataStatus.NoData;
        public VRAvatarModelData CustomizedAvatarData;
        public VRAvatarModelData CurrentUsedAvatarData;
        /// <summary>
        /// Both status fields start at NoData and are kept apart from the fields they describe.
        /// </summary>
        public AvatarDataStatus AvatarSnapshotStatus = AvatarDataStatus.NoData;
        public Texture2D AvatarSnapshot;
        public IKType IkType;
        public EyeTrackingType EyeTrackingType;
        public LipSyncType LipSyncType;
    }
}
