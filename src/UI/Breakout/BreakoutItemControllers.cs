/*
 * Holds the item controllers of the breakout setup and overview panels. A zone count item writes
 * its number into the setup view as text, and the setup controller parses that text on Next. User
 * items toggle a check, while the assign dialogue hands the checked users and a zone index to the
 * overview controller. Each item needs its parent set before its click handlers run; otherwise the
 * parent call throws a null reference.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using VRMeeting.Users;

namespace VRMeeting.UI.Breakout
{
    /// <summary>
    /// One entry of the setup panel's zone count dropdown; clicking it picks its number and closes the menu.
    /// </summary>
    public class SingleNumOfZonesItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI numText;

        private BreakoutDisscussionSetupUiView parentView;
        private int num;

        public void SetupParent(BreakoutDisscussionSetupUiView inParent)
        {
            parentView = inParent;
        }

        public void SetupData(int inNum)
        {
            num = inNum;
            numText.text = inNum.ToString();
        }

        public void OnClick()
        {
            // The number is written as text because the setup controller later reads it with
            // Int32.TryParse. For example, picking 3 sets "3", which parses to 3 zones.
            parentView.SetNumOfZonesText(num.ToString());
            parentView.CloseNumOfZonesDropDownMenu();
        }
    }

    /// <summary>
    /// A user in the overview's unassigned list, with a check box.
    /// </summary>
    public class SingleBreakoutUserUiController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private GameObject checkedObj;

        private BreakoutOverviewUiController parentUiController;

        public bool IsChecked { get; private set; }
        public User User { get; private set; }

        /// <summary>
        /// The local user is marked "(me)", a space owner "(owner)".
        /// </summary>
        public void SetupData(User inUser, bool inIsOwner, bool inIsSpaceOwner)
        {
            User = inUser;
            // The tags stack in this order, so a user who is both becomes "Name (me) (owner)".
            nameText.text = inUser.Profile.Name + (inIsOwner ? " (me)" : "") + (inIsSpaceOwner ? " (owner)" : "");
        }

        public void SetParentUiController(BreakoutOverviewUiController inController)
        {
            parentUiController = inController;
        }

        public void OnCheckOffBtnClick()
        {
            // Each click flips the check, shows or hides the mark to match, and then has the
            // overview controller recheck whether assigning is allowed.
            IsChecked = !IsChecked;
            checkedObj.SetActive(IsChecked);
            parentUiController.CheckCanEnableAssignBtn();
        }
    }

    /// <summary>
    /// One zone of the overview and the users assigned to it.
    /// </summary>
    public class SingleRegionItemController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI regionNameText;
        [SerializeField] private TextMeshProUGUI usersText;

        private BreakoutOverviewUiController parentUiController;

        /// <summary>
        /// key profile id, value the user
        /// </summary>
        public Dictionary<string, User> UserDatasInRegion { get; } = new Dictionary<string, User>();
        public int RegionIndex { get; private set; }
        public int AssignedUserCount => UserDatasInRegion.Count;

        public void SetupParentUiController(BreakoutOverviewUiController inController)
        {
            parentUiController = inController;
        }

        public void SetupRegionIndex(int inIndex)
        {
            RegionIndex = inIndex;
            // Labels are one-based: index 0 shows "Zone 1", matching the dialogue's list.
            regionNameText.text = "Zone " + (inIndex + 1);
        }

        public void AssignUsers(List<User> inUsers)
        {
            foreach (User user in inUsers)
            {
                // Setting by key rather than calling Add means a user already in the zone is
                // replaced, not duplicated or thrown on. Assigning the same profile id twice
                // leaves the count at 1.
                UserDatasInRegion[user.Profile.Id] = user;
            }
            RefreshUsers();
        }

        /// <summary>
        /// Takes the user out of this zone and back into the unassigned list.
        /// </summary>
        public void RemoveUserThenReEnable(string inUserId)
        {
            // An id that is not in this zone changes nothing and sends no one back.
            if (!UserDatasInRegion.TryGetValue(inUserId, out User user))
            {
                return;
            }
            // The user is removed and the text refreshed before the view re-creates them as
            // unassigned, so this zone's list and count no longer include them.
            UserDatasInRegion.Remove(inUserId);
            RefreshUsers();
            parentUiController.View.CreateUnAssignedUser(user);
            parentUiController.View.ReEnableSingleRegionGo(gameObject);
        }

        private void RefreshUsers()
        {
            List<string> names = new List<string>();
            foreach (User user in UserDatasInRegion.Values)
            {
                names.Add(user.Profile.Name);
            }
            usersText.text = string.Join("\n", names);
            // Every refresh also updates the view's assigned count, so assigning and removing both
            // keep it current.
            parentUiController.View.UpdateAssignedUserNumText();
        }
    }

    /// <summary>
    /// Moves the checked users into the zone picked from its list.
    /// </summary>
    public class BrkoutOvrAssignUsersDialogueController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI regionsText;

        private BreakoutOverviewUiController parentUiController;
        private List<User> curCheckedUsers = new List<User>();

        public void SetParentUi(BreakoutOverviewUiController inController)
        {
            parentUiController = inController;
        }

        public void GenRegionsDropDownMenu(int inNumOfRegions)
        {
            List<string> regionNames = new List<string>();
            for (int i = 0; i < inNumOfRegions; ++i)
            {
                // For 3 zones the text reads "Zone 1", "Zone 2" and "Zone 3" on separate lines; a
                // count of 0 or less leaves it empty.
                regionNames.Add("Zone " + (i + 1));
            }
            regionsText.text = string.Join("\n", regionNames);
        }

        public void SetCurCheckedUsers(List<User> inUsers)
        {
            curCheckedUsers = inUsers;
        }

        public void OnRegionBtnClick(int inRegionIndex)
        {
            parentUiController.AssignUsersToRegionAndRemoveFromUnAssignList(curCheckedUsers, inRegionIndex);
            // The dialogue is hidden, not destroyed, after it hands off the users and the picked
            // zone index.
            gameObject.SetActive(false);
        }
    }
}
