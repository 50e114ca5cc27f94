using System.Collections.Generic;
using VRMeeting.Viverse.VFB.OMC;

namespace VRMeeting.Events.Viverse
{
    public class VfbInformViewerCloseBrkoutOverviewPanelEvent
    {
    }

    /// <summary>
    /// Opens the breakout setup panel; the map holds the space owners by profile id.
    /// </summary>
    public class VfbShowBreakoutSetupPanelEvent
    {
        public readonly Dictionary<string, VfbOwnerInfoBasic> spaceOwnerMap;

        public VfbShowBreakoutSetupPanelEvent(Dictionary<string, VfbOwnerInfoBasic> inSpaceOwnerMap)
        {
            spaceOwnerMap = inSpaceOwnerMap;
        }
    }
}
