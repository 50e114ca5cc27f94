/*
 * Runs the breakout overview panel after setup. SetupInitData receives the region count, the
 * exclude-self and assignment choices, and the owner map, and has the view build the regions and
 * fill them. Checked users are moved into a region through the view, and the assign button tracks
 * how many users are checked. Starting the breakout turns each region's users into a list of
 * profile ids for GroupTeleportSummonDevice.SeparateGroup, then closes the panel. Search uses the
 * in-room keyboard: the non-VR path is driven by input-field callbacks and the VR path by key
 * presses, and both share searchKeyword as the active term.
 */
using System.Collections.Generic;
using UnityEngine;
using strange.extensions.mediation.impl;
using CommonComponent;
using VRMeeting.Events;
using VRMeeting.Users;
using CommonComponent.ObjectPool;
using VRMeeting.GroupTeleportSummon;
using VRMeeting.HostControl;
using VRMeeting.Viverse.OVI.OVIData;
using VRMeeting.Viverse.VFB.OMC;
using VRMeeting.Menu;
using Viverse.Communication;
using VRMeeting.Events.Avatar;
using VRMeeting.Events.GroupTeleportSummonEvents;
using VRMeeting.Events.HostControl;
using VRMeeting.Events.UI;
using VRMeeting.Events.Viverse;
using VRMeeting.Viverse.OVI;
using VRMeeting.Viverse.OVI.OVIApi.ViewModel;
using SmartLocalization;

namespace VRMeeting.UI.Breakout
{
    /// <summary>
    /// Add this to the Breakout Overview Panel
    /// Handle all event
    /// </summary>
    public class BreakoutOverviewUiController : MonoBehaviour
    {
        /// <summary>
        /// Most methods use this directly. Only SetupInitData and OnStartBreakoutBtnClick check it
        /// for null.
        /// </summary>
        [SerializeField]
        BreakoutOverviewUiView view;

        public BreakoutOverviewUiView View { get => view; }

        // [Set from Host Control]
        private int numOfRegions;

        /// <summary>
        /// Owns the in-room keyboard used for search, and every close path shuts it. When it is
        /// null, the keyboard steps are skipped and OnSearchButtonPress logs and returns.
        /// </summary>
        [SerializeField]
        BaseKeyBoardSpawner keyboardSpawner;

        // The number of regions. This number means the number of "send to panels"
        public int NumOfRegions { get => numOfRegions; }

        /// <summary>
        /// Replaced by reference in SetupInitData and handed back to the setup panel on Back, so
        /// the same map goes back and forth between the two panels.
        /// </summary>
        private Dictionary<string, VfbOwnerInfoBasic> spaceOwnerMap = new Dictionary<string, VfbOwnerInfoBasic>();
        public Dictionary<string, VfbOwnerInfoBasic> SpaceOwnerMap { get => spaceOwnerMap; }

        /// <summary>
        /// Keyword of the search currently applied, empty when none. It is used to reject repeating
        /// the same search and to prefill the VR keyboard.
        /// </summary>
        private string searchKeyword = string.Empty;
        /// <summary>
        /// Text typed on the non-VR keyboard. It is updated on each change and restored when the
        /// keyboard reopens.
        /// </summary>
        private string viewerKeyboardCache = string.Empty;

        /// <summary>
        /// numOfRegions and the owner map are set only here, so the assign dialog and the Back
        /// button depend on this having run.
        /// </summary>
        public void SetupInitData(int inNumRegions, bool inExculdeSelf, bool inIsAutoAssign, Dictionary<string, VfbOwnerInfoBasic> inMap)
        {
            Debug.Log("[BreakoutOverviewUiController][SetupInitData][Enter] inNumRegions : " + inNumRegions + ", inExculdeSelf : " + inExculdeSelf + ", inIsAutoAssign : " + inIsAutoAssign);
            numOfRegions = inNumRegions;
            spaceOwnerMap = inMap;

            if (null != view)
            {
                // Regions are created first. Then users are either auto-assigned using the
                // exclude-self choice, or the unassigned list is refreshed.
                view.CreateRegions(inNumRegions);

                if (inIsAutoAssign)
                {
                    view.AutoAssignUsersToRegions(inExculdeSelf);
                }
                else
                {
                    view.RefreshAllUnAssignedUsers();
                }
            }

            Debug.Log("[BreakoutOverviewUiController][SetupInitData][Leave]");
        }

        public void OnAssignUserBtnClick()
        {
            Debug.Log("[BreakoutOverviewUiController][OnAssignUserBtnClick][Enter]");

            // numOfRegions is still 0 if SetupInitData has not run.
            view.ShowAssignUsersDialog(true, numOfRegions, null);

            Debug.Log("[BreakoutOverviewUiController][OnAssignUserBtnClick][Leave]");
        }

