/*
 * Drives the breakout overview screen: a panel of users not yet placed in any room, a set of room
 * (region) items, count labels, a dialog for placing checked users, and a name search over the
 * unassigned panel. A sibling BreakoutOverviewUiController is cached in Awake and handed to every
 * spawned item and to the dialog. The unassigned panel is rebuilt from scratch whenever an avatar
 * is created, another player leaves, or the app resumes. It skips anyone already held by a region,
 * so a user is in either the panel or a region. Localized labels are redrawn when the language
 * setting changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VRMeeting.Users;
using VRMeeting.Menu.InteractionMenu;
using TMPro;
using SmartLocalization;
using VRMeeting.Events.AvatarEvents;
using VRMeeting.Events.Multiplayer;
using VRMeeting.Events.PDS;
using CommonComponent;

namespace VRMeeting.UI.Breakout
{
    /// <summary>
    /// Expects a BreakoutOverviewUiController on the same GameObject. Without one, spawned items,
    /// the dialog and IsSpaceOwner all get a null controller.
    /// </summary>
    public class BreakoutOverviewUiView : MonoBehaviour
    {
        /// <summary>
        /// Parent for the spawned unassigned-user items. Each item is a clone of
        /// singleUserTemplate.
        /// </summary>
        [SerializeField] Transform usersRoot;
        [SerializeField] SingleBreakoutUserUiController singleUserTemplate;

        /// <summary>
        /// Parent for the spawned region items. Each item is a clone of singleRegionTemplate.
        /// </summary>
        [SerializeField] Transform regionsRoot;
        [SerializeField] SingleRegionItemController singleRegionTemplate;

        /// <summary>
        /// Dialog reused for every assignment request. ShowAssignUsersDialog refills its region
        /// dropdown and user list each time before toggling it.
        /// </summary>
        [SerializeField] BrkoutOvrAssignUsersDialogueController assignUserDialog;

        [SerializeField] InteractButton assignUsersBtn;

        /// <summary>
        /// The three count labels share one pattern: a localized label, with the number put in at
        /// {0} or appended.
        /// </summary>
        [SerializeField] private TextMeshProUGUI unAssignedUserNumText;
        [SerializeField] private TextMeshProUGUI assignedUserNumText;
        [SerializeField] private TextMeshProUGUI checkedUserNumText;

        [SerializeField] private TextMeshProUGUI breakoutOverviewTitleText;
        [SerializeField] private TextMeshProUGUI assignRestBtnText;
        [SerializeField] private TextMeshProUGUI startBreakoutBtnText;
        [SerializeField] private TextMeshProUGUI assignUserHintText;

        /// <summary>
        /// Search widgets are only toggled and read here. Whatever calls SearchUsers decides when
        /// each one shows.
        /// </summary>
        [SerializeField] private TMP_InputField searchFieldText;
        [SerializeField] private InteractButton searchBtn;
        [SerializeField] private InteractButton stopSearchBtn;
        [SerializeField] private GameObject noSearchResultObj;

        /// <summary>
        /// Region most recently matched by AssignUsersToRegion. It is kept across calls and passed
        /// to ReEnableSingleRegionGo.
        /// </summary>
        private GameObject targetRegionGo = null;
        /// <summary>
        /// Handle of the last started re-enable coroutine, so a newer request can stop it.
        /// </summary>
        private Coroutine delayReEnableTargetRegionGoCoroutine = null;
        /// <summary>
        /// Region the pending re-enable coroutine works on. It is reactivated if that coroutine is
        /// stopped midway.
        /// </summary>
        private GameObject delayReEnableRegionGo = null;

        // Cached variables
        BreakoutOverviewUiController uiController = null;

        // Runtime data
        List<SingleRegionItemController> regions = new List<SingleRegionItemController>();
        /// <summary>
        /// Unassigned-user items keyed by profile id. The key both prevents duplicates and lets
        /// removal by User find the item.
        /// </summary>
        Dictionary<string, SingleBreakoutUserUiController> usersDict = new Dictionary<string, SingleBreakoutUserUiController>();

        /// <summary>
        /// Localization keys read through LanguageManager each time a label is drawn, so a language
        /// switch only needs a redraw.
        /// </summary>
        const string TITLE_TEXT_L10N_KEY = "STRING_BreakoutOverview_Title";
        const string UNASSIGNED_USERS_NUMBER_TEXT_L10N_KEY = "STRING_BreakoutOverview_UnassignedUser";
        const string ASSIGNED_USERS_NUMBER_TEXT_L10N_KEY = "STRING_BreakoutOverview_AssignedUser";
        const string CHECKED_USERS_NUMBER_TEXT_L10N_KEY = "STRING_BreakoutOverview_CheckedUser";
        const string ASSIGN_REST_BTN_TEXT_L10N_KEY = "STRING_BreakoutOverview_AssignRest";
        const string START_BREAKOUT_BTN_TEXT_L10N_KEY = "STRING_BreakoutOverview_StartBreakout";
        const string ASSIGN_USER_HINT_TEXT_L10N_KEY = "STRING_BreakoutOverview_AssignUser_Hint";
        const string DEFAULT_SEARCH_HINT_TEXT_L10N_KEY = "STRING_RolesPermission_SearchFieldHint";


        /// <summary>
        /// Last checked count passed to UpdateAssignUserBtnText. Cached so SetupL10NTexts can
        /// redraw the label in a new language without asking the controller.
        /// </summary>
        int checkedUsersNum = 0;

        /// <summary>
        /// Returns the live list, not a copy, so callers see regions added later by CreateRegions.
        /// </summary>
        public List<SingleRegionItemController> Regions
        {
            get { return regions; }
        }

        private void Awake()
        {
            Debug.Log("[BreakoutOverviewUiView][Awake][Enter]");

            // Cached before any item is spawned, because CreateRegions and CreateUnAssignedUser
            // pass this reference to every item.
            uiController = GetComponent<BreakoutOverviewUiController>();

            // Disable all buttons at the beginning
            EnableAssignUsersBtn(false);

            // Resets the cached checked count to 0 and draws the checked label with it.
            UpdateAssignUserBtnText(0);

            // The unassigned and assigned counts drawn here are 0 at this point, since no items or
            // regions exist yet.
            SetupL10NTexts();

            Debug.Log("[BreakoutOverviewUiView][Awake][Leave]");
        }

        private void OnEnable()
        {
            Debug.Log("[BreakoutOverviewUiView][OnEnable][Enter]");

            // The three subscriptions are mirrored in OnDisable, so a hidden panel does not
            // rebuild itself on events.
            EventBus.StartListeningEvent<CreateAvatarEvent>(OnCreateAvatarEvent);
            EventBus.StartListeningEvent<OtherPlayerLeftRoomEvent>(OnOtherPlayerLeftRoomEvent);
            EventBus.StartListeningEvent<PDSSettingsChangedEvent>(OnPDSSettingsChangedEvent);

            // The pause callback is only registered when the lifecycle manager singleton exists.
            // The same guard applies when unregistering.
            if(null != VRMeetingAppLifeCycleManager.instance)
            {
                VRMeetingAppLifeCycleManager.instance.RegisterApplicationPauseCallback(VRMeetingAppLifeCyclePriority.BreakoutGroupOverviewUi, OnApplicationPauseCallback);
            }

            Debug.Log("[BreakoutOverviewUiView][OnEnable][Leave]");
        }

        private void OnDisable()
        {
            Debug.Log("[BreakoutOverviewUiView][OnDisable][Enter]");

            // Must match the OnEnable subscriptions one for one. Otherwise a disabled or destroyed
            // view would still receive events.
            EventBus.StopListeningEvent<CreateAvatarEvent>(OnCreateAvatarEvent);
            EventBus.StopListeningEvent<OtherPlayerLeftRoomEvent>(OnOtherPlayerLeftRoomEvent);
            EventBus.StopListeningEvent<PDSSettingsChangedEvent>(OnPDSSettingsChangedEvent);

            if (null != VRMeetingAppLifeCycleManager.instance)
            {
                VRMeetingAppLifeCycleManager.instance.UnregisterApplicationPauseCallback(VRMeetingAppLifeCyclePriority.BreakoutGroupOverviewUi, OnApplicationPauseCallback);
            }

            Debug.Log("[BreakoutOverviewUiView][OnDisable][Leave]");
        }

        #region UI Items

        /// <summary>
        /// Appends inNum region items and numbers them 0 to inNum-1 by loop position. Those numbers
        /// are what AssignUsersToRegion matches against, and a template clone without the component
        /// is skipped.
        /// </summary>
        public void CreateRegions(int inNum)
        {
            Debug.Log("[BreakoutOverviewUiView][CreateRegions][Enter] inNum : " + inNum);

            for(int i = 0; i < inNum; i++)
            {
                GameObject singleRegionGo = Instantiate(singleRegionTemplate.gameObject);
                if (null != singleRegionGo)
                {
                    SingleRegionItemController singleRegion = singleRegionGo.GetComponent<SingleRegionItemController>();
                    if (null != singleRegion)
                    {
                        // worldPositionStays is false, so the clone keeps its local layout values
                        // under the region root.
                        singleRegionGo.transform.SetParent(regionsRoot, false);
                        singleRegionGo.SetActive(true);
                        singleRegion.SetupParentUiController(uiController);
                        // The index set here is the RegionIndex later compared in
                        // AssignUsersToRegion.
                        singleRegion.SetupRegionIndex(i);

                        regions.Add(singleRegion);
                    }
                }
            }

            Debug.Log("[BreakoutOverviewUiView][CreateRegions][Leave]");
        }

        // At the first time when this function was executed the size of usersDict should = online user number - 1
        public void RefreshAllUnAssignedUsers()
        {
            Debug.Log("[BreakoutOverviewUiView][RefreshAllUnAssignedUsers][Enter]");

            // Destroy is deferred to the end of the frame, but the dictionary is cleared now, so
            // the rebuild below starts from an empty set of keys.
            if (null != usersDict)
            {
                foreach (KeyValuePair<string, SingleBreakoutUserUiController> pair in usersDict)
                {
                    Destroy(pair.Value.gameObject);
                }

                usersDict.Clear();
            }

            // Ids held by any region. Users found here are left out of the unassigned panel.
            List<string> assignedUserIds = new List<string>();

            // Get assigned user's ID list
            for(int i = 0; i < regions.Count; i++)
            {
                if (null != regions[i] && null != regions[i].UserDatasInRegion)
                {
                    foreach (KeyValuePair<string, User> pair in regions[i].UserDatasInRegion)
                    {
                        assignedUserIds.Add(pair.Value.Profile.Id);
                        
                        Debug.Log("[BreakoutOverviewUiView][RefreshAllUnAssignedUsers] Add user id : " + pair.Value.Profile.Id + " to assigned list");
                    }
                }
            }

            // The local user is placed first, so its item comes before the others under usersRoot
            // unless a region already holds it.
            if(!assignedUserIds.Contains(VRMeetingDataManager.instance.UsersData.Me.Profile.Id))
            {
                User me = VRMeetingDataManager.instance.UsersData.Me;

                CreateUnAssignedUser(me);
            }

            // Try to spawn all more item which didn't created yet
            User[] data = VRMeetingDataManager.instance.UsersData.AllOnlineUsers;
            // Each online user gets an item unless one was already made in this pass (such as the
            // local user) or a region holds them. Null entries are logged and skipped.
            int userSize = data.Length;

            Debug.Log("[BreakoutOverviewUiView][RefreshAllUnAssignedUsers] Number of Online users : " + userSize);

            for (int j = 0; j < userSize; j++)
            {
                User user = data[j];
                if (null != user)
                {
                    // Checking the dictionary first avoids the duplicate error that
                    // CreateUnAssignedUser logs.
                    if (!usersDict.ContainsKey(user.Profile.Id) && !assignedUserIds.Contains(user.Profile.Id))
                    {
                        Debug.Log("[BreakoutOverviewUiView][RefreshAllUnAssignedUsers] Try to create unassigned user, user id : " + user.Profile.Id);

                        CreateUnAssignedUser(user);
                    }
                }
                else
                {
                    Debug.LogError("[BreakoutOverviewUiView][RefreshAllUnAssignedUsers] the user data is null, i : " + j);
                }
            }

            Debug.Log("[BreakoutOverviewUiView][RefreshAllUnAssignedUsers][Leave]");
        }

        /// <summary>
        /// Spawns one unassigned item and redraws the unassigned count. A null user or an id
        /// already in usersDict is logged and ignored.
        /// </summary>
        public void CreateUnAssignedUser(User inUser)
        {
            // Parsed data is null
            if (null == inUser)
            {
                Debug.LogError("[BreakoutOverviewUiView][CreateUnAssignedUser] Input user is null");
                return;
            }

            // Avoid duplicated item
            if (usersDict.ContainsKey(inUser.Profile.Id))
            {
                // The count label below is not redrawn on this path, since the count has not
                // changed.
                Debug.LogError("[BreakoutOverviewUiView][CreateUnAssignedUser] User is already in the list");
                return;
            }

            GameObject singleUserGo = Instantiate(singleUserTemplate.gameObject);
            if (null != singleUserGo)
            {
                SingleBreakoutUserUiController singleUser = singleUserGo.GetComponent<SingleBreakoutUserUiController>();
                if(null != singleUser)
                {
                    singleUserGo.transform.SetParent(usersRoot, false);
                    singleUserGo.SetActive(true);

                    // isOwner marks the local user's own item, by comparing profile ids.
                    // isSpaceOwner comes from the controller's SpaceOwnerMap.
                    bool isOwner = (inUser.Profile.Id == VRMeetingDataManager.instance.UsersData.Me.Profile.Id);
                    bool isSpaceOwner = IsSpaceOwner(inUser);

                    singleUser.SetupData(inUser, isOwner, isSpaceOwner);
                    singleUser.SetParentUiController(uiController);

                    usersDict.Add(inUser.Profile.Id, singleUser);
                }
            }

            // Example: with label "Unassigned: {0}" and 4 items, the text becomes "Unassigned: 4".
            // A label without {0}, such as "Unassigned: ", also gives "Unassigned: 4".
            if (null != unAssignedUserNumText)
            {
                string labelText = LanguageManager.Instance.GetTextValue(UNASSIGNED_USERS_NUMBER_TEXT_L10N_KEY);
                if (labelText.Contains("{0}"))
                {
                    unAssignedUserNumText.text = string.Format(labelText, "" + usersDict.Count);
                }
                else
                {
                    unAssignedUserNumText.text = labelText + usersDict.Count;
                }
            }
        }

        /// <summary>
        /// Returns a new list in dictionary order. Callers can change usersDict while walking it.
        /// </summary>
        public List<SingleBreakoutUserUiController> GetAllCheckedUsers()
        {
            List<SingleBreakoutUserUiController> result = new List<SingleBreakoutUserUiController>();

            foreach(KeyValuePair<string, SingleBreakoutUserUiController> pair in usersDict)
            {
                if(pair.Value.IsChecked)
                {
                    result.Add(pair.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Destroys every checked unassigned item and drops it from usersDict.
        /// </summary>
        public void RemoveCheckedUsers()
        {
            // Get all checked users from the user panel
            List<SingleBreakoutUserUiController> checkedUsers = new List<SingleBreakoutUserUiController>();
            // Checked items are gathered first because removing from a Dictionary while
            // enumerating it throws InvalidOperationException.
            foreach(KeyValuePair<string, SingleBreakoutUserUiController> pair in usersDict)
            {
                if (pair.Value.IsChecked)
                {
                    checkedUsers.Add(pair.Value);
                }
            }

            // Remove item from the list
            for(int i = 0; i < checkedUsers.Count; i++)
            {
                // The key is read back from the item's User, which relies on it matching the id
                // the item was added under.
                usersDict.Remove(checkedUsers[i].User.Profile.Id);
                Destroy(checkedUsers[i].gameObject);
            }
        }

        bool IsSpaceOwner(User inUser)
        {
            // With no controller or an empty map, nobody is marked as a space owner.
            if(null == uiController || null == uiController.SpaceOwnerMap || uiController.SpaceOwnerMap.Count <= 0)
            {
                return false;
            }

            return uiController.SpaceOwnerMap.ContainsKey(inUser.Profile.Id);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// A new avatar may be a newly joined user, so the whole panel is rebuilt rather than one
        /// item added.
        /// </summary>
        void OnCreateAvatarEvent(CreateAvatarEvent inEvent)
        {
            RefreshAllUnAssignedUsers();
        }

        /// <summary>
        /// Rebuilding drops the departed user, because they no longer appear in AllOnlineUsers.
        /// </summary>
        void OnOtherPlayerLeftRoomEvent(OtherPlayerLeftRoomEvent inEvent)
        {
            RefreshAllUnAssignedUsers();
        }

        /// <summary>
        /// Only resume (inPause false) rebuilds, since online users may have changed while paused.
        /// </summary>
        void OnApplicationPauseCallback(bool inPause)
        {
            if (!inPause)
            {
                RefreshAllUnAssignedUsers();
            }
        }

        /// <summary>
        /// Selects every unassigned item by running each unchecked item's OnCheckOffBtnClick
        /// handler. Items already checked are skipped, so none is turned off.
        /// </summary>
        public void CheckOnAllUnAssignedUsers()
        {
            if (null != usersDict)
            {
                foreach (KeyValuePair<string, SingleBreakoutUserUiController> pair in usersDict)
                {
                    // Try to check on if the user is unchecked
                    if (!pair.Value.IsChecked)
                    {
                        pair.Value.OnCheckOffBtnClick();
                    }
                }
            }
        }

        public void ShowAssignUsersDialog(bool inShow, int inNumOfRegions, User inUser = null)
        {
            // The dialog is refilled with a fresh dropdown and user list even when inShow is
            // false.
            if (null != assignUserDialog)
            {
                assignUserDialog.SetParentUi(uiController);

                // Builds one dropdown entry per region from the count given, not from the regions
                // list.
                assignUserDialog.GenRegionsDropDownMenu(inNumOfRegions);

                List<User> curCheckedUsers = new List<User>();

                // Get checked users
                if (null == inUser)
                {
                    // With no inUser, the dialog gets every checked unassigned user. With inUser,
                    // it gets only that one user, whatever is checked.
                    List<SingleBreakoutUserUiController> checkedUsers = GetAllCheckedUsers();
                    if (null != checkedUsers)
                    {
                        for (int i = 0; i < checkedUsers.Count; i++)
                        {
                            if (null != checkedUsers[i])
                            {
                                curCheckedUsers.Add(checkedUsers[i].User);
                            }
                        }
                    }
                }
                else
                {
                    curCheckedUsers.Add(inUser);
                }

                assignUserDialog.SetCurCheckedUsers(curCheckedUsers);

                // Shown or hidden only after its data is set, so it never appears with a stale
                // list.
                assignUserDialog.gameObject.SetActive(inShow);
            }
        }

        /// <summary>
        /// The button reference is optional in the scene. When it is missing, the call does
        /// nothing.
        /// </summary>
        public void EnableAssignUsersBtn(bool inEnable)
        {
            if (null != assignUsersBtn)
            {
                assignUsersBtn.SetBtnEnable(inEnable);
            }
        }

        /// <summary>
        /// Stores the count before drawing, so a later language change redraws the same number.
        /// </summary>
        public void UpdateAssignUserBtnText(int inCheckedUsers)
        {
            checkedUsersNum = inCheckedUsers;

            if (null != checkedUserNumText)
            {
                string labelText = LanguageManager.Instance.GetTextValue(CHECKED_USERS_NUMBER_TEXT_L10N_KEY);
                if (labelText.Contains("{0}"))
                {
                    checkedUserNumText.text = string.Format(labelText, "" + checkedUsersNum);
                }
                else
                {
                    checkedUserNumText.text = labelText + checkedUsersNum;
                }
            }
        }

        /// <summary>
        /// Hands inUsers to the region whose RegionIndex equals inRegionIndex, then restarts that
        /// region's layout. A null regions list, an index outside 0 to regions.Count-1, or an empty
        /// list returns early.
        /// </summary>
        public void AssignUsersToRegion(List<User> inUsers, int inRegionIndex)
        {
            if(null == regions)
            {
                return;
            }

            // The range check uses list size. The loop below then matches by RegionIndex, which
            // equals list position when regions come from a single CreateRegions call.
            if (inRegionIndex < 0 || inRegionIndex >= regions.Count)
            {
                Debug.LogError("[BreakoutOverviewUiView][AssignUsersToRegion] Invalid region index : " + inRegionIndex);
                return;
            }

            if(null == inUsers || inUsers.Count <= 0)
            {
                Debug.LogError("[BreakoutOverviewUiView][AssignUsersToRegion] Invalid users list");
                return;
            }

            for (int i = 0; i < regions.Count; i++)
            {
                if (regions[i].RegionIndex == inRegionIndex)
                {
                    // The problem is caused by DynamicMask2D not update the new rect during inserting to the list and destroying the old item in the list
                    // EX : The list have 4 items, start to remove item from index = 0, at the same time keep inserting new item to the list, it will have problem.
                    // Solution : Hide the RectMask2D and then enable it again to force it refresh the region, to avoid the blank space which be created by not refresh
                    // We can set the target GameObject not active first then active it in a coroutine to force it refresh

                    targetRegionGo = regions[i].gameObject;


                    regions[i].AssignUsers(inUsers);

                    break;
                }
            }

            // If no region matched, targetRegionGo still holds the region matched by the previous
            // call, and that one is restarted.
            ReEnableSingleRegionGo(targetRegionGo);
        }

        /// <summary>
        /// Waits one frame, deactivates the region, waits another frame, then reactivates it. The
        /// off-on cycle makes its layout and mask recompute after items were added and removed.
        /// </summary>
        IEnumerator DelayReEnableTargetRegionGo(GameObject inGo)
        {
            // Wait 1 frame
            yield return null;

            inGo.SetActive(false);

            // Wait another frame
            yield return null;

            inGo.SetActive(true);
        }

        public void ReEnableSingleRegionGo(GameObject inGo)
        {
            // Only one re-enable coroutine runs at a time. A newer request stops the pending one
            // and activates its region, which may have been deactivated between the two frames.
            if(null != delayReEnableTargetRegionGoCoroutine)
            {
                StopCoroutine(delayReEnableTargetRegionGoCoroutine);
                delayReEnableTargetRegionGoCoroutine = null;
                if (null != delayReEnableRegionGo)
                {
                    delayReEnableRegionGo.SetActive(true);
                }
            }
            delayReEnableRegionGo = inGo;

            // The stored handle lets the next call stop this coroutine before it ends.
            delayReEnableTargetRegionGoCoroutine = StartCoroutine(DelayReEnableTargetRegionGo(inGo));
        }

        /// <summary>
        /// Destroys the unassigned items of the given users and redraws the unassigned count. Users
        /// without an item are skipped.
        /// </summary>
        public void RemoveUsersFromUnAssignedList(List<User> inUsers)
        {
            Debug.Log("[BreakoutOverviewUiView][RemoveUsersFromUnAssignedList][Enter]");

            List<SingleBreakoutUserUiController> toRemoveUsers = new List<SingleBreakoutUserUiController>();

            // Keys are removed at once, but item destruction waits for the second loop, after the
            // dictionary walk is done.
            for(int i = 0; i < inUsers.Count; i++)
            {
                if(usersDict.ContainsKey(inUsers[i].Profile.Id))
                {
                    SingleBreakoutUserUiController tempUser = usersDict[inUsers[i].Profile.Id];
                    if(null != tempUser)
                    {
                        toRemoveUsers.Add(tempUser);

                        usersDict.Remove(inUsers[i].Profile.Id);
                    }
                }
            }

            for(int i = 0; i < toRemoveUsers.Count; i++)
            {
                Destroy(toRemoveUsers[i].gameObject);
            }

            // Update unassigned users number
            if (null != unAssignedUserNumText)
            {
                // Same label pattern as in CreateUnAssignedUser, here showing the smaller count.
                string labelText = LanguageManager.Instance.GetTextValue(UNASSIGNED_USERS_NUMBER_TEXT_L10N_KEY);
                if (labelText.Contains("{0}"))
                {
                    unAssignedUserNumText.text = string.Format(labelText, "" + usersDict.Count);
                }
                else
                {
                    unAssignedUserNumText.text = labelText + usersDict.Count;
                }
            }

            Debug.Log("[BreakoutOverviewUiView][RemoveUsersFromUnAssignedList][Leave]");
        }

        /// <summary>
        /// Asks every region to drop the id. The per-region handling, including re-enabling, is in
        /// RemoveUserThenReEnable.
        /// </summary>
        public void RemoveUserFromAllRegions(string inUserId)
        {
            for (int i = 0; i < regions.Count; i++)
            {
                regions[i].RemoveUserThenReEnable(inUserId);
            }
        }

        /// <summary>
        /// Spreads users over regions round-robin. With inIsExculdeSelf false, the local user goes
        /// to region 0. Otherwise the local user becomes an unassigned item.
        /// </summary>
        public void AutoAssignUsersToRegions(bool inIsExculdeSelf)
        {
            Debug.Log("[BreakoutOverviewUiView][AutoAssignUsersToRegions][Enter]");

            if (null == regions || regions.Count <= 0)
            {
                Debug.LogError("[BreakoutOverviewUiView][AutoAssignUsersToRegions] Regions list is empty");
                return;
            }

            int regionCount = regions.Count;

            // Example for the non-excluding path: with 3 regions and 5 online users, the local
            // user goes to region 0 and the users go to regions 1, 2, 0, 1, 2.
            if (inIsExculdeSelf == false)
            {
                User me = VRMeetingDataManager.instance.UsersData.Me;
                if (null != me)
                {
                    List<User> list = new List<User>()
                    {
                        me
                    };

                    regions[0].AssignUsers(list);
                }
            }
            else
            {
                // Add self to the unassgined list
                User me = VRMeetingDataManager.instance.UsersData.Me;
                // If the local user already has an unassigned item, CreateUnAssignedUser logs and
                // ignores it.
                CreateUnAssignedUser(me);
            }

            // UsersInTheSpace data is too lag, AllUnassignedUsers have the best performance
            User[] usersInTheSpaceOnline = VRMeetingDataManager.instance.UsersData.AllOnlineUsers;
            for(int i = 0; i < usersInTheSpaceOnline.Length; i++)
            {
                User tempUserToAdd = usersInTheSpaceOnline[i];

                if (inIsExculdeSelf == false)
                {
                    // The +1 offset starts at region 1 because region 0 already received the local
                    // user.
                    regions[(i+1) % regionCount].AssignUsers(new List<User>() { tempUserToAdd });
                }
                else
                {
                    // Example: with 3 regions and 5 online users, users go to regions 0, 1, 2, 0,
                    // 1.
                    regions[i % regionCount].AssignUsers(new List<User>() { tempUserToAdd });
                }
            }

            Debug.Log("[BreakoutOverviewUiView][AutoAssignUsersToRegions][Leave]");
        }

        /// <summary>
        /// Adds up AssignedUserCount over all regions and draws the total into the assigned label.
        /// With no regions, the total is 0.
        /// </summary>
        public void UpdateAssignedUserNumText()
        {
            Debug.Log("[BreakoutOverviewUiView][UpdateAssignedUserNumText][Enter]");

            int tempNumOfAssignUsers = 0;
            for (int i = 0; i < regions.Count; i++)
            {
                tempNumOfAssignUsers += regions[i].AssignedUserCount;
            }

            Debug.Log("[BreakoutOverviewUiView][UpdateAssignedUserNumText] tempNumOfAssignUsers : " + tempNumOfAssignUsers);

            // Update assigned users number
            if (null != assignedUserNumText)
            {
                string labelText = LanguageManager.Instance.GetTextValue(ASSIGNED_USERS_NUMBER_TEXT_L10N_KEY);
                if (labelText.Contains("{0}"))
                {
                    assignedUserNumText.text = string.Format(labelText, "" + tempNumOfAssignUsers);
                }
                else
                {
                    assignedUserNumText.text = labelText + tempNumOfAssignUsers;
                }
            }

            Debug.Log("[BreakoutOverviewUiView][UpdateAssignedUserNumText][Leave]");
        }

        /// <summary>
        /// Only a change of the language setting redraws the texts. Other settings changes are
        /// ignored.
        /// </summary>
        void OnPDSSettingsChangedEvent(PDSSettingsChangedEvent inEvent)
        {
            if (null != inEvent && SettingsItemId.Language == inEvent.settingItemId)
            {
                SetupL10NTexts();
            }
        }

        /// <summary>
        /// Redraws every localized label. The counts come from usersDict, the regions and the
        /// cached checked count, so they survive a language switch.
        /// </summary>
        void SetupL10NTexts()
        {
            // Title
            if (null != breakoutOverviewTitleText)
            {
                breakoutOverviewTitleText.text = LanguageManager.Instance.GetTextValue(TITLE_TEXT_L10N_KEY);
            }

            if (null != assignRestBtnText)
            {
                assignRestBtnText.text = LanguageManager.Instance.GetTextValue(ASSIGN_REST_BTN_TEXT_L10N_KEY);
            }

            if (null != startBreakoutBtnText)
            {
                startBreakoutBtnText.text = LanguageManager.Instance.GetTextValue(START_BREAKOUT_BTN_TEXT_L10N_KEY);
            }

            if (null != assignUserHintText)
            {
                assignUserHintText.text = LanguageManager.Instance.GetTextValue(ASSIGN_USER_HINT_TEXT_L10N_KEY);
            }

            if (null != unAssignedUserNumText)
            {
                string labelText = LanguageManager.Instance.GetTextValue(UNASSIGNED_USERS_NUMBER_TEXT_L10N_KEY);
                if (labelText.Contains("{0}"))
                {
                    unAssignedUserNumText.text = string.Format(labelText, "" + usersDict.Count);
                }
                else
                {
                    unAssignedUserNumText.text = labelText + usersDict.Count;
                }
            }

            // Recomputes the assigned total from the regions rather than caching it.
            UpdateAssignedUserNumText();

            if(null != checkedUserNumText)
            {
                string labelText = LanguageManager.Instance.GetTextValue(CHECKED_USERS_NUMBER_TEXT_L10N_KEY);
                if (labelText.Contains("{0}"))
                {
                    checkedUserNumText.text = string.Format(labelText, "" + checkedUsersNum);
                }
                else
                {
                    checkedUserNumText.text = labelText + checkedUsersNum;
                }
            }

            // Puts the localized hint text into the search field itself, replacing anything typed.
            SetSearchFieldText(GetDefaultSearchHint());
        }

        #endregion

        #region Search

        public TMP_InputField GetSearchField()
        {
            return searchFieldText;
        }

        /// <summary>
        /// Get the text in the search field
        /// </summary>
        /// <returns>Text string in the search field</returns>
        public string GetSearchFieldText()
        {
            if (searchFieldText != null)
            {
                return searchFieldText.text;
            }

            // Without a search field, an empty string is returned, so callers still get a usable
            // keyword.
            return "";
        }

        /// <summary>
        /// Set the text to the search field
        /// </summary>
        /// <param name="text">Text to be set</param>
        public void SetSearchFieldText(string text)
        {
            if (searchFieldText != null)
            {
                // SetTextWithoutNotify does not fire the input field's change events, so setting
                // the hint does not start a search.
                searchFieldText.SetTextWithoutNotify(text);
            }
        }

        /// <summary>
        /// Set whether the search button is active or not
        /// </summary>
        /// <param name="isActive">Flag for setting active status</param>
        public void SetSearchBtnActive(bool isActive)
        {
            // Returns early when the button is missing or already in the requested state, so
            // SetActive runs only on a real change.
            if(searchBtn == null || searchBtn.gameObject.activeSelf == isActive)
            {
                return;
            }

            searchBtn.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Set whether the stop search button is active or not
        /// </summary>
        /// <param name="isActive">Flag for setting active status</param>
        public void SetStopSearchBtnActive(bool isActive)
        {
            if (stopSearchBtn == null || stopSearchBtn.gameObject.activeSelf == isActive)
            {
                return;
            }

            stopSearchBtn.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Set whether the no search result prompt is active or not
        /// </summary>
        /// <param name="isActive">Flag for setting active status</param>
        public void SetNoSearchResultObjActive(bool isActive)
        {
            if (noSearchResultObj == null || noSearchResultObj.activeSelf == isActive)
            {
                return;
            }

            noSearchResultObj.SetActive(isActive);
        }

        /// <summary>
        /// Get the default search hint text
        /// </summary>
        /// <returns>Default search hint text</returns>
        public string GetDefaultSearchHint()
        {
            return LanguageManager.Instance.GetTextValue(DEFAULT_SEARCH_HINT_TEXT_L10N_KEY);
        }

        /// <summary>
        /// Search for users based on the keyword
        /// </summary>
        /// <param name="inKeyword">Keyword to search user</param>
        /// <returns>Search results</returns>
        public int SearchUsers(string inKeyword)
        {
            int numberOfDisplayedUsers = 0;
            {
                foreach (var pair in usersDict)
                {
                    if (pair.Value != null)
                    {
                        // Example: keyword "an" matches "Ann" and "DANIEL" but not "Bob", so two
                        // items are shown and the result is 2.
                        if (pair.Value.User.Profile.Name.ToLower().Contains(inKeyword.ToLower()))
                        {
                            numberOfDisplayedUsers++;
                            pair.Value.gameObject.SetActive(true);
                        }
                        else
                        {
                            pair.Value.gameObject.SetActive(false);
                        }
                    }
                }
            }

            return numberOfDisplayedUsers;
        }

        /// <summary>
        /// Set all user to be visible or not
        /// </summary>
        /// <param name="inShow">A boolean indicating whether to show all users or not</param>
        public void SetAllUsersVisible(bool inShow)
        {
            foreach (var pair in usersDict)
            {
                if (pair.Value != null)
                {
                    pair.Value.gameObject.SetActive(inShow);
                }
            }
        }

        #endregion
    }
}
