/*
 * Holds the Inspector references of the global settings menu and lets callers refresh or toggle
 * them one at a time. ChangeLanguage reads the title, each tab label and the device settings label
 * from SmartLocalization's LanguageManager by key and writes each value into the matching text
 * field. The other public methods show or hide single objects or groups, chosen by the caller or
 * by the VR mode and beta-feature flags read at call time. No method keeps state beyond the
 * serialized fields, and single references are checked for null before use, so a prefab may leave
 * any of them empty.
 */
using UnityEngine;
using TMPro;

namespace VRMeeting.Menu
{
    /// <summary>
    /// Menu View of PDS Global Settings Menu
    /// </summary>
    public class PDSGlobalSettingsMenuView : MenuView
    {
        /// <summary>
        /// Localization keys read by ChangeLanguage; each pairs with the text field of the same
        /// stem below, e.g. tabAudioSettingsLocalizationKey fills tabAudioSettingsText.
        /// </summary>
        private const string titleGlobalSettingsLocalizationKey = "STRING_SettingsMenu_Title";
        private const string tabPrivacySettingsLocalizationKey = "STRING_SettingsMenu_Tab_Privacy";
        private const string tabInputSettingsLocalizationKey = "STRING_SettingsMenu_Tab_Inputs";
        private const string tabGeneralSettingsLocalizationKey = "STRING_SettingsMenu_Tab_General";
        private const string tabLanguageSettingsLocalizationKey = "STRING_SettingsMenu_Tab_Language";
        private const string tabAudioSettingsLocalizationKey = "STRING_SettingsMenu_Tab_Audio";
        private const string tabHelpSettingsLocalizationKey = "STRING_SettingsMenu_Tab_HelpFeedback";
        private const string tabAboutSettingsLocalizationKey = "STRING_SettingsMenu_Tab_About";
        private const string deviceSettingsLocalizationKey = "STRING_SettingsMenu_Btn_DeviceSettings";

        /// <summary>
        /// Assigned in the Inspector; a single reference left empty is skipped by the method that
        /// uses it rather than raising an error.
        /// </summary>
        [SerializeField] private TextMeshProUGUI titleGlobalSettingsText;
        [SerializeField] private TextMeshProUGUI tabPrivacySettingsText;
        [SerializeField] private TextMeshProUGUI tabInputSettingsText;
        [SerializeField] private TextMeshProUGUI tabGeneralSettingsText;
        [SerializeField] private TextMeshProUGUI tabLanguageSettingsText;
        [SerializeField] private TextMeshProUGUI tabAudioSettingsText;
        [SerializeField] private TextMeshProUGUI tabHelpSettingsText;
        [SerializeField] private TextMeshProUGUI tabAboutSettingsText;
        [SerializeField] private TextMeshProUGUI deviceSettingsText;
        [SerializeField] private GameObject deviceSettingsButton;
        [SerializeField] private TextMeshProUGUI versionText;
        [SerializeField] private GameObject versionWarningButton;
        [SerializeField] private Transform versionCheckDialogSpawnPosition;
        [SerializeField] private GameObject closeButton;
        [SerializeField] private GameObject mobileCloseButton;
        [SerializeField] private GameObject chinaICPLicenseTextObject;
        [SerializeField] private TextMeshProUGUI chinaICPLicenseText;
        /// <summary>
        /// Groups switched on by EnableDeviceGeneralTabSettings, one for VR mode and one for non-VR
        /// mode, and the group switched off by DisableTabSettingsForMobileViewer; their elements
        /// are used without a null check, so each slot must be filled.
        /// </summary>
        [SerializeField] private GameObject[] deviceGeneralTabSettingsVR;
        [SerializeField] private GameObject[] deviceGeneralTabSettingsViewer;
        [SerializeField] private GameObject[] disableTabSettingsViewerMobile;
        [SerializeField] private GameObject polygonBudgetUi;