        public void OnAssignRestUserBtnClick()
        {
            Debug.Log("[BreakoutOverviewUiController][OnAssignRestUserBtnClick][Enter]");

            view.CheckOnAllUnAssignedUsers();

            Debug.Log("[BreakoutOverviewUiController][OnAssignRestUserBtnClick][Leave]");
        }

        public void OnBackBtnClick()
        {
            Debug.Log("[BreakoutOverviewUiController][OnBackBtnClick][Enter]");
            // The in-room keyboard is closed first, as on close, so it does not stay open with
            // callbacks into a destroyed panel. The viewer is told the overview is closing, then
            // setup reopens with the same owner map, and only then is this panel destroyed.
            if (null != keyboardSpawner)
            {
                keyboardSpawner.CloseInRoomKeyboard();
            }
            EventBus.TriggerEvent(new VfbInformViewerCloseBrkoutOverviewPanelEvent());
            EventBus.TriggerEvent(new VfbShowBreakoutSetupPanelEvent(spaceOwnerMap));
            Destroy(this.gameObject);
            Debug.Log("[BreakoutOverviewUiController][OnBackBtnClick][Leave]");
        }

        public void OnCloseBtnClick()
        {
            Debug.Log("[BreakoutOverviewUiController][OnCloseBtnClick][Enter]");

            // Same teardown order as Back, but setup is not reopened.
            if (null != keyboardSpawner)
            {
                keyboardSpawner.CloseInRoomKeyboard();
            }

            EventBus.TriggerEvent(new VfbInformViewerCloseBrkoutOverviewPanelEvent());
            Destroy(this.gameObject);

            Debug.Log("[BreakoutOverviewUiController][OnCloseBtnClick][Leave]");
        }

        /// <summary>
        /// The assign button is enabled only when at least one user is checked, and its label shows
        /// that count. Example: 3 checked users enable it with 3; none, or a null list, disables it
        /// with 0.
        /// </summary>
        public void CheckCanEnableAssignBtn()
        {
            Debug.Log("[BreakoutOverviewUiController][CheckCanEnableAssignBtn][Enter]");

            int numOfAssignUsers = 0;
            List<SingleBreakoutUserUiController> users = view.GetAllCheckedUsers();
            bool toActivate = false;
            if (null == users)
            {
                toActivate = false;
            }
            else
            {
                numOfAssignUsers = users.Count;
                
                if (users.Count > 0)
                {
                    toActivate = true;
                }
                else
                {
                    toActivate = false;
                }
            }

            view.EnableAssignUsersBtn(toActivate);
            view.UpdateAssignUserBtnText(numOfAssignUsers);
            Debug.Log("[BreakoutOverviewUiController][CheckCanEnableAssignBtn][Leave]");
        }

        public void AssignUsersToRegionAndRemoveFromUnAssignList(List<User> inUsers, int inRegionIndex)
        {
            Debug.Log("[BreakoutOverviewUiController][AssignUsersToRegionAndRemoveFromUnAssignList][Enter]");
            // The users are placed in the region and removed from the unassigned list before the
            // button is rechecked, so the button's count reflects who is still checked after the
            // move.
            view.AssignUsersToRegion(inUsers, inRegionIndex);
            view.RemoveUsersFromUnAssignedList(inUsers);
            CheckCanEnableAssignBtn();
            Debug.Log("[BreakoutOverviewUiController][AssignUsersToRegionAndRemoveFromUnAssignList][Leave]");
        }

        /// <summary>
        /// Removes each user from every region by profile id. It does not refresh the assign button
        /// or change the unassigned list.
        /// </summary>
        public void RemoveUsersFromAllRegion(List<User> inUsers)
        {
            Debug.Log("[BreakoutOverviewUiController][RemoveUsersFromAllRegion][Enter]");
            for(int i = 0; i < inUsers.Count; ++i)
            {
                view.RemoveUserFromAllRegions(inUsers[i].Profile.Id);
            }
            Debug.Log("[BreakoutOverviewUiController][RemoveUsersFromAllRegion][Leave]");
        }

