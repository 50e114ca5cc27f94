using System;
using System.Collections.Generic;
using UnityEngine;
using VRMeeting.Viverse.VFB.OMC;

namespace VRMeeting.UI.Breakout
{
    /// <summary>
    /// Add this to the Breakout Setup Panel beside its view: Next opens the overview with what the host picked.
    /// </summary>
    public class BreakoutDisscussionSetupUiController : MonoBehaviour
    {
        [SerializeField]
        BreakoutDisscussionSetupUiView view;

        [SerializeField]
        GameObject breakoutOverviewUiPrefab;

        private Dictionary<string, VfbOwnerInfoBasic> spaceOwnerMap = new Dictionary<string, VfbOwnerInfoBasic>();

        public void SetupInitData(Dictionary<string, VfbOwnerInfoBasic> inMap)
        {
            spaceOwnerMap = inMap;
        }

        public void OnNextBtnClick()
        {
            Debug.Log("[BreakoutDisscussionSetupUiController][OnNextBtnClick][Enter]");
            int numOfZones = 0;
            // The placeholder is not a number, so nothing opens until a number above zero is picked.
            if (Int32.TryParse(view.GetNnumOfZonesText(), out numOfZones) && numOfZones > 0)
            {
                GameObject overviewObj = Instantiate(breakoutOverviewUiPrefab);
                overviewObj.GetComponent<BreakoutOverviewUiController>().SetupInitData(numOfZones, view.IsExcludeSelfSwitchOnBtn(), view.IsChooseHowToAssignAutoBtn(), spaceOwnerMap);
                Destroy(this.gameObject);
            }
            Debug.Log("[BreakoutDisscussionSetupUiController][OnNextBtnClick][Leave]");
        }
    }
}