        /// <summary>
        /// Call after the language changes. Each label gets the LanguageManager value for its key,
        /// and a null or empty value keeps the label's current text, so a missing key leaves the
        /// prefab text or the previous language's text in place. The lookup runs even when the
        /// label is unassigned.
        /// </summary>
        public void ChangeLanguage()
        {
            var stringContent = SmartLocalization.LanguageManager.Instance.GetTextValue(titleGlobalSettingsLocalizationKey);
            if (titleGlobalSettingsText != null)
            {
                titleGlobalSettingsText.text = string.IsNullOrEmpty(stringContent) ? titleGlobalSettingsText.text : stringContent;
            }

            stringContent = SmartLocalization.LanguageManager.Instance.GetTextValue(tabPrivacySettingsLocalizationKey);
            if (tabPrivacySettingsText != null)
            {
                tabPrivacySettingsText.text = string.IsNullOrEmpty(stringContent) ? tabPrivacySettingsText.text : stringContent;
            }

            stringContent = SmartLocalization.LanguageManager.Instance.GetTextValue(tabInputSettingsLocalizationKey);
            if (tabInputSettingsText != null)
            {
                tabInputSettingsText.text = string.IsNullOrEmpty(stringContent) ? tabInputSettingsText.text : stringContent;
            }

            stringContent = SmartLocalization.LanguageManager.Instance.GetTextValue(tabGeneralSettingsLocalizationKey);
            if (tabGeneralSettingsText != null)
            {
                tabGeneralSettingsText.text = string.IsNullOrEmpty(stringContent) ? tabGeneralSettingsText.text : stringContent;
            }

            stringContent = SmartLocalization.LanguageManager.Instance.GetTextValue(tabLanguageSettingsLocalizationKey);
            if (tabLanguageSettingsText != null)
            {
                tabLanguageSettingsText.text = string.IsNullOrEmpty(stringContent) ? tabLanguageSettingsText.text : stringContent;
            }

            stringContent = SmartLocalization.LanguageManager.Instance.GetTextValue(tabAudioSettingsLocalizationKey);
            if (tabAudioSettingsText != null)
            {
                tabAudioSettingsText.text = string.IsNullOrEmpty(stringContent) ? tabAudioSettingsText.text : stringContent;
            }

            stringContent = SmartLocalization.LanguageManager.Instance.GetTextValue(tabHelpSettingsLocalizationKey);
            if (tabHelpSettingsText != null)
            {
                tabHelpSettingsText.text = string.IsNullOrEmpty(stringContent) ? tabHelpSettingsText.text : stringContent;
            }

            stringContent = SmartLocalization.LanguageManager.Instance.GetTextValue(tabAboutSettingsLocalizationKey);
            if (tabAboutSettingsText != null)
            {
                tabAboutSettingsText.text = string.IsNullOrEmpty(stringContent) ? tabAboutSettingsText.text : stringContent;
            }

            stringContent = SmartLocalization.LanguageManager.Instance.GetTextValue(deviceSettingsLocalizationKey);
            if (deviceSettingsText != null)
            {
                deviceSettingsText.text = string.IsNullOrEmpty(stringContent) ? deviceSettingsText.text : stringContent;
            }

            // This label is not localized: it gets a fixed string whose <u> tags make TextMeshPro
            // underline it, and it is rewritten on every language change.
            if (chinaICPLicenseText != null)
            {
                chinaICPLicenseText.text = "<u>京ICP备06062296号-26A</u>";
            }
        }


        /// <summary>
        /// Builds the label as the localized version prefix, a space and the given number, e.g. a
        /// prefix of Version and 1.2 gives Version 1.2. The prefix is read only here, so
        /// ChangeLanguage does not refresh it and SetVersion must be called again after a language
        /// switch.
        /// </summary>
        public void SetVersion(string versionNumber)
        {
            if (versionText != null)
            {
                versionText.text = $"{SmartLocalization.LanguageManager.Instance.GetTextValue("STRING_Viewer_SettingMenu_Version")} {versionNumber}";
            }
        }


        /// <summary>
        /// Display version warning button
        /// </summary>
        public void DisplayVersionWarningButton(bool display)
        {
            if (versionWarningButton != null)
            {
                versionWarningButton.SetActive(display);
            }
        }