        public void OnStartBreakoutBtnClick()
        {
            Debug.Log("[BreakoutOverviewUiController][OnStartBreakoutBtnClick][Enter]");
            if (null == view || null == view.Regions)
            {
                Debug.LogError("[BreakoutOverviewUiController][OnStartBreakoutBtnClick][Leave] view or view.Regions are null");
                return;
            }

            // The outer index matches the region index, and each region adds a list even when
            // empty, so the outer count equals view.Regions.Count. Example: A and B in region 0,
            // nobody in 1 and C in 2 give [[A, B], [], [C]].
            List<List<string>> data = new List<List<string>>();
            for(int i = 0; i < view.Regions.Count; ++i)
            {
                List<string> ids = new List<string>();

                if (null != view.Regions[i].UserDatasInRegion)
                {
                    foreach (KeyValuePair<string, User> userTmp in view.Regions[i].UserDatasInRegion)
                    {
                        // Null entries are skipped rather than sent as ids.
                        if (null != userTmp.Value)
                        {
                            ids.Add(userTmp.Value.Profile.Id);
                            Debug.Log("[BreakoutOverviewUiController][OnStartBreakoutBtnClick] User : " + userTmp.Value.Profile.Id + ", in region : " + i);
                        }
                    }
                }

                data.Add(ids);
            }

            // After the split is requested, the panel closes through the normal close path, which
            // also shuts the keyboard.
            GroupTeleportSummonDevice.SeparateGroup(data);
            OnCloseBtnClick();

            Debug.Log("[BreakoutOverviewUiController][OnStartBreakoutBtnClick][Leave]");
        }
#region For Search ==============================================================================
        public void OnSearchTextFieldPress()
        {
            Debug.Log("[OnSearchButtonPress][OnSearchTextFieldPress][Enter]");

            if (keyboardSpawner != null)
            {
                ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetPrivate(false);
                // Search callbacks are wired only when IsCurrentKeyboardUsed reports true after
                // this open. Otherwise the keyboard is open with no search hooks.
                keyboardSpawner.CreateOrReOpenInRoomKeyboard(null, CurrentKeyboardPlace.Room);

                if (VRSystem.instance.IsNonVRMode)
                {
                    // When non VR
                    if (keyboardSpawner.IsCurrentKeyboardUsed())
                    {
                        // Non-VR: the search field becomes the input target, and Enter and text
                        // changes route to this controller. The close callback restores the hint,
                        // and the cached text is put back so typing resumes where it stopped.
                        ManagerComponent<MultiLanguageKeyboardManager>.Instance.RegisterInputField(view.GetSearchField());
                        ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetKeyboardLanguage(KeyboardLanguageType.TARGET_INPUTFIELD);
                        ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetKeyPressedCallback(OnViewerCanvasEnterKeyPressed);
                        ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetInputStringChangedCallback(OnViewerKeyboardInputChange);
                        keyboardSpawner.AddOnCloseBtnClickedCallback(OnViewerCanvasKeyboardClose);
                        ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetText(viewerKeyboardCache);
                    }
                }
                else
                {
                    // When VR
                    if (keyboardSpawner.IsCurrentKeyboardUsed())
                    {
                        // VR: the keyboard starts with the active keyword, and each key press goes
                        // to OnKeyPress.
                        ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetText(searchKeyword);
                        ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetKeyPressedCallback(OnKeyPress);
                    }
                }
            }

            Debug.Log("[OnSearchButtonPress][OnSearchTextFieldPress][Leave]");
        }

        public void OnSearchButtonPress()
        {
            Debug.Log("[BreakoutOverviewUiController][OnSearchButtonPress][Enter]");

            if (keyboardSpawner == null)
            {
                Debug.LogError("[BreakoutOverviewUiController][OnSearchButtonPress] No keyboardSpawner");
                return;
            }

            // The keyword comes from the search field in non-VR mode and from the keyboard buffer
            // in VR.
            string inputStr = "";
            if (VRSystem.instance.IsNonVRMode)
            {
                inputStr = view.GetSearchFieldText();
            }
            else
            {
                inputStr = ManagerComponent<MultiLanguageKeyboardManager>.Instance.GetText();
            }

            // The keyboard closes before the checks, so even a rejected search closes it.
            keyboardSpawner.CloseInRoomKeyboard();

            // The field's default hint is no keyword, so it counts as empty input.
            if (string.IsNullOrEmpty(inputStr) || inputStr == view.GetDefaultSearchHint())
            {
                Debug.LogError("[BreakoutOverviewUiController][OnSearchButtonPress][Leave] Empty search keyword.");
                return;
            }

            // Same keyword
            if (searchKeyword == inputStr)
            {
                // An identical keyword leaves the current results and buttons untouched.
                Debug.LogError("[BreakoutOverviewUiController][OnSearchButtonPress][Leave] Same keyword.");
                return;
            }

            // The keyword is written into the field so the field shows what was searched,
            // including text typed on the VR keyboard.
            view.SetSearchFieldText(inputStr);
            DoSearch(inputStr);

            // The search and stop-search buttons swap, so only stop is offered while a search is
            // applied.
            view.SetSearchBtnActive(false);
            view.SetStopSearchBtnActive(true);

            Debug.Log("[BreakoutOverviewUiController][OnSearchButtonPress][Leave]");
        }

