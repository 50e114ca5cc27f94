/*
 * Caches an organization's meetings by type and runs the panels and server checks that use that
 * cache. Web-service helpers fetch meeting lists, OnRetrieveMeetingsComplete parses the JSON, and
 * StockOrgTypeMeetings files each meeting into the container, persistent or dynamic dictionary by
 * its orgMeetingType. Single-room type lookups go into joinedMeetings instead. The Is... checks
 * let joinedMeetings override the type dictionaries, while the Get... lookups check it last.
 * Ownership checks combine cached OMC buildings with live server calls, and event-bus handlers,
 * registered only while enabled, forward show and hide requests to the serialized UI handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonComponent;
using VRMeeting.Viverse.VFB.UI;
using VRMeeting.TimeUtils;
using VRMeeting.Viverse.DynamicSession;
using VRMeeting.Viverse.VFB.Events;
using VRMeeting.Viverse.VFB.OMC;
using VRMeeting.Data;

namespace VRMeeting
{
	/// <summary>
	/// Other code, and this class itself, reach the manager through the static Instance it inherits
	/// from its base.
	/// </summary>
	public class VRMeetingViverseForBusinessManager : ManagerComponent<VRMeetingViverseForBusinessManager>
	{
		#region Container, Persistent, Dynamic Meeting Data Members
		/// <summary>
		/// These values are compared with ordinal string equality against orgMeetingType in server
		/// replies. StockOrgTypeMeetings logs a meeting whose type matches none of the three and
		/// does not cache it.
		/// </summary>
		public readonly string ORG_MEETING_CONTAINER = "container";
		public readonly string ORG_MEETING_PERSISTENT = "persistent";
		public readonly string ORG_MEETING_DYNAMIC = "dynamic";

		/// <summary>
		/// key roomToken, value meeting model
		/// </summary>
		private Dictionary<string, Data.OrgMeetingAndTypeModel> containerMeetings = new Dictionary<string, Data.OrgMeetingAndTypeModel>();
		/// <summary>
		/// This returns the live dictionary, not a copy. A caller that adds or removes entries
		/// changes the cache that every lookup here reads.
		/// </summary>
		public Dictionary<string, Data.OrgMeetingAndTypeModel> ContainerMeetings { get { return containerMeetings; } }

		/// <summary>
		/// key roomToken, value meeting model
		/// </summary>
		private Dictionary<string, Data.OrgMeetingAndTypeModel> persistentMeetings = new Dictionary<string, Data.OrgMeetingAndTypeModel>();
		public Dictionary<string, Data.OrgMeetingAndTypeModel> PersistentMeetings { get { return persistentMeetings; } }

		/// <summary>
		/// key roomToken, value meeting model
		/// </summary>
		private Dictionary<string, Data.OrgMeetingAndTypeModel> dynamicMeetings = new Dictionary<string, Data.OrgMeetingAndTypeModel>();
		public Dictionary<string, Data.OrgMeetingAndTypeModel> DynamicMeetings { get { return dynamicMeetings; } }
		#endregion // Container, Persistent, Dynamic Meeting Data Members

		#region Omc Data Members
		/// <summary>
		/// key roomToken, value omc building info
		/// </summary>
		private Dictionary<string, VfbUserBuildingInfo> omcBuildings = new Dictionary<string, VfbUserBuildingInfo>();
		/// <summary>
		/// CacheOmcUserBuildingInfo fills this dictionary and keys each entry by building_id. The
		/// ownership checks look it up by room token, so they match only when a building_id equals
		/// that token.
		/// </summary>
		public Dictionary<string, VfbUserBuildingInfo> OmcBuildings { get { return omcBuildings; } }
		#endregion // Omc Data Members

		#region Joined Meeting Data Members
		/// <summary>
		/// key roomToken, value meeting model
		/// </summary>
		private Dictionary<string, Data.OrgMeetingAndTypeModel> joinedMeetings = new Dictionary<string, Data.OrgMeetingAndTypeModel>();
		#endregion // Joined Meeting Data Members

		/// <summary>
		/// The show handlers log and return when this handler is not assigned.
		/// </summary>
		[SerializeField]
		private VRMeeting.Viverse.VFB.UI.VfbUiHandler uiHandler;

		/// <summary>
		/// ClearMeetingsData resets this flag to false; otherwise only the property changes it.
		/// </summary>
		private bool userAutoJoinedSelectedContainer = false;
		public bool UserAutoJoinedSelectedContainer 
		{
			get
			{
				return userAutoJoinedSelectedContainer;
			}
			set
			{
				userAutoJoinedSelectedContainer = value;
			}
		}

		#region UI Controllers
		private VfbSelectOrgUiController selectOrgUiController = null;
		private VfbSelectContainerUiController selectContainerUiController = null;
		private VfbNewSelectContainerUiController newSelectContainerUiController = null;
		#endregion // UI Controllers

		private bool needToWaitUnPublishWindowThenTransit = false;
		public bool NeedToWaitUnPublishWindowThenTransit 
		{ 
			get
			{
				return needToWaitUnPublishWindowThenTransit;
			}
			set
			{
				// Every assignment writes a log line, even one that does not change the value.
				needToWaitUnPublishWindowThenTransit = value;
				Debug.Log("[VRMeetingViverseForBusinessManager] needToWaitUnPublishWindowThenTransit : " + needToWaitUnPublishWindowThenTransit);
			}
		}

		#region EventBus Registration
		/// <summary>
		/// The subscriptions exist only while the component is enabled, so a disabled manager
		/// ignores these UI events. Each listener added here has a matching removal in OnDisable
		/// that uses the same method group.
		/// </summary>
		private void OnEnable()
		{
			EventBus.StartListeningEvent<VfbShowCreateSessionUiEvent>(OnVfbShowCreateSessionUiEvent);
			EventBus.StartListeningEvent<VfbHideCreateSessionUiEvent>(OnVfbHideCreateSessionUiEvent);
			EventBus.StartListeningEvent<VfbShowInviteParticipantUiEvent>(OnVfbShowInviteParticipantUiEvent);
			EventBus.StartListeningEvent<VfbHideInviteParticipantUiEvent>(OnVfbHideInviteParticipantUiEvent);
			EventBus.StartListeningEvent<VfbShowDynamicSessionInfoUiEvent>(OnVfbShowDynamicSessionInfoUiEvent);
			EventBus.StartListeningEvent<VfbHideDynamicSessionInfoUiEvent>(OnVfbHideDynamicSessionInfoUiEvent);
			EventBus.StartListeningEvent<VfbShowEditSessionUiEvent>(OnVfbShowEditSessionUiEvent);
			EventBus.StartListeningEvent<VfbReturnIsGuestAndBackToContainerEvent>(OnVfbReturnIsGuestAndBackToContainerEvent);
		}

		/// <summary>
		/// This must remove the same eight handlers that OnEnable adds. A handler left out here
		/// would keep receiving events after the component is disabled.
		/// </summary>
		private void OnDisable()
		{
			EventBus.StopListeningEvent<VfbShowCreateSessionUiEvent>(OnVfbShowCreateSessionUiEvent);
			EventBus.StopListeningEvent<VfbHideCreateSessionUiEvent>(OnVfbHideCreateSessionUiEvent);
			EventBus.StopListeningEvent<VfbShowInviteParticipantUiEvent>(OnVfbShowInviteParticipantUiEvent);
			EventBus.StopListeningEvent<VfbHideInviteParticipantUiEvent>(OnVfbHideInviteParticipantUiEvent);
			EventBus.StopListeningEvent<VfbShowDynamicSessionInfoUiEvent>(OnVfbShowDynamicSessionInfoUiEvent);
			EventBus.StopListeningEvent<VfbHideDynamicSessionInfoUiEvent>(OnVfbHideDynamicSessionInfoUiEvent);
			EventBus.StopListeningEvent<VfbShowEditSessionUiEvent>(OnVfbShowEditSessionUiEvent);
			EventBus.StopListeningEvent <VfbReturnIsGuestAndBackToContainerEvent>(OnVfbReturnIsGuestAndBackToContainerEvent);
		}
		#endregion // EventBus Registration

		private void OnDestroy()
		{
			// Empties the meeting and building caches when the object is destroyed. The guest
			// flag, the pending-retrieval flag and the UI panels are left as they are.
			ClearMeetingsData();
		}

		/// <summary>
		/// Retrieve container meetings
		/// </summary>
		public void RetrieveContainerMeetings(CallbackDefs.StringDelegate inCb, CallbackDefs.StringDelegate inErrCb)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveContainerMeetings][Enter]");

			// The org comes from the signed-in user's profile. The raw reply string goes to inCb
			// unparsed and is not stored here, so a caller that wants it in the type dictionaries
			// must pass the parsed result to StockOrgTypeMeetings.
			RetrieveOrgMeetingsByOrgTypeInputData tempInput = new RetrieveOrgMeetingsByOrgTypeInputData();
			tempInput.orgId = VRMeetingDataManager.instance.UsersData.Me.Profile.OrgId;
			tempInput.orgMeetingType = ORG_MEETING_CONTAINER;

			VrMeetingWebServiceHelperForCustomScene tempHelper = new VrMeetingWebServiceHelperForCustomScene();
			tempHelper.RetrieveOrgMeetingsByOrgTypeRequest(tempInput, inCb, inErrCb);

			Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveContainerMeetings][Leave]");
		}

		/// <summary>
		/// Retrieve container meetings
		/// </summary>
		public void RetrieveContainerMeetingsByOrg(string inOrgId, CallbackDefs.StringDelegate inCb, CallbackDefs.StringDelegate inErrCb)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveContainerMeetingsByOrg][Enter]");

			// This is the same container request as RetrieveContainerMeetings but for a given org.
			// inOrgId is passed through without an empty check.
			RetrieveOrgMeetingsByOrgTypeInputData tempInput = new RetrieveOrgMeetingsByOrgTypeInputData();
			tempInput.orgId = inOrgId;
			tempInput.orgMeetingType = ORG_MEETING_CONTAINER;

			VrMeetingWebServiceHelperForCustomScene tempHelper = new VrMeetingWebServiceHelperForCustomScene();
			tempHelper.RetrieveOrgMeetingsByOrgTypeRequest(tempInput, inCb, inErrCb);

			Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveContainerMeetingsByOrg][Leave]");
		}

		private void OnRetrieveMeetingsComplete(string inStr)
		{
			// Shared reply handler for the multi-org and single-org list requests. A parse
			// exception is logged and the method returns without touching the caches. A parsed
			// result is merged into the existing dictionaries rather than replacing them, so
			// entries from earlier replies remain.
			Debug.Log("[VRMeetingViverseForBusinessManager][OnRetrieveMeetingsComplete][Enter]");

			OrgMeetingAndTypeModels tempOrgMeetingData = null;
			try
			{
				tempOrgMeetingData = JsonUtility.FromJson<OrgMeetingAndTypeModels>(inStr);
			}
			catch (Exception e)
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][OnRetrieveMeetingsComplete][Leave] e : " + e.Message + ", raw :  " + inStr);
				return;
			}

			if (tempOrgMeetingData != null)
			{
				// Stock meetings of each org type
				StockOrgTypeMeetings(tempOrgMeetingData);
			}
			else
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][OnRetrieveMeetingsComplete] Unable to parse the string, raw data : " + inStr);
			}

			Debug.Log("[VRMeetingViverseForBusinessManager][OnRetrieveMeetingsComplete][Leave]");
		}

		private void OnRetrieveMeetingsFailed(string inErr)
		{
			// Only logs the error; the caches keep whatever earlier replies stored.
			Debug.LogError("[VRMeetingViverseForBusinessManager][OnRetrieveMeetingsFailed] inErr : " + inErr);
		}

        /// <summary>
        /// Retrieve all meetings of self belonged orgs
        /// </summary>
        public void RetrieveAllMeetingsOfSelfBelongedOrgs()
        {
            Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveAllMeetingsOfSelfBelongedOrgs][Enter]");

            // Needs the user's VFB info with at least one org entry; otherwise no request is sent.
            if (VRMeetingDataManager.instance.UsersData.Me.MyVfbUserInfo == null || VRMeetingDataManager.instance.UsersData.Me.MyVfbUserInfo.org == null || VRMeetingDataManager.instance.UsersData.Me.MyVfbUserInfo.org.Count <= 0)
            {
                Debug.LogError("[VRMeetingViverseForBusinessManager][RetrieveAllMeetingsOfSelfBelongedOrgs][Leave] No vfb org info");
                return;
            }

            VrMeetingWebServiceHelperForCustomScene tempHelper = new VrMeetingWebServiceHelperForCustomScene();
            RetrieveMultipleOrgMeetingsInputData tempInput = new RetrieveMultipleOrgMeetingsInputData();
            List<string> tempOrgIdList = new List<string>();
            // Example: org entries [A, null, entry with empty org_id, B] produce orgIds [A, B]. If
            // every entry is skipped, the request still goes out with an empty array.
            for (int i = 0; i < VRMeetingDataManager.instance.UsersData.Me.MyVfbUserInfo.org.Count; i++)
            {
                if (VRMeetingDataManager.instance.UsersData.Me.MyVfbUserInfo.org[i] != null && false == String.IsNullOrEmpty(VRMeetingDataManager.instance.UsersData.Me.MyVfbUserInfo.org[i].org_id))
                {
                    tempOrgIdList.Add(VRMeetingDataManager.instance.UsersData.Me.MyVfbUserInfo.org[i].org_id);
                    Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveAllMeetingsOfSelfBelongedOrgs] org id : " + VRMeetingDataManager.instance.UsersData.Me.MyVfbUserInfo.org[i].org_id);
                }
            }
            tempInput.orgIds = tempOrgIdList.ToArray();

            // The reply is stocked by OnRetrieveMeetingsComplete. No caller callback is told when
            // the request finishes, and failure is only logged.
            tempHelper.RetrieveMultipleOrgMeetingsRequest(tempInput, OnRetrieveMeetingsComplete, OnRetrieveMeetingsFailed);

            Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveAllMeetingsOfSelfBelongedOrgs][Leave]");
        }

        /// <summary>
        /// Retrieve all meetings of input org
        /// </summary>
		public void RetrieveAllMeetingsOfOrg(string inOrgId, CallbackDefs.VoidDelegate inCb, CallbackDefs.StringDelegate inErrCb)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveAllMeetingsOfOrg] input org id : " + inOrgId);

			// An empty org id returns before any request is made and calls neither inCb nor
			// inErrCb.
			if ( String.IsNullOrEmpty(inOrgId) )
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][RetrieveAllMeetingsOfOrg] Input org id is null or empty");
				return;
			}

			// Each reply sets its own call's callback again before it fires, so a second call
			// before the first reply does not take the first caller's callback.
			retrieveAllMeetingsOfOrgCb = inCb;

			VrMeetingWebServiceHelperForCustomScene tempHelper = new VrMeetingWebServiceHelperForCustomScene();
			RetrieveAllOrgMeetingsInputData tempInput = new RetrieveAllOrgMeetingsInputData();
			tempInput.orgId = inOrgId;
			// The caller's error callback goes straight to the helper.
			tempHelper.RetrieveAllOrgMeetingsRequest(tempInput, (string inStr) => { retrieveAllMeetingsOfOrgCb = inCb; OnRetrieveAllMeetingsOfOrgComplete(inStr); }, inErrCb);
        }

		private void OnRetrieveAllMeetingsOfOrgComplete(string inStr)
		{
			// The reply is stocked first, so the callback sees the updated dictionaries. The
			// stored callback then fires once and is cleared. It fires even when parsing failed,
			// because OnRetrieveMeetingsComplete only logs parse errors.
			OnRetrieveMeetingsComplete(inStr);

			if (retrieveAllMeetingsOfOrgCb != null)
            {
				retrieveAllMeetingsOfOrgCb();
				retrieveAllMeetingsOfOrgCb = null;
			}
        }

        /// <summary>
        /// Stock container, persistent, dynamic meeting info
        /// </summary>
        public void StockOrgTypeMeetings(OrgMeetingAndTypeModels inData)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][StockOrgTypeMeetings][Enter]");

			// Merge rule: each meeting replaces any entry with the same roomToken in its own
			// type's dictionary. Within one reply, the last duplicate wins.
			if (inData == null)
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][StockOrgTypeMeetings][Leave] inData is null");
				return;
			}

			// Only the dictionary for the meeting's current type changes. A token stored earlier
			// under another type also stays there until ClearMeetingsData. Example: T cached as
			// container, then received as persistent, ends up in both dictionaries.
			for (int i = 0; i < inData.meetings.Length; i++)
			{
				// Null entries in the array are skipped.
				if (inData.meetings[i] != null)
				{
					// Container meeting
					if (inData.meetings[i].orgMeetingType == ORG_MEETING_CONTAINER)
					{
						// Removing and then adding replaces the entry; Add alone would throw when
						// the key is already present.
						if (containerMeetings.ContainsKey(inData.meetings[i].roomToken))
						{
							containerMeetings.Remove(inData.meetings[i].roomToken);
						}
						containerMeetings.Add(inData.meetings[i].roomToken, inData.meetings[i]);
					}
					// Persistent meeting
					else if (inData.meetings[i].orgMeetingType == ORG_MEETING_PERSISTENT)
					{
						if (persistentMeetings.ContainsKey(inData.meetings[i].roomToken))
						{
							persistentMeetings.Remove(inData.meetings[i].roomToken);
						}
						persistentMeetings.Add(inData.meetings[i].roomToken, inData.meetings[i]);
					}
					// Dynamic meeting
					else if (inData.meetings[i].orgMeetingType == ORG_MEETING_DYNAMIC)
					{
						if (dynamicMeetings.ContainsKey(inData.meetings[i].roomToken))
						{
							dynamicMeetings.Remove(inData.meetings[i].roomToken);
						}
						dynamicMeetings.Add(inData.meetings[i].roomToken, inData.meetings[i]);
					}
					else
					{
						// A meeting of an unrecognized type is not cached, so no lookup here will
						// return it.
						Debug.LogWarning("[VRMeetingViverseForBusinessManager][StockOrgTypeMeetings] Unknown org type : " + inData.meetings[i].orgMeetingType);
					}
				}
			}

			Debug.Log("[VRMeetingViverseForBusinessManager][StockOrgTypeMeetings][Leave]");
		}

		/// <summary>
		/// True from a RetrieveOrgMeetingTypeByCurrentRoomToken call until its complete or failed
		/// handler runs. Those handlers also run for RetrieveOrgMeetingTypeByRoomToken replies and
		/// clear the flag then as well, although that method never sets it.
		/// </summary>
		private bool isRetrievingOrgMeetingTypeByCurrentRoomToken = false;
		public bool IsRetrievingOrgMeetingTypeByCurrentRoomToken { get { return isRetrievingOrgMeetingTypeByCurrentRoomToken; } }

		/// <summary>
		/// Retrieve org meeting type by current room token
		/// </summary>
		public void RetrieveOrgMeetingTypeByCurrentRoomToken()
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveOrgMeetingTypeByCurrentRoomToken][Enter]");

			// The token comes from the current file room, which must already be set. The reply
			// lands in joinedMeetings, not in the type dictionaries.
			isRetrievingOrgMeetingTypeByCurrentRoomToken = true;

			RetrieveOrgMeetingTypeByRoomTokenInputData tempInput = new RetrieveOrgMeetingTypeByRoomTokenInputData();
			tempInput.roomToken = VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token;

			VrMeetingWebServiceHelperForCustomScene tempHelper = new VrMeetingWebServiceHelperForCustomScene();
			tempHelper.RetrieveOrgMeetingTypeByRoomTokenRequest(tempInput, OnRetrieveOrgMeetingTypeByCurrentRoomTokenComplete, OnRetrieveOrgMeetingTypeByCurrentRoomTokenFailed);

			Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveOrgMeetingTypeByCurrentRoomToken][Leave]");
		}

		/// <summary>
		/// Retrieve org meeting type by room token
		/// </summary>
		public void RetrieveOrgMeetingTypeByRoomToken(string inRoomToken, CallbackDefs.VoidDelegate inCb = null)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveOrgMeetingTypeByRoomToken][Enter]");

			// inCb fires exactly once on every path. It fires at once for an empty token or a
			// token already in joinedMeetings, and after the reply on success or failure. The
			// callback therefore does not say whether the type was found.
			if (false == String.IsNullOrEmpty(inRoomToken))
			{
				// Only joinedMeetings counts as known here. A token that a list request already
				// placed in a type dictionary still triggers a server call.
				if (false == joinedMeetings.ContainsKey(inRoomToken))
				{
					Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveOrgMeetingTypeByRoomToken] The org type of this room token is not recorded, try to get it from server.");

					RetrieveOrgMeetingTypeByRoomTokenInputData tempInput = new RetrieveOrgMeetingTypeByRoomTokenInputData();
					tempInput.roomToken = inRoomToken;

					VrMeetingWebServiceHelperForCustomScene tempHelper = new VrMeetingWebServiceHelperForCustomScene();
					tempHelper.RetrieveOrgMeetingTypeByRoomTokenRequest(
						tempInput, 
						(string inStr) => { 
							OnRetrieveOrgMeetingTypeByCurrentRoomTokenComplete(inStr); 
							if (inCb != null) 
							{ 
								inCb(); 
							} 
						}, 
						(string inErr) => { 
							OnRetrieveOrgMeetingTypeByCurrentRoomTokenFailed(inErr); 
							if (inCb != null) 
							{ 
								inCb(); 
							} 
						});
				}
				else
				{
					Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveOrgMeetingTypeByRoomToken] input room token in joinedMeetings already");

					if (inCb != null) 
					{ 
						inCb(); 
					} 
				}
			}
			else
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][RetrieveOrgMeetingTypeByRoomToken] Input room token is null or empty");

				if (inCb != null) 
				{ 
					inCb(); 
				} 
			}

			Debug.Log("[VRMeetingViverseForBusinessManager][RetrieveOrgMeetingTypeByRoomToken][Leave]");
		}

		private void OnRetrieveOrgMeetingTypeByCurrentRoomTokenComplete(string inStr)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][OnRetrieveOrgMeetingTypeByCurrentRoomTokenComplete][Enter]");

			// The pending flag is cleared before parsing, so it drops even when the reply cannot
			// be parsed.
			isRetrievingOrgMeetingTypeByCurrentRoomToken = false;

			OrgMeetingAndTypeModel tempOrgMeetingData = null;
			try
			{
				tempOrgMeetingData = JsonUtility.FromJson<OrgMeetingAndTypeModel>(inStr);
			}
			catch (Exception e)
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][OnRetrieveOrgMeetingTypeByCurrentRoomTokenComplete][Leave] e : " + e.Message + ", raw :  " + inStr);
				return;
			}

			// The entry is keyed by the roomToken inside the reply, not by the token that was
			// requested. An existing entry for that token is replaced.
			if (tempOrgMeetingData != null)
			{
				// Stock current org type meetings
				if (joinedMeetings.ContainsKey(tempOrgMeetingData.roomToken))
				{
					joinedMeetings.Remove(tempOrgMeetingData.roomToken);
				}
				joinedMeetings.Add(tempOrgMeetingData.roomToken, tempOrgMeetingData);
				Debug.Log("[VRMeetingViverseForBusinessManager][OnRetrieveOrgMeetingTypeByCurrentRoomTokenComplete] Added room : " + tempOrgMeetingData.roomToken + " to joinedMeetings");
			}
			else
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][OnRetrieveOrgMeetingTypeByCurrentRoomTokenComplete] Unable to parse the string, raw data : " + inStr);
			}

			Debug.Log("[VRMeetingViverseForBusinessManager][OnRetrieveOrgMeetingTypeByCurrentRoomTokenComplete][Leave]");
		}

		private void OnRetrieveOrgMeetingTypeByCurrentRoomTokenFailed(string inErr)
		{
			Debug.LogError("[VRMeetingViverseForBusinessManager][OnRetrieveOrgMeetingTypeByCurrentRoomTokenFailed][Enter] inErr : " + inErr);

			// A failure leaves joinedMeetings unchanged and only clears the pending flag.
			isRetrievingOrgMeetingTypeByCurrentRoomToken = false;

			Debug.Log("[VRMeetingViverseForBusinessManager][OnRetrieveOrgMeetingTypeByCurrentRoomTokenFailed][Leave]");
		}

		/// <summary>
		/// Check if input room token is container meeting
		/// </summary>
		public bool IsMeetingOrgTypeContainer(string inRoomToken)
		{
			// When a joined record exists, it decides the answer over the list cache. Example: T
			// in containerMeetings but joined as persistent gives false, and T only in
			// joinedMeetings as container gives true.
			bool ret = false;

			if (null != containerMeetings)
			{
				ret = containerMeetings.ContainsKey(inRoomToken);
			}

			// For joined rooms
			if (null != joinedMeetings && joinedMeetings.ContainsKey(inRoomToken))
			{
				ret = joinedMeetings[inRoomToken].orgMeetingType == ORG_MEETING_CONTAINER;
			}

			return ret;
		}

		/// <summary>
		/// Check if input room token is persistent meeting
		/// </summary>
		public bool IsMeetingOrgTypePersistent(string inRoomToken)
		{
			// Same rule as the container check: a joinedMeetings entry overrides membership in
			// persistentMeetings.
			bool ret = false;

			if ( null != persistentMeetings )
            {
				ret = persistentMeetings.ContainsKey(inRoomToken);
			}

			// For joined rooms
			if (null != joinedMeetings && joinedMeetings.ContainsKey(inRoomToken))
			{
				ret = joinedMeetings[inRoomToken].orgMeetingType == ORG_MEETING_PERSISTENT;
			}

			return ret;
		}

		/// <summary>
		/// Check if input room token is dynamic meeting
		/// </summary>
		public bool IsMeetingOrgTypeDynamic(string inRoomToken)
		{
			// Same rule as the container check: a joinedMeetings entry overrides membership in
			// dynamicMeetings.
			bool ret = false;

			if (null != dynamicMeetings)
			{
				ret = dynamicMeetings.ContainsKey(inRoomToken);
            }

			// For joined rooms
			if (null != joinedMeetings && joinedMeetings.ContainsKey(inRoomToken))
			{
				ret = joinedMeetings[inRoomToken].orgMeetingType == ORG_MEETING_DYNAMIC;
			}

			return ret;
		}

		/// <summary>
		/// Get org meeting type, maybe be container, persistent, or dynamic
		/// </summary>
		public string GetOrgMeetingType(string inRoomToken)
        {
			// The lookup order is container, persistent, dynamic, then joined, and the first hit
			// returns its stored orgMeetingType. An empty token or a token found nowhere gives an
			// empty string.
			if ( String.IsNullOrEmpty(inRoomToken) )
            {
				Debug.LogError("[VRMeetingViverseForBusinessManager][GetOrgMeetingType] inRoomToken is null or empty");
				return "";
            }

			if (containerMeetings.ContainsKey(inRoomToken))
            {
				return containerMeetings[inRoomToken].orgMeetingType;
			}
			else if (persistentMeetings.ContainsKey(inRoomToken))
			{
				return persistentMeetings[inRoomToken].orgMeetingType;
			}
			else if (dynamicMeetings.ContainsKey(inRoomToken))
			{
				return dynamicMeetings[inRoomToken].orgMeetingType;
			}
			else if (joinedMeetings.ContainsKey(inRoomToken))
			{
				return joinedMeetings[inRoomToken].orgMeetingType;
			}

			return "";
        }

		/// <summary>
		/// Get org meeting data
		/// </summary>
		public OrgMeetingAndTypeModel GetOrgMeetingData(string inRoomToken)
        {
			// Uses the same lookup order as GetOrgMeetingType. The result is null for an empty
			// token or one that no cache holds.
			if (String.IsNullOrEmpty(inRoomToken))
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][GetOrgMeetingData] inRoomToken is null or empty");
				return null;
			}

			if (containerMeetings.ContainsKey(inRoomToken))
			{
				return containerMeetings[inRoomToken];
			}
			else if (persistentMeetings.ContainsKey(inRoomToken))
			{
				return persistentMeetings[inRoomToken];
			}
			else if (dynamicMeetings.ContainsKey(inRoomToken))
			{
				return dynamicMeetings[inRoomToken];
			}
			else if (joinedMeetings.ContainsKey(inRoomToken))
			{
				return joinedMeetings[inRoomToken];
			}

			return null;
		}

		/// <summary>
		/// Get spaces under same container
		/// </summary>
		public List<OrgMeetingAndTypeModel> GetSameContainerSpaces(string inContainerToken)
        {
			// Gathers only persistent and dynamic spaces; container meetings are never included. A
			// null or empty token gives an empty list rather than null.
			List<OrgMeetingAndTypeModel> spaces = new List<OrgMeetingAndTypeModel>();

			if ( false == String.IsNullOrEmpty(inContainerToken) )
            {
				// The result lists persistent spaces before dynamic ones, each in dictionary
				// enumeration order.
				foreach(KeyValuePair<string, OrgMeetingAndTypeModel> pair in persistentMeetings)
                {
					if (pair.Value.belongToContainer == inContainerToken)
                    {
						spaces.Add(pair.Value);
					}
				}

				foreach (KeyValuePair<string, OrgMeetingAndTypeModel> pair in dynamicMeetings)
				{
					if (pair.Value.belongToContainer == inContainerToken)
					{
						spaces.Add(pair.Value);
					}
				}
			}

			return spaces;
        }

		/// <summary>
		/// Check if meeting room is locked
		/// </summary>
		public void CheckMeetingRoomLocked(string inRoomToken, Action<bool> inCb, CallbackDefs.StringDelegate inErrCb)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][CheckMeetingRoomLocked][Enter]");

			// For an empty token only inErrCb runs. Setting inCb to null here affects only the
			// local parameter.
			if ( String.IsNullOrEmpty(inRoomToken) )
            {
				if (inCb != null) { inCb = null; }
				if (inErrCb != null) { inErrCb("Input token is null or empty"); }
				return;
            }

			RetrieveMeetingRoomLockStatusInputData tempData = new RetrieveMeetingRoomLockStatusInputData();
			tempData.roomToken = inRoomToken;

			VrMeetingWebServiceHelperForLockStatus tempHelper = new VrMeetingWebServiceHelperForLockStatus();
			tempHelper.RetrieveMeetingRoomLockStatusRequest(
				tempData, 
				(string inStr) => 
				{
					Debug.Log("[VRMeetingViverseForBusinessManager][OnRetrieveMeetingRoomLockStatusComplete][Enter]");
					// The room counts as locked only when the reply body is exactly the quoted
					// JSON string lock, quotes included. Any other body reports false rather than
					// an error.
					if (inCb != null) { inCb("\"lock\"" == inStr); }
					Debug.Log("[VRMeetingViverseForBusinessManager][OnRetrieveMeetingRoomLockStatusComplete][Leave]");
				}, 
				(string inErr) => 
				{
					Debug.LogError("[VRMeetingViverseForBusinessManager][OnRetrieveMeetingRoomLockStatusFailed] Err : " + inErr);
					if (inErrCb != null) { inErrCb(inErr); } 
				});

			Debug.Log("[VRMeetingViverseForBusinessManager][CheckMeetingRoomLocked][Leave]");
		}

		/// <summary>
		/// Check user validation of current dynamic space
		/// </summary>
		public void CheckUserValidationOfCurrentDynamicSpace(string inRoomToken, Action<bool> inCb, CallbackDefs.StringDelegate inErrCb)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][CheckUserValidationOfCurrentDynamicSpace][Enter]");

			// Follows the same empty-token rule as CheckMeetingRoomLocked: only inErrCb runs.
			if (String.IsNullOrEmpty(inRoomToken))
			{
				if (inCb != null) { inCb = null; }
				if (inErrCb != null) { inErrCb("Input token is null or empty"); }
				return;
			}

			CheckUserValidationOfCurrentDynamicSessionInputModel tempData = new CheckUserValidationOfCurrentDynamicSessionInputModel();
			tempData.token = inRoomToken;

			VrMeetingWebServiceHelperForVfbDynamicSession tempHelper = new VrMeetingWebServiceHelperForVfbDynamicSession();
			tempHelper.CheckUserValidationOfCurrentDynamicSpaceRequest(
				tempData,
				(string inStr)=> 
				{
					Debug.Log("[VRMeetingViverseForBusinessManager][CheckUserValidationOfCurrentDynamicSpace][Complete][Enter]");
					// The space counts as valid only when the reply is exactly the quoted JSON
					// string valid; any other body reports false.
					if (inCb != null) { inCb("\"valid\"" == inStr); }
					Debug.Log("[VRMeetingViverseForBusinessManager][CheckUserValidationOfCurrentDynamicSpace][Complete][Leave]");
				}, 
				(string inErr)=> 
				{
					Debug.Log("[VRMeetingViverseForBusinessManager][CheckUserValidationOfCurrentDynamicSpace][Failed] Err : " + inErr);
					if (inErrCb != null) { inErrCb(inErr); } 
				});

			Debug.Log("[VRMeetingViverseForBusinessManager][CheckUserValidationOfCurrentDynamicSpace][Leave]");
		}

		/// <summary>
		/// Check user validation of current container or persistent space
		/// </summary>
		public void CheckUserValidationOfContainerOrPersistentSpace(string inRoomToken, Action<bool> inCb, CallbackDefs.StringDelegate inErrCb)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][CheckUserValidationOfContainerOrPersistentSpace][Enter]");

			if (String.IsNullOrEmpty(inRoomToken))
			{
				if (inCb != null) { inCb = null; }
				if (inErrCb != null) { inErrCb("Input token is null or empty"); }
				return;
			}

			// Check if is guest and return to container
			EventBus.TriggerEvent(new VfbQueryIsGuestAndBackToContainerEvent());
			// The query event asks a listener to answer with
			// VfbReturnIsGuestAndBackToContainerEvent, whose handler sets this field. The read
			// sees the latest stored answer, which is still the earlier value if no answer arrived
			// before this line.
			if ( isGuestAndAllowBackToContainer )
            {
				Debug.Log("[VRMeetingViverseForBusinessManager][CheckUserValidationOfContainerOrPersistentSpace] isGuestAndAllowBackToContainer : " + isGuestAndAllowBackToContainer );

				// An allowed guest is reported as valid with no server request.
				if (inCb != null) { inCb(true); }
				return;
			}

			// Others
			RetrieveUserValidationInOrgMeetingInputData tempData = new RetrieveUserValidationInOrgMeetingInputData();
			tempData.roomToken = inRoomToken;

			VrMeetingWebServiceHelperForCustomScene tempHelper = new VrMeetingWebServiceHelperForCustomScene();
			tempHelper.RetrieveUserValidationInOrgMeeting(
				tempData,
				(string inStr) =>
				{
					Debug.Log("[VRMeetingViverseForBusinessManager][OnRetrieveUserValidationInOrgMeetingComplete][Enter]");
					if (inCb != null) { inCb("\"valid\"" == inStr); }
					Debug.Log("[VRMeetingViverseForBusinessManager][OnRetrieveUserValidationInOrgMeetingComplete][Leave]");
				},
				(string inErr) =>
				{
					Debug.Log("[VRMeetingViverseForBusinessManager][OnRetrieveUserValidationInOrgMeetingFailed] Err : " + inErr);
					if (inErrCb != null) { inErrCb(inErr); }
				});

			Debug.Log("[VRMeetingViverseForBusinessManager][CheckUserValidationOfContainerOrPersistentSpace][Leave]");
		}

		/// <summary>
		/// Show create session UI
		/// </summary>
		private void OnVfbShowCreateSessionUiEvent(VfbShowCreateSessionUiEvent inEvent)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbShowCreateSessionUiEvent][Enter]");

			// The create event passes isCreateOrUpdateFailedBack to ShowDynamicSessionUi. The edit
			// handler uses the overload that takes the email list instead.
			if (null == uiHandler)
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][OnVfbShowCreateSessionUiEvent][Leave] No uiHandler");
				return;
			}

			uiHandler.ShowDynamicSessionUi(inEvent.pos, inEvent.rot, inEvent.data, inEvent.isCreateOrUpdateFailedBack);

			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbShowCreateSessionUiEvent][Leave]");
		}

		/// <summary>
		/// Hide create session UI
		/// </summary>
		private void OnVfbHideCreateSessionUiEvent(VfbHideCreateSessionUiEvent inEvent)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbHideCreateSessionUiEvent][Enter]");

			uiHandler.HideDynamicSessionUi();

			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbHideCreateSessionUiEvent][Leave]");
		}

		/// <summary>
		/// Show invite participant UI
		/// </summary>
		private void OnVfbShowInviteParticipantUiEvent(VfbShowInviteParticipantUiEvent inEvent)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbShowInviteParticipantUiEvent][Enter]");

			if (null == uiHandler)
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][OnVfbShowInviteParticipantUiEvent][Leave] No uiHandler");
				return;
			}

			// Forwards the event's fields in the order ShowInviteParticipantUi takes them. Here
			// pos and rot come last, unlike the other show calls.
			uiHandler.ShowInviteParticipantUi(
				inEvent.orgId,
				inEvent.spaceId,
				inEvent.spaceName,
				inEvent.addDynamicSessionInputData,
				inEvent.editingSessionId,
				inEvent.needToSendReminderEmail,
				inEvent.pos,
				inEvent.rot);

			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbShowInviteParticipantUiEvent][Leave]");
		}

		/// <summary>
		/// Hide invite participant UI
		/// </summary>
		private void OnVfbHideInviteParticipantUiEvent(VfbHideInviteParticipantUiEvent inEvent)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbHideInviteParticipantUiEvent][Enter]");

			uiHandler.HideInviteParticipantUi();

			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbHideInviteParticipantUiEvent][Leave]");
		}

		/// <summary>
		/// Show dynamic session info UI
		/// </summary>
		private void OnVfbShowDynamicSessionInfoUiEvent(VfbShowDynamicSessionInfoUiEvent inEvent)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbShowDynamicSessionInfoUiEvent][Enter]");

			if (null == uiHandler)
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][OnVfbShowDynamicSessionInfoUiEvent][Leave] No uiHandler");
				return;
			}

			// The session list and the names are passed as received, with no checks.
			uiHandler.ShowDynamicSessionInfoUi(inEvent.pos, inEvent.rot, inEvent.sessionDatas, inEvent.roomId, inEvent.spaceName, inEvent.customSceneName);

			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbShowDynamicSessionInfoUiEvent][Leave]");
		}
		
		/// <summary>
		/// Hide dynamic session info UI
		/// </summary>
		private void OnVfbHideDynamicSessionInfoUiEvent(VfbHideDynamicSessionInfoUiEvent inEvent)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbHideDynamicSessionInfoUiEvent][Enter]");

			uiHandler.HideDynamicSessionInfoUi();

			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbHideDynamicSessionInfoUiEvent][Leave]");
		}

		/// <summary>
		/// Show edit session UI
		/// </summary>
		private void OnVfbShowEditSessionUiEvent(VfbShowEditSessionUiEvent inEvent)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbShowEditSessionUiEvent][Enter]");

			if (null == uiHandler)
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][OnVfbShowEditSessionUiEvent][Leave] No uiHandler");
				return;
			}

			// Opens the same dynamic session panel as the create event, through the overload that
			// takes the event's emails.
			uiHandler.ShowDynamicSessionUi(inEvent.pos, inEvent.rot, inEvent.data, inEvent.emails);

			Debug.Log("[VRMeetingViverseForBusinessManager][OnVfbShowEditSessionUiEvent][Leave]");
		}

		/// <summary>
		/// Create org selection UI
		/// </summary>
		public void CreateOrgSelectionUi(VfbUserInfo inUserInfo, Vector3 inPos, Vector3 inRot)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][CreateOrgSelectionUi][Enter]");

			// Destroys any earlier org panel first so the field tracks a single panel. Unity
			// defers the destruction to the end of the frame, so both objects exist until then.
			if (null != selectOrgUiController)
			{
				Destroy(selectOrgUiController.gameObject);
				selectOrgUiController = null;
			}

			// When the prefab has no VfbSelectOrgUiController, the field stays null and
			// SetUserInfo is skipped.
			GameObject tempGO = GameObject.Instantiate(VRMeetingPrefabManager.instance.InitPrefab.DynamicBoardCategory.ftuSelectOrgUiPrefab);
			if (null != tempGO)
			{
				tempGO.transform.position = inPos;
				// inRot holds Euler angles in degrees.
				tempGO.transform.rotation = Quaternion.Euler(inRot);
				selectOrgUiController = tempGO.GetComponent<VfbSelectOrgUiController>();
				if (null != selectOrgUiController)
                {
					selectOrgUiController.SetUserInfo(inUserInfo);
				}
			}

			Debug.Log("[VRMeetingViverseForBusinessManager][CreateOrgSelectionUi][Leave]");
		}

		/// <summary>
		/// Create container selection UI
		/// </summary>
		public void CreateContainerSelectionUi(VfbUserInfo inUserInfo, Vector3 inPos, Vector3 inRot, bool inEnableBackBtn = true)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][CreateContainerSelectionUi][Enter]");

			// Follows the same replace-then-create pattern as the org panel. The back button's
			// state comes from inEnableBackBtn, which defaults to true.
			if (null != selectContainerUiController)
			{
				Destroy(selectContainerUiController.gameObject);
				selectContainerUiController = null;
			}

			GameObject tempGO = GameObject.Instantiate(VRMeetingPrefabManager.instance.InitPrefab.DynamicBoardCategory.ftuSelectBuildingUiPrefab);
			if (null != tempGO)
			{
				tempGO.transform.position = inPos;
				tempGO.transform.rotation = Quaternion.Euler(inRot);
				selectContainerUiController = tempGO.GetComponent<VfbSelectContainerUiController>();
				if (null != selectContainerUiController)
				{
					selectContainerUiController.SetUserInfo(inUserInfo);
					selectContainerUiController.SetBackBtnEnable(inEnableBackBtn);
				}
			}

			Debug.Log("[VRMeetingViverseForBusinessManager][CreateContainerSelectionUi][Leave]");
		}

		/// <summary>
		/// Create new container selection UI
		/// </summary>
		public void CreateNewContainerSelectionUi(VfbUserInfo inUserInfo, Vector3 inPos, Vector3 inRot)
		{
			Debug.Log("[VRMeetingViverseForBusinessManager][CreateNewContainerSelectionUi][Enter]");

			// Replaces any earlier panel like the other two. The reply check below depends on this
			// and on CloseNewContainerSelectionUi setting the field to null.
			if (null != newSelectContainerUiController)
			{
				Destroy(newSelectContainerUiController.gameObject);
				newSelectContainerUiController = null;
			}

			GameObject tempGO = GameObject.Instantiate(VRMeetingPrefabManager.instance.InitPrefab.DynamicBoardCategory.ftuNewSelectBuildingUiPrefab);
			if (null != tempGO)
			{
				tempGO.transform.position = inPos;
				tempGO.transform.rotation = Quaternion.Euler(inRot);
				newSelectContainerUiController = tempGO.GetComponent<VfbNewSelectContainerUiController>();
				if (null != newSelectContainerUiController)
				{
					newSelectContainerUiController.SetUserInfo(inUserInfo);
					// The building request is asynchronous. If the panel is closed or made anew
					// before it returns, the reply is dropped.
					VfbNewSelectContainerUiController tempController = newSelectContainerUiController;
					// Fetches the building list for the current user's profile id. On success the
					// panel shows every container and selects the first org.
					VRMeetingVFBOMCManager.Instance.GetUserBuildings(
						VRMeetingDataManager.instance.UsersData.Me.Profile.Id, 
						(VfbUserBuildingInfos inBuildingInfo) => {
							Debug.Log("[VRMeetingViverseForBusinessManager][CreateNewContainerSelectionUi] GetUserBuildings complete");
							if (null == newSelectContainerUiController || tempController != newSelectContainerUiController)
							{
								return;
							}
							newSelectContainerUiController.ShowAllContainers(inBuildingInfo);
							newSelectContainerUiController.SelectFirstOrg();
						}, 
						(ErrorResponse inErr) => { 
							// On failure only a log line is written, and the panel stays without
							// container entries.
							Debug.LogError("[VRMeetingViverseForBusinessManager][CreateNewContainerSelectionUi] GetUserBuildings failed"); 
						});
				}
			}

			Debug.Log("[VRMeetingViverseForBusinessManager][CreateNewContainerSelectionUi][Leave]");
		}

		/// <summary>
		/// Close new container selection UI
		/// </summary>
		public void CloseNewContainerSelectionUi()
        {
			Debug.Log("[VRMeetingViverseForBusinessManager][CloseNewContainerSelectionUi][Enter]");

			// Setting the field to null lets a GetUserBuildings reply that arrives late see that
			// the panel is gone and return.
			if (null != newSelectContainerUiController)
			{
				Destroy(newSelectContainerUiController.gameObject);
				newSelectContainerUiController = null;
			}

			Debug.Log("[VRMeetingViverseForBusinessManager][CloseNewContainerSelectionUi][Leave]");
		}

		#region Save User Selected info
		public void SaveUserSelectedOrgAndContainer(string inUserSelectedOrgId, string inUserSelectedContainer)
        {
			Debug.Log("[VRMeetingViverseForBusinessManager][SaveUserSelectedOrgAndContainer][Enter]");

			// Sends the choice to the server without waiting for it. The reply is only logged, and
			// nothing is cached locally.
			SetUserSelectedOrgAndContainerInputData tempInput = new SetUserSelectedOrgAndContainerInputData();
			tempInput.orgId = inUserSelectedOrgId;
			tempInput.containerToken = inUserSelectedContainer;

			VrMeetingWebServiceHelperForVfbUserSelectedOrg tempHelper = new VrMeetingWebServiceHelperForVfbUserSelectedOrg();
			tempHelper.SetUserSelectedOrgAndContainerRequest(tempInput, OnSaveUserSelectedOrgAndContainerComplete, OnSaveUserSelectedOrgAndContainerFailed);

			Debug.Log("[VRMeetingViverseForBusinessManager][SaveUserSelectedOrgAndContainer][Leave]");
		}

		private void OnSaveUserSelectedOrgAndContainerComplete(string inStr)
        {
			Debug.Log("[VRMeetingViverseForBusinessManager][OnSaveUserSelectedOrgAndContainerComplete]");
		}

		private void OnSaveUserSelectedOrgAndContainerFailed(string inErr)
        {
			Debug.LogError("[VRMeetingViverseForBusinessManager][OnSaveUserSelectedOrgAndContainerFailed] inErr : " + inErr);
		}
		#endregion // Save User Selected info

		#region Check is guest and allow return to container
		/// <summary>
		/// Only OnVfbReturnIsGuestAndBackToContainerEvent writes this field, and ClearMeetingsData
		/// leaves it unchanged.
		/// </summary>
		private bool isGuestAndAllowBackToContainer = false;
		private void OnVfbReturnIsGuestAndBackToContainerEvent(VfbReturnIsGuestAndBackToContainerEvent inEvent)
        {
			isGuestAndAllowBackToContainer = inEvent.isGuestAndAllowToContainer;
		}

		public bool IsGuestAndAllowBackToContainer()
        {
			// Uses the same query-then-read pattern as
			// CheckUserValidationOfContainerOrPersistentSpace, so the result is the last answer
			// stored.
			EventBus.TriggerEvent(new VfbQueryIsGuestAndBackToContainerEvent());
			return isGuestAndAllowBackToContainer;
		}
		#endregion // Check is guest and allow return to container

		/// <summary>
		///  Clear meetings data
		/// </summary>
		public void ClearMeetingsData()
        {
			Debug.Log("[VRMeetingViverseForBusinessManager][ClearMeetingsData][Enter]");

			// Resets the five dictionaries and the auto-join flag. The guest flag, the
			// pending-retrieval flag, the stored org callback and the open panels keep their
			// state.
			containerMeetings.Clear();
			persistentMeetings.Clear();
			dynamicMeetings.Clear();
			joinedMeetings.Clear();
			omcBuildings.Clear();

			userAutoJoinedSelectedContainer = false;

			Debug.Log("[VRMeetingViverseForBusinessManager][ClearMeetingsData][Leave]");
		}

		/// <summary>
		/// Cache omc user building info
		/// </summary>
		public void CacheOmcUserBuildingInfo(VfbUserBuildingInfos inData)
        {
			Debug.Log("[VRMeetingViverseForBusinessManager][CacheOmcUserBuildingInfo][Enter]");

			// A later building with the same building_id replaces an earlier one. Entries from
			// previous calls stay unless they are overwritten.
			for ( int i = 0; i < inData.buildings.Count;i++)
            {
				if ( omcBuildings.ContainsKey(inData.buildings[i].building_id) )
                {
					omcBuildings.Remove(inData.buildings[i].building_id);
				}
				omcBuildings.Add(inData.buildings[i].building_id, inData.buildings[i]);
			}

			Debug.Log("[VRMeetingViverseForBusinessManager][CacheOmcUserBuildingInfo][Leave]");
		}

		/// <summary>
		/// Check if self is container owner who is current room belong to
		/// </summary>
		public bool IsSelfCurrentRoomOwner()
        {
			Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurrentRoomOwner]");

			// Returns false when no current room is set. Otherwise it returns true only when a
			// cached building keyed by the room token has is_owner set, so
			// CacheOmcUserBuildingInfo must have run first.
			if ( null == VRMeetingDataManager.instance.SessionData || null == VRMeetingDataManager.instance.SessionData.CurrentFileRoomData)
			{
				return false;
			}

			if ( OmcBuildings.ContainsKey(VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token) && OmcBuildings[VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token].is_owner )
            {
				return true;
            }

			return false;
        }

		/// <summary>
		/// Check if self current container or persistent space own the session
		/// </summary>
		public void IsSelfCurContainerSpaceSessionOwner(CallbackDefs.ObjDelegate inCb)
        {
			Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner][Enter]");

			// Get org meeting data
			string tempRoomToken = VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token;
			Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] tempRoomToken : " + tempRoomToken);
			// Resolves the room through GetOrgMeetingData, so a token missing from every cache
			// reports false with no server call. inCb runs once on each path: synchronously for
			// container and unknown types, and after a reply for persistent and dynamic spaces.
			OrgMeetingAndTypeModel tempOrgMeetingData = VRMeetingViverseForBusinessManager.Instance.GetOrgMeetingData(tempRoomToken);
			if ( tempOrgMeetingData == null)
			{
				Debug.LogError("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] tempOrgMeetingData is null");
				if ( inCb != null)
                {
					inCb(false);
				}
				return;
			}
			Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] orgMeetingType : " + tempOrgMeetingData.orgMeetingType);

			// Check if container is belonged to oneself
			if (VRMeetingViverseForBusinessManager.Instance.ORG_MEETING_CONTAINER == tempOrgMeetingData.orgMeetingType)
			{
				// Container ownership comes only from the cached OMC building; no request is made.
				if ( OmcBuildings.ContainsKey(VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token) && OmcBuildings[VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token].is_owner)
                {
					Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] Self is container owner");
					if (inCb != null) { inCb(true); }
				}
                else
                {
					Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] Self is NOT container owner");
					if (inCb != null) { inCb(false); }
				}
				return;
			}
			// Check if persistent space is belonged to oneself
			else if (VRMeetingViverseForBusinessManager.Instance.ORG_MEETING_PERSISTENT == tempOrgMeetingData.orgMeetingType)
			{
				// Persistent ownership is asked of the OMC service on every call. A missing space
				// or an error counts as not owner.
				VRMeetingVFBOMCManager.Instance.GetSpaceInfo(tempRoomToken,
					(VfbSpaceInfo inSpaceInfo) => {
						Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] GetSpaceInfo complete");
						if ( inSpaceInfo != null && inSpaceInfo.space != null)
						{
							Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] Self is persistent space owner : " + inSpaceInfo.space.is_owner);
							if ( inCb != null) { inCb(inSpaceInfo.space.is_owner); }
						}
						else
						{
							Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] Self is NOT persistent space owner");
							if (inCb != null) { inCb(false); }
						}
					},
					(ErrorResponse inErr) => {
						Debug.LogError("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] GetSpaceInfo failed, err : " + inErr);
						if (inCb != null) { inCb(false); }
					},
					true);
			}
			// Check if dynamic space is belonged to oneself
			else if (VRMeetingViverseForBusinessManager.Instance.ORG_MEETING_DYNAMIC == tempOrgMeetingData.orgMeetingType)
			{
				RetrieveDynamicSessionTimePreiodInputModel tempInput = new RetrieveDynamicSessionTimePreiodInputModel();
				// Requests sessions in a ten-minute window centred on now. Example: at 10:00 the
				// window is 9:55 to 10:05, and the loop keeps the first session that is not
				// removed and spans the current timestamp.
				tempInput.startTimestamp = TimeUtility.DateTimeToTimestamp(DateTime.Now.AddMinutes(-5));
				tempInput.endTimestamp = TimeUtility.DateTimeToTimestamp(DateTime.Now.AddMinutes(5));
				tempInput.token = tempRoomToken;

				DynamicSessionData tempCurDynamicSessionData = null;

				VrMeetingWebServiceHelperForVfbDynamicSession tempHelper = new VrMeetingWebServiceHelperForVfbDynamicSession();
				tempHelper.RetrieveDynamicSessionTimePeriodRequest(
					tempInput,
					(string inStr) => {
						Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] RetrieveDynamicSessionTimePeriodRequest complete");
						long tempCurTimestamp = TimeUtility.GetCurTimeStamp();
						DynamicSessionDataArray tempArray= JsonUtility.FromJson<DynamicSessionDataArray>(inStr);
						foreach (DynamicSessionData curSessionData in tempArray.sessions)
                        {
							long tempStartTime = curSessionData.sessionStartTime;
							long tempEndTime = curSessionData.sessionEndTime;

							// The start is inclusive and the end exclusive, so a session ending
							// exactly now is not current.
							if ( false == curSessionData.removed && tempCurTimestamp >= tempStartTime && tempCurTimestamp < tempEndTime)
							{
								tempCurDynamicSessionData = curSessionData;
								break;
							}
						}

						// No ongoing session, dynamic space refers to parent container's owner
						if (tempCurDynamicSessionData == null)
						{
							Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] No ongoing dynamic session, dynamic space owner refers to parent container's owner");

							// The parent is looked up by belongToContainer in omcBuildings, so the
							// building list must be cached for this check to report true.
							if (OmcBuildings.ContainsKey(tempOrgMeetingData.belongToContainer) && OmcBuildings[tempOrgMeetingData.belongToContainer].is_owner)
							{
								Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] Self is parent container's owner, so is dynamic space owner also");
								if (inCb != null) { inCb(true); }
							}
							else
							{
								Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] Self is NOT parent container's owner");
								if (inCb != null) { inCb(false); }
							}
						}
						else
                        {
							Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] Found ongoing dynamic session, creator : " + tempCurDynamicSessionData.creatorAccountId);
							// When a session is current, only its creator counts as owner,
							// whatever the container ownership.
							bool tempResult = (tempCurDynamicSessionData.creatorAccountId == VRMeetingDataManager.instance.UsersData.Me.Profile.Id);
							if (inCb != null) { inCb(tempResult); }
						}
					},
					(string inErr) => {
						// A failed request reports false through inCb, not an error.
						Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] RetrieveDynamicSessionTimePeriodRequest failed, err : " + inErr);
						if (inCb != null) { inCb(false); }
					});
			}
			else
            {
				Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner] Meeting is not container, persistent nor dynamic space");
				if (inCb != null) { inCb(false); }
			}

			// For persistent and dynamic spaces this line logs before inCb has run.
			Debug.Log("[VRMeetingViverseForBusinessManager][IsSelfCurContainerSpaceSessionOwner][Leave]");
		}

		#region For UI and Controller Only
        /// <summary>
        /// Holds the callback of the most recent RetrieveAllMeetingsOfOrg. The reply lambda sets it
        /// back to its own inCb before OnRetrieveAllMeetingsOfOrgComplete fires it and clears it.
        /// </summary>
        private CallbackDefs.VoidDelegate retrieveAllMeetingsOfOrgCb = null;
		#endregion // For UI and Controller Only
    }
}