        /// <summary>
        /// Turns the InteractButton's enabled state and its collider on or off together; nothing
        /// happens if the object has no InteractButton component.
        /// </summary>
        public void SetVersionWarningButtonInteractable(bool value)
        {
            if (versionWarningButton != null)
            {
                var interactButton = versionWarningButton.GetComponent<VRMeeting.Menu.InteractionMenu.InteractButton>();
                if (interactButton != null)
                {
                    interactButton.SetBtnEnable(value);
                    interactButton.SetColliderEnable(value);
                }
            }
        }


        /// <summary>
        /// Returns the Inspector-assigned anchor, or null when none is set, so callers must check
        /// the result before placing a dialog there.
        /// </summary>
        public Transform GetVersionCheckDialogSpawnPosition()
        {
            return versionCheckDialogSpawnPosition != null ? versionCheckDialogSpawnPosition : null;
        }


        /// <summary>
        /// Display Device Settings Button
        /// </summary>
        public void DisplayDeviceSettingsButton(bool display)
        {
            if (deviceSettingsButton != null)
            {
                deviceSettingsButton.SetActive(display);
            }
        }
        

        /// <summary>
        /// Chooses the group from VRSystem's IsNonVRMode at call time and only turns objects on;
        /// the group for the other mode is not touched here.
        /// </summary>
        public void EnableDeviceGeneralTabSettings()
        {
            Debug.Log($"[PDSGlobalSettingsMenuView][EnableDeviceGeneralTabSettings] IsNonVRMode: {CommonComponent.VRSystem.instance.IsNonVRMode}");
            if (CommonComponent.VRSystem.instance.IsNonVRMode)
            {
                if (deviceGeneralTabSettingsViewer != null)
                {
                    for (int i = 0; i < deviceGeneralTabSettingsViewer.Length; ++i)
                    {
                        deviceGeneralTabSettingsViewer[i].SetActive(true);
                    }
                }
            }
            else
            {
                if (deviceGeneralTabSettingsVR != null)
                {
                    for (int i = 0; i < deviceGeneralTabSettingsVR.Length; ++i)
                    {
                        deviceGeneralTabSettingsVR[i].SetActive(true);;
                    }
                }
            }
        }


        /// <summary>
        /// Hides every object in disableTabSettingsViewerMobile; nothing in this class shows them
        /// again.
        /// </summary>
        public void DisableTabSettingsForMobileViewer()
        {
            if (disableTabSettingsViewerMobile != null)
            {
                for (int i = 0; i < disableTabSettingsViewerMobile.Length; ++i)
                {
                    disableTabSettingsViewerMobile[i].SetActive(false);
                }
            }
        }



        /// <summary>
        /// The desktop and mobile close buttons are toggled independently, so showing one does not
        /// hide the other.
        /// </summary>
        public void EnableCloseButton(bool enable)
        {
            if (closeButton != null)
            {
                closeButton.SetActive(enable);
            }
        }


        public void EnableMobileCloseButton(bool enable)
        {
            if (mobileCloseButton != null)
            {
                mobileCloseButton.SetActive(enable);
            }
        }


        /// <summary>
        /// Shows or hides the container object only; the text inside it is set by ChangeLanguage.
        /// </summary>
        public void EnableChinaICPLicenseText(bool enable)
        {
            if (chinaICPLicenseTextObject != null)
            {
                chinaICPLicenseTextObject.SetActive(enable);
            }
        }



        /// <summary>
        /// Visibility follows PDSSettingsUtils.ForceBETAFeatureConfig as read now, so this must be
        /// called again to refresh the budget panel if that flag changes.
        /// </summary>
        public void DisplayPolygonStreamingTriangleBudget()
        {
            if (PDSSettingsUtils.ForceBETAFeatureConfig)
            {
                polygonBudgetUi?.SetActive(true);
            }
            else
            {
                polygonBudgetUi?.SetActive(false);
            }
        }
    }
}