        public void OnStopSearchButtonPress()
        {
            Debug.Log("[BreakoutOverviewUiController][OnStopSearchButtonPress][Enter]");

            if (keyboardSpawner != null)
            {
                keyboardSpawner.CloseInRoomKeyboard();
            }

            // Set default search hint text on the text field of bottom panel
            string defaultHint = view.GetDefaultSearchHint();
            view.SetSearchFieldText(defaultHint);

            // StopSearch clears both the keyword and the cache, so the same word can be searched
            // again afterwards.
            StopSearch();
            view.SetSearchBtnActive(true);
            view.SetStopSearchBtnActive(false);
            view.SetNoSearchResultObjActive(false);

            Debug.Log("[BreakoutOverviewUiController][OnStopSearchButtonPress][Leave]");
        }

        private void OnKeyPress(MultiLanguageKeyboardBaseController.KeyType type, string text)
        {
            // Every key press raises a ClickEvent, not only the keys that search.
            ClickEvent clickEvt = new ClickEvent();
            EventBus.TriggerEvent(clickEvt);

            if (type == MultiLanguageKeyboardBaseController.KeyType.OUTPUT ||
                type == MultiLanguageKeyboardBaseController.KeyType.ENTER)
            {
                // When Output or Enter, run the search
                OnSearchButtonPress();
            }
        }

        private void OnViewerCanvasEnterKeyPressed(MultiLanguageKeyboardBaseController.KeyType keyType, string enterString)
        {
            Debug.Log("[BreakoutOverviewUiController][OnViewerCanvasEnterKeyPressed][Enter]");

            if (keyType == MultiLanguageKeyboardBaseController.KeyType.ENTER)
            {
                keyboardSpawner.CloseInRoomKeyboard();

                // With an empty cache the field text is ignored, so whatever the field shows, such
                // as the default hint, is not searched.
                string inputStr = viewerKeyboardCache.Length > 0 ? view.GetSearchFieldText() : "";

                if (string.IsNullOrEmpty(inputStr))
                {
                    Debug.LogError("[BreakoutOverviewUiController][OnViewerCanvasEnterKeyPressed][Leave] Empty keyword.");
                    return;
                }

                // Same keyword
                if (searchKeyword == inputStr)
                {
                    Debug.LogError("[BreakoutOverviewUiController][OnViewerCanvasEnterKeyPressed][Leave] Same keyword.");
                    return;
                }

                // Unlike the button path, the field is not rewritten here, because
                // OnViewerKeyboardInputChange has already copied the typed text into it.
                DoSearch(inputStr);

                view.SetSearchBtnActive(false);
                view.SetStopSearchBtnActive(true);
            }
        }

        private void OnViewerKeyboardInputChange(string inStr)
        {
            // Each change updates both the cache and the visible field, which the Enter path and
            // the reopen path read.
            viewerKeyboardCache = inStr;
            view.SetSearchFieldText(inStr);
        }

        /// <summary>
        /// When Viewer PC version close the keyboard popup on Search panel
        /// </summary>
        private void OnViewerCanvasKeyboardClose()
        {
            Debug.Log("[BreakoutOverviewUiController][OnKeyboardClose][Enter]");

            if (keyboardSpawner != null)
            {
                // The callback unregisters itself, so it fires once per keyboard session.
                // OnSearchTextFieldPress adds it again on the next open.
                keyboardSpawner.RemoveOnCloseBtnClickedCallback(OnViewerCanvasKeyboardClose);
            }

            // The hint returns only when nothing is typed and no search is active. Otherwise the
            // field keeps its text.
            if (viewerKeyboardCache.Length == 0 && searchKeyword.Length == 0)
            {
                string defaultHint = view.GetDefaultSearchHint();
                view.SetSearchFieldText(defaultHint);
            }

            Debug.Log("[BreakoutOverviewUiController][OnKeyboardClose][Leave]");
        }

        /// <summary>
        /// Do search btn press, set search or clear data with current search bar keyword
        /// </summary>
        private void DoSearch(string inKeyword)
        {
            // Stored before searching, so even a search with zero results becomes the active
            // keyword, and repeating it is rejected.
            searchKeyword = inKeyword;

            // search
            if (view.SearchUsers(inKeyword) > 0)
            {
                view.SetNoSearchResultObjActive(false);
            }
            // cant find results
            else
            {
                view.SetNoSearchResultObjActive(true);
            }
        }

        /// <summary>
        /// Stop search btn press, clear search text, search result
        /// </summary>
        private void StopSearch()
        {
            searchKeyword = "";
            viewerKeyboardCache = "";
            // All users are made visible again, which undoes the search filtering.
            view.SetAllUsersVisible(true);
        }
#endregion ==============================================================================
    }
}
