using System;

namespace VRAvatar.AvatarData
{
    /// <summary>
    /// A customized avatar as the backend keeps it under its avatar key.
    /// </summary>
    [Serializable]
    public class VRAvatarModelData
    {
        public int gender;
        public string modelUrl;
    }
}
