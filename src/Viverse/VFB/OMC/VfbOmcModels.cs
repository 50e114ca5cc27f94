using System;
using System.Collections.Generic;

namespace VRMeeting.Viverse.VFB.OMC
{
    [Serializable]
    public class ErrorResponse
    {
        public string message;

        public override string ToString()
        {
            return message;
        }
    }

    /// <summary>
    /// A building (container) of the user's orgs; building_id is the container's room token.
    /// </summary>
    [Serializable]
    public class VfbUserBuildingInfo
    {
        public string building_id;
        public bool is_owner;
    }

    [Serializable]
    public class VfbUserBuildingInfos
    {
        public List<VfbUserBuildingInfo> buildings;
    }

    [Serializable]
    public class VfbSpace
    {
        public bool is_owner;
    }

    [Serializable]
    public class VfbSpaceInfo
    {
        public VfbSpace space;
    }

    /// <summary>
    /// The owner of a space.
    /// </summary>
    [Serializable]
    public class VfbOwnerInfoBasic
    {
        public string id;
        public string name;
    }

    [Serializable]
    public class VfbOrgInfo
    {
        public string org_id;
    }

    /// <summary>
    /// The orgs the user belongs to.
    /// </summary>
    [Serializable]
    public class VfbUserInfo
    {
        public List<VfbOrgInfo> org;
    }
}
