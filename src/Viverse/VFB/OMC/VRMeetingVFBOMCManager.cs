using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRMeeting.Viverse.VFB.OMC
{
    /// <summary>
    /// Asks the org management service about buildings and spaces; each call fires exactly one callback.
    /// </summary>
    public class VRMeetingVFBOMCManager : CommonComponent.ManagerComponent<VRMeetingVFBOMCManager>
    {
        [Serializable]
        private class GetUserBuildingsInputData
        {
            public string userId;
        }

        [Serializable]
        private class GetSpaceInfoInputData
        {
            public string token;
        }

        /// <summary>
        /// key space token, value the last answer
        /// </summary>
        private Dictionary<string, VfbSpaceInfo> spaceInfos = new Dictionary<string, VfbSpaceInfo>();

        public void GetUserBuildings(string inUserId, Action<VfbUserBuildingInfos> inCb, Action<ErrorResponse> inErrCb)
        {
            GetUserBuildingsInputData tempInput = new GetUserBuildingsInputData();
            tempInput.userId = inUserId;
            new VrMeetingWebServiceHelper().PostRequest("/api/omc/user-buildings", tempInput,
                (string inStr) => inCb?.Invoke(JsonUtility.FromJson<VfbUserBuildingInfos>(inStr)),
                (string inErr) => inErrCb?.Invoke(new ErrorResponse { message = inErr }));
        }

        /// <summary>
        /// Answers from the last answer for the space unless inForceRefresh asks the service again.
        /// </summary>
        public void GetSpaceInfo(string inToken, Action<VfbSpaceInfo> inCb, Action<ErrorResponse> inErrCb, bool inForceRefresh)
        {
            if (!inForceRefresh && spaceInfos.ContainsKey(inToken))
            {
                inCb?.Invoke(spaceInfos[inToken]);
                return;
            }

            GetSpaceInfoInputData tempInput = new GetSpaceInfoInputData();
            tempInput.token = inToken;
            new VrMeetingWebServiceHelper().PostRequest("/api/omc/space-info", tempInput,
                (string inStr) =>
                {
                    spaceInfos[inToken] = JsonUtility.FromJson<VfbSpaceInfo>(inStr);
                    inCb?.Invoke(spaceInfos[inToken]);
                },
                (string inErr) => inErrCb?.Invoke(new ErrorResponse { message = inErr }));
        }
    }
}
