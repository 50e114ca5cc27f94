/*
 * Drives the breakout discussion setup panel, where the user picks a zone count, whether to
 * exclude themselves, and automatic or manual assignment. The zone dropdown is built on demand
 * from the subregion count and destroyed on close. A picked value arrives through
 * SetNumOfZonesText, which enables Next once the text parses as a positive number. Each toggle
 * swaps a pair of buttons and keeps a bool in step. Those bools and the picked-number flag let
 * SetupL10NTexts relabel the panel after a language change without losing choices. Other code
 * reads the choices back through the public getters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using strange.extensions.mediation.impl;
using CommonComponent;
using VRMeeting.Events;
using VRMeeting.Users;
using Viverse.Communication.Messages;
using VRMeeting.Viverse.VFB.OMC;
using CommonComponent.ObjectPool;
using TMPro;
using Unity.Collections;
using Viverse.Communication;
using VRMeeting.Events.UI;
using VRMeeting.Events.Viverse;
using VRMeeting.Events.Viverse.MessageEvent;
using VRMeeting.Events.Viverse.MessageEvent.SyncCamera;
using VRMeeting.Viverse.OVI;
using VRMeeting.Viverse.OVI.OVIData;
using ViverseAPIWrapper.Data.SDData.Interactaion.OrbitView;
using VRMeeting.Events.Avatar;
using VRMeeting.Viverse.OVI.OVIApi.ViewModel;
using Newtonsoft.Json;
using VRMeeting.Events.HostControl;
using VRMeeting.Events.PDS;
using SmartLocalization;
using VRMeeting.Menu.InteractionMenu;

namespace VRMeeting.UI.Breakout
{
    public class BreakoutDisscussionSetupUiView : MonoBehaviour
    {
        /// <summary>
        /// Parent of the dropdown items. Its active state is what OnNumOfZonesDropDownClick uses to
        /// decide between opening and closing.
        /// </summary>
        [SerializeField]
        GameObject numOfZonesDropDownRoot;

        /// <summary>
        /// Template cloned once per zone option. The clones, not this template, are what get
        /// activated and destroyed.
        /// </summary>
        [SerializeField]
        SingleNumOfZonesItem singleNumOfZonesDropDownItem;

        /// <summary>
        /// Shows the localized hint until a number is picked, then the picked number as text.
        /// GetNnumOfZonesText returns whatever it holds.
        /// </summary>
        [SerializeField]
        TextMeshProUGUI numOfZonesText;

        [SerializeField]
        TextMeshProUGUI excludeSelfText;

        [SerializeField]
        TextMeshProUGUI assignAutoText;

        /// <summary>
        /// The click handlers keep one of this pair active and the other hidden.
        /// IsExcludeSelfSwitchOnBtn reads the state from this button's active flag.
        /// </summary>
        [SerializeField]
        GameObject excludeSelfSwitchOnBtn;

        [SerializeField]
        GameObject excludeSelfSwitchOffBtn;

        /// <summary>
        /// Paired the same way as the exclude-self buttons. IsChooseHowToAssignAutoBtn reads the
        /// state from this button.
        /// </summary>
        [SerializeField]
        GameObject chooseHowToAssignAutoBtn;

        [SerializeField]
        GameObject chooseHowToAssignManualBtn;

        /// <summary>
        /// Disabled in Awake and enabled only by SetNumOfZonesText when a positive number is
        /// parsed.
        /// </summary>
        [SerializeField]
        InteractButton nextBtn;

        [SerializeField]
        TextMeshProUGUI titleText;

        [SerializeField]
        TextMeshProUGUI nextBtnText;

        [SerializeField]
        TextMeshProUGUI descText;

        [SerializeField]
        TextMeshProUGUI howManyText;

        [SerializeField]
        TextMeshProUGUI excludeSelfDescText;

        [SerializeField]
        TextMeshProUGUI howToAssignDescText;

        [SerializeField]
        TextMeshProUGUI autoManualHintText;

        /// <summary>
        /// Live dropdown clones, kept so CloseNumOfZonesDropDownMenu can destroy them. The list is
        /// empty while the dropdown is closed.
        /// </summary>
        private List<SingleNumOfZonesItem> numOfZonesDropDownItems = new List<SingleNumOfZonesItem>();

        private const string TITLE_TEXT_L10N_KEY            = "STRING_BreakoutSetup_Title";
        private const string NEXT_BTN_TEXT_L10N_KEY         = "STRING_BtnHint_Next";
        private const string DESC_TEXT_L10N_KEY             = "STRING_BreakoutSetup_Desc";
        private const string HOW_MANY_ZONES_DESC_TEXT_L10N_KEY = "STRING_BreakoutSetup_HowManyZones_Desc";
        private const string HOW_MANY_TEXT_L10N_KEY            = "STRING_CallOutHint_Click";
        private const string EXCLUDE_SELF_DESC_TEXT_L10N_KEY   = "STRING_BreakoutSetup_ExcludeSelf_Desc";
        private const string HOW_TO_ASSIGN_DESC_TEXT_L10N_KEY  = "STRING_BreakoutSetup_HowToAssign_Desc";
        private const string YES_TEXT_L10N_KEY      = "STRING_MessageMenu_Btn_Yes";
        private const string NO_TEXT_L10N_KEY       = "STRING_MessageMenu_Btn_No";
        private const string AUTO_TEXT_L10N_KEY     = "STRING_BreakoutSetup_Auto";
        private const string MANUAL_TEXT_L10N_KEY   = "STRING_BreakoutSetup_Manual";
        private const string AUTO_MANUAL_HINT_L10N_KEY = "STRING_BreakoutSetup_AutoManualHint_Desc";

        /// <summary>
        /// These mirror which toggle button is shown, so SetupL10NTexts can pick the Yes/No and
        /// Auto/Manual labels. Both start true.
        /// </summary>
        private bool isExcludeSelf = true;
        private bool isAutoAssign = true;
        /// <summary>
        /// Set once a numeric zone count is accepted and never reset here. Later relabels therefore
        /// keep the picked number instead of restoring the hint.
        /// </summary>
        private bool isUserSelectedNumOfZones = false;

        void Awake()
        {
            if (null != nextBtn)
            {
                // Next stays unusable until a zone count is picked.
                nextBtn.SetBtnEnable(false);
            }

            // Runs in Awake, before the language listener is added in OnEnable. Later language
            // changes arrive through OnPDSSettingsChangedEvent, or are picked up in OnEnable.
            SetupL10NTexts();
        }


        void OnEnable()
        {
            // The listener exists only while the panel is enabled, so the labels are set again
            // here for a language changed while it was disabled.
            SetupL10NTexts();
            EventBus.StartListeningEvent<PDSSettingsChangedEvent>(OnPDSSettingsChangedEvent);
        }

        void OnDisable()
        {
            EventBus.StopListeningEvent<PDSSettingsChangedEvent>(OnPDSSettingsChangedEvent);
        }

        public void OnNumOfZonesDropDownClick()
        {
            Debug.Log("[BreakoutDisscussionSetupUiView][OnNumOfZonesDropDownClick][Enter]");

            // Clicking the dropdown while it is open closes it, which also destroys the items
            // built on the last open.
            if (numOfZonesDropDownRoot.activeSelf)
            {
                CloseNumOfZonesDropDownMenu();
                Debug.Log("[BreakoutDisscussionSetupUiView][OnNumOfZonesDropDownClick][Leave]");
                return;
            }
            
            // One item per subregion, numbered from 1: with 4 subregions the items carry 1, 2, 3
            // and 4. A count of zero builds no items but still shows the empty root.
            int numOfZones = VRMeetingSubregionManager.instance.GetSubregionCount();
            for (int i = 0; i < numOfZones; ++i)
            {
                GameObject dropDownItemObj = GameObject.Instantiate(singleNumOfZonesDropDownItem.gameObject);
                if (null != dropDownItemObj)
                {
                    // Passing false keeps the clone's local layout values instead of preserving
                    // its world position under the new parent.
                    dropDownItemObj.transform.SetParent(numOfZonesDropDownRoot.transform, false );

                    SingleNumOfZonesItem item = dropDownItemObj.GetComponent<SingleNumOfZonesItem>();
                    if (null != item)
                    {
                        // Activated explicitly, so the clone shows even when the template it
                        // copies is inactive.
                        dropDownItemObj.gameObject.SetActive(true);

                        // Gives the item this view as its parent and its 1-based zone number.
                        item.SetupParent(this);
                        item.SetupData(i+1);

                        // Tracked so the close path can destroy it.
                        numOfZonesDropDownItems.Add(item);
                    }
                }
            }
  
            numOfZonesDropDownRoot.SetActive(true);

            Debug.Log("[BreakoutDisscussionSetupUiView][OnNumOfZonesDropDownClick][Leave]");
        }

        /// <summary>
        /// Clicking the visible On button turns exclusion off: the flag, the shown button and the
        /// label all flip to the No state.
        /// </summary>
        public void OnExcludeSelfSwitchOnClick()
        {
            isExcludeSelf = false;
            excludeSelfSwitchOnBtn.SetActive(false);
            excludeSelfSwitchOffBtn.SetActive(true);
            if (null != excludeSelfText)
                excludeSelfText.text = LanguageManager.Instance.GetTextValue(NO_TEXT_L10N_KEY);
        }

        public void OnExcludeSelfSwitchOffClick()
        {
            isExcludeSelf = true;
            excludeSelfSwitchOffBtn.SetActive(false);
            excludeSelfSwitchOnBtn.SetActive(true);
            if (null != excludeSelfText)
                excludeSelfText.text = LanguageManager.Instance.GetTextValue(YES_TEXT_L10N_KEY);
        }

        /// <summary>
        /// Clicking the visible Auto button switches to manual, in the same way as the exclude-self
        /// toggle.
        /// </summary>
        public void OnChooseHowToAssignAutoClick()
        {
            isAutoAssign = false;
            chooseHowToAssignAutoBtn.SetActive(false);
            chooseHowToAssignManualBtn.SetActive(true);
            if (null != assignAutoText)
                assignAutoText.text = LanguageManager.Instance.GetTextValue(MANUAL_TEXT_L10N_KEY);
        }

        public void OnChooseHowToAssignManualClick()
        {
            isAutoAssign = true;
            chooseHowToAssignManualBtn.SetActive(false);
            chooseHowToAssignAutoBtn.SetActive(true);
            if (null != assignAutoText)
                assignAutoText.text = LanguageManager.Instance.GetTextValue(AUTO_TEXT_L10N_KEY);
        }

        /// <summary>
        /// Called with the picked zone number. Non-numeric text is shown, but it neither changes
        /// Next nor marks a selection.
        /// </summary>
        public void SetNumOfZonesText(string inText)
        {
            if (null != numOfZonesText)
            {
                numOfZonesText.text = inText;
                int data = 0;
                // Example: "3" enables Next and sets the selection flag. "0" also parses, so the
                // flag is set but Next is disabled.
                if (Int32.TryParse(numOfZonesText.text, out data))
                {
                    if (null != nextBtn)
                    {
                        nextBtn.SetBtnEnable(data > 0);
                    }
                    isUserSelectedNumOfZones = true;
                }
            }
        }

        /// <summary>
        /// Before any pick this returns the localized hint rather than a number. "0" is returned
        /// only when there is no text component.
        /// </summary>
        public string GetNnumOfZonesText()
        {
            if (null != numOfZonesText)
                return numOfZonesText.text;
            else
                return "0";
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, but the list is cleared at once, so a
        /// reopen starts with a fresh set.
        /// </summary>
        public void CloseNumOfZonesDropDownMenu()
        {
            if (null != numOfZonesDropDownItems)
            {
                for (int i = 0; i < numOfZonesDropDownItems.Count; ++i)
                {
                    Destroy(numOfZonesDropDownItems[i].gameObject);
                }

                numOfZonesDropDownItems.Clear();
            }

            numOfZonesDropDownRoot.SetActive(false);
        }

        /// <summary>
        /// Returns false when the button reference is missing.
        /// </summary>
        public bool IsExcludeSelfSwitchOnBtn()
        {
            if (null != excludeSelfSwitchOnBtn)
            {
                return excludeSelfSwitchOnBtn.activeSelf;
            }

            return false;
        }

        /// <summary>
        /// Returns true, meaning auto assignment, when the button reference is missing.
        /// </summary>
        public bool IsChooseHowToAssignAutoBtn()
        {
            if (null != chooseHowToAssignAutoBtn)
            {
                return chooseHowToAssignAutoBtn.activeSelf;
            }

            return true;
        }

        /// <summary>
        /// Only the language setting triggers a relabel; other settings changes are ignored.
        /// </summary>
        private void OnPDSSettingsChangedEvent(PDSSettingsChangedEvent inEvent)
        {
            if (null == inEvent)
                return;

            if (SettingsItemId.Language == inEvent.settingItemId)
            {
                SetupL10NTexts();
            }
        }

        /// <summary>
        /// Each label is null-checked, so a missing reference skips only that label. The toggle
        /// labels come from the bools, not from button state.
        /// </summary>
        private void SetupL10NTexts()
        {
            if (null != titleText)
            {
                titleText.text = LanguageManager.Instance.GetTextValue(TITLE_TEXT_L10N_KEY);
            }
            
            if (null != nextBtnText)
            {
                nextBtnText.text = LanguageManager.Instance.GetTextValue(NEXT_BTN_TEXT_L10N_KEY);
            }
            
            if (null != descText)
            {
                descText.text = LanguageManager.Instance.GetTextValue(DESC_TEXT_L10N_KEY);
            }

            if (null != howManyText)
            {
                howManyText.text = LanguageManager.Instance.GetTextValue(HOW_MANY_ZONES_DESC_TEXT_L10N_KEY);
            }

            if(null != excludeSelfDescText)
            {
                excludeSelfDescText.text = LanguageManager.Instance.GetTextValue(EXCLUDE_SELF_DESC_TEXT_L10N_KEY);
            }

            if (null != howToAssignDescText)
            {
                howToAssignDescText.text = LanguageManager.Instance.GetTextValue(HOW_TO_ASSIGN_DESC_TEXT_L10N_KEY);
            }

            if (null != excludeSelfText)
            {
                excludeSelfText.text = isExcludeSelf ? 
                    LanguageManager.Instance.GetTextValue(YES_TEXT_L10N_KEY) :
                    LanguageManager.Instance.GetTextValue(NO_TEXT_L10N_KEY);
            }

            if (null != assignAutoText)
            {
                assignAutoText.text = isAutoAssign ?
                    LanguageManager.Instance.GetTextValue(AUTO_TEXT_L10N_KEY) :
                    LanguageManager.Instance.GetTextValue(MANUAL_TEXT_L10N_KEY);
            }

            // if didn't select number yet, set it back to initial value
            if (!isUserSelectedNumOfZones && null != numOfZonesText)
            {
                numOfZonesText.text = LanguageManager.Instance.GetTextValue(HOW_MANY_TEXT_L10N_KEY);
            }

            if (null != autoManualHintText)
            {
                autoManualHintText.text = LanguageManager.Instance.GetTextValue(AUTO_MANUAL_HINT_L10N_KEY);
            }
        }
    }
}
