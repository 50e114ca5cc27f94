using System.Collections.Generic;
using TMPro;
using UnityEngine;
using VRMeeting.Viverse.VFB.OMC;

namespace VRMeeting.Viverse.VFB.UI
{
    /// <summary>
    /// Lists the orgs of the user to pick from.
    /// </summary>
    public class VfbSelectOrgUiController : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI orgListText;

        protected VfbUserInfo userInfo;

        public void SetUserInfo(VfbUserInfo inUserInfo)
        {
            userInfo = inUserInfo;
            List<string> tempOrgIds = new List<string>();
            foreach (VfbOrgInfo tempOrg in inUserInfo.org)
            {
                tempOrgIds.Add(tempOrg.org_id);
            }
            orgListText.text = string.Join("\n", tempOrgIds);
        }
    }

    /// <summary>
    /// Lists the orgs of the user to pick a building from; the back button returns to the org selection.
    /// </summary>
    public class VfbSelectContainerUiController : VfbSelectOrgUiController
    {
        [SerializeField] private GameObject backBtn;

        public void SetBackBtnEnable(bool inEnable)
        {
            backBtn.SetActive(inEnable);
        }
    }

    /// <summary>
    /// Lists the user's orgs and buildings; the selected org is shown apart.
    /// </summary>
    public class VfbNewSelectContainerUiController : VfbSelectOrgUiController
    {
        [SerializeField] private TextMeshProUGUI containerListText;
        [SerializeField] private TextMeshProUGUI selectedOrgText;

        public void ShowAllContainers(VfbUserBuildingInfos inBuildingInfos)
        {
            List<string> tempBuildingIds = new List<string>();
            foreach (VfbUserBuildingInfo tempBuilding in inBuildingInfos.buildings)
            {
                tempBuildingIds.Add(tempBuilding.building_id + (tempBuilding.is_owner ? " (owner)" : ""));
            }
            containerListText.text = string.Join("\n", tempBuildingIds);
        }

        public void SelectFirstOrg()
        {
            selectedOrgText.text = (userInfo != null && userInfo.org != null && userInfo.org.Count > 0) ? userInfo.org[0].org_id : "";
        }
    }
}
