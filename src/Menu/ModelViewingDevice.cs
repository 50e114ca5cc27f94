/*
 * Reacts to event-bus messages about the locally viewed and shared 3D models, and keeps the
 * counters and flags that other parts of ModelViewingDevice read. Sharing handlers remove or close
 * entries in the shared sharedModels list. Per-model sync events are routed to the matching
 * SharedModel by id, and query events are answered by raising a matching return event with
 * gathered data. Update polls four download and load wait stages every frame. The
 * polygon-streaming triangle budget is written into streamController from either a locally saved
 * value or a quality preset. Hard-disk cache validity is tracked in a JSON metadata file stored
 * next to each model's working path.
 */
#define DEBUG_RETROACTIVE_FIX_METADATA_CLIENT
#define OBSERVE_MEMORY
#define NO_RESTRICT_CHECK_MODEL_EXTENSION_NAME
#define KEEP_TEMP_FOLDER_FILE
#define USE_TRILIB_LOW_MEMORY
#define JUDGE_HARD_DISK_CACHE_FILE_UP_TO_DATE
#define FIX_BUTTONS_BUG_WHEN_MENU_ON_DURING_GRAB_OBJECT
#define SCRIPTING_DEFINE_SYMBOLS_WEB_GL
#define SCRIPTING_DEFINE_SYMBOLS_WEB_GL_PARTIAL_FEATURE
#define LOAD_BACKUP_MESH
#define SHOW_LOAD_BACKUP_MESH_PROGRESS_LOG
#define QUEUE_ASYNC_TASK_LOAD_MODEL 
#define LOAD_V2
#define UPDATE_STATE_WITH_EASY_DOWNLOAD
#define ENABLE_SWITCH


using UnityEngine;

using System.Collections.Generic;

using System;

using System.IO.Compression;

using Newtonsoft.Json;

using RestSharp;
using RestSharp.Serialization.Json;

using TriLibCore;

namespace VRMeeting.Menu {
public partial class ModelViewingDevice : MonoBehaviour {

	/// <summary>
	/// Only a lock (isLock true) unshares all models, passing true, and asks the UI to close the
	/// model command; an unlock just clears the flag and reshares nothing.
	/// </summary>
	private void OnHostControlBeRequestedToLockShareEvent(VRMeeting.Events.HostControl.HostControlBeRequestedToLockShareEvent inEvent) {
		Debug.Log("[ModelViewingDevice][OnHostControlBeRequestedToLockShareEvent] lock : " + inEvent.isLock);
		isHostLockedShare = inEvent.isLock;
		if(isHostLockedShare) {
			this.UnShareAllModels(true);
			CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.UI.CloseModelCommandEvent(true));

		}
	}

	/// <summary>
	/// Forwards the event's immediately flag unchanged, the same way OnClearSelfSharedModels does.
	/// </summary>
	private void OnStopAllMySharing(VRMeeting.Events.StopAllMySharingEvent theEvent) {
		UnShareAllModels(theEvent.immediately);
	}

	private void OnClearSelfSharedModels(VRMeeting.Events.ModelInteraction.ClearSelfSharedModelsEvent theEvent) {
		Debug.Log("[ModelViewingDevice][OnClearSelfSharedModels][Enter]");
		UnShareAllModels(theEvent.immediately);
		Debug.Log("[ModelViewingDevice][OnClearSelfSharedModels][Leave]");
	}

	/// <summary>
	/// Linear search of the event's urdList by id; an empty or non-matching list returns false, so
	/// the caller treats the model as closed.
	/// </summary>
	private bool IsModelStillExist(VRMeeting.Events.Multiplayer.VRMeetingMultiplayerUpdateClosed3DModelEvent theEvent, long modelId) {
		foreach(VRMeeting.Session.UpdateContentRoomDataCoOwnerIds urd in theEvent.urdList) {
			if(modelId == urd.id) {
				return true;
			}
		}
		return false;
	}

	private void OnUpdateClosed3DModel(VRMeeting.Events.Multiplayer.VRMeetingMultiplayerUpdateClosed3DModelEvent theEvent) {
		Debug.Log("[ModelViewingDevice][OnUpdateClosed3DModel][Enter]");

		// Closed models are gathered first because removing from sharedModels inside the foreach
		// over it would throw InvalidOperationException.
		List<SharedModel> closedModels = new List<SharedModel>();
		foreach(SharedModel sharedModel in sharedModels) {
			if(false == IsModelStillExist(theEvent, sharedModel.ID)) {
				closedModels.Add(sharedModel);
			}
		}

		// Walks backwards, closing each model before removing it. Example: shared ids 1, 2, 3 and
		// urdList holding only 2 gives closedModels [1, 3]; 3 then 1 are closed, leaving [2].
		for( int i=closedModels.Count-1; i>= 0; --i) {
			Debug.Log("[ModelViewingDevice][OnUpdateClosed3DModel] close model: " + closedModels[i].ID);
			closedModels[i].Close();
			sharedModels.Remove(closedModels[i]);
		}

		// The search for ownerless models needs online user data, so it is only scheduled after
		// the local player has joined the room, with a 0.5 second delay argument.
		if(selfPlayerJoinedRoom) {
			Debug.Log("[ModelViewingDevice][OnUpdateClosed3DModel] Player joined room, should have online user data, can search no owner model and help to close them");
			StartToSearchNoOwner3DModels(0.5f);
		}

		Debug.Log("[ModelViewingDevice][OnUpdateClosed3DModel][Leave]");
	}

	// Update is called once per frame
	void Update()
	{
		UpdateWaitForDownload();
		UpdateWaitForUserConfirmDownload();
		UpdateWaitForLoad();
		UpdateWaitForUserConfirmLoad();
	}
		

	// about option menu
	private void OnDraw3DOptionMenuEnabledOrDisabled(VRMeeting.Events.Draw3D.PDSDraw3DOptionMenuEnableEvent theEvent) {
		// Counts open drawing-pen option menus. A disable with no matching enable would go below
		// zero, so the count is clamped back to 0 (0 then disable gives -1, reset to 0).
		if(theEvent.isEnable) {
			numDrawingPenOptionMenus++;
		} else {
			numDrawingPenOptionMenus--;
			if(numDrawingPenOptionMenus < 0) {
				numDrawingPenOptionMenus = 0;
			}
		}
	}

	private void OnCreateLaserPenOptionMenuEvent(VRMeeting.Events.LaserPen.CreateLaserPenOptionMenuEvent theEvent) {
		numLaserPenOptionMenus++;
	}

	/// <summary>
	/// The laser, emoji, sticky-note and screen-capture counters follow the same rule: increments
	/// are unbounded and decrements are clamped at zero.
	/// </summary>
	private void OnDestroyLaserPenOptionMenuEvent(VRMeeting.Events.LaserPen.DestroyLaserPenOptionMenuEvent theEvent) {
		numLaserPenOptionMenus--;
		if(numLaserPenOptionMenus < 0) {
			numLaserPenOptionMenus = 0;
		}
	}

	private void OnCreateEmojiOptionMenuEvent(VRMeeting.Events.Emoji.CreateEmojiOptionMenuEvent theEvent) {
		numEmojiOptionMenus++;
	}

	private void OnDestroyEmojiOptionMenuEvent(VRMeeting.Events.Emoji.DestroyEmojiOptionMenuEvent theEvent) {
		numEmojiOptionMenus--;
		if(numEmojiOptionMenus < 0) {
			numEmojiOptionMenus = 0;
		}
	}

	private void OnOpenAnnotationOptionMenuEvent(VRMeeting.Events.Annotation.PDSOpenAnnotationOptionMenuEvent theEvent) {
		numStickyNoteOptionMenus++;
	}

	private void OnCloseAnnotationOptionMenuEvent(VRMeeting.Events.Annotation.PDSCloseAnnotationOptionMenuEvent theEvent) {
		numStickyNoteOptionMenus--;
		if(numStickyNoteOptionMenus < 0) {
			numStickyNoteOptionMenus = 0;
		}
	}

	private void OnCreateScreenCaptureOptionMenuEvent(VRMeeting.Events.ScreenCapture.CreateScreenCaptureOptionMenuEvent theEvent) {
		numScreenCaptureOptionMenus++;
	}

	private void OnDestroyScreenCaptureOptionMenuEvent(VRMeeting.Events.ScreenCapture.DestroyScreenCaptureOptionMenuEvent theEvent) {
		numScreenCaptureOptionMenus--;
		if(numScreenCaptureOptionMenus < 0) {
			numScreenCaptureOptionMenus = 0;
		}
	}

	/// <summary>
	/// Hand ids other than LEFT and RIGHT leave both placing-menu flags unchanged.
	/// </summary>
	private void OnModelPlacingMenuEnabled(VRMeeting.Events.ModelPlacing.ModelPlacingMenuEnabledEvent theEvent) {
		if(CommonComponent.Hand.LEFT == theEvent.handId) {
			isLeftModelPlacingMenuEnabled = true;
		} else if( CommonComponent.Hand.RIGHT == theEvent.handId) {
			isRightModelPlacingMenuEnabled = true;
		}
	}

	private void OnModelPlacingMenuDisabled(VRMeeting.Events.ModelPlacing.ModelPlacingMenuDisabledEvent theEvent) {
		if(CommonComponent.Hand.LEFT == theEvent.handId) {
			isLeftModelPlacingMenuEnabled = false;
		} else if( CommonComponent.Hand.RIGHT == theEvent.handId) {
			isRightModelPlacingMenuEnabled = false;
		}
	}

	private void OnUiStartDrag(VRMeeting.Events.UI.UiStartDragEvent theEvent) {
		
		// Each hand has its own flag, so a stop on one hand does not clear a drag still held by
		// the other hand.
		if(CommonComponent.Hand.LEFT == theEvent.Hand) {
			isLeftHandDraggingUI = true;
		} else if( CommonComponent.Hand.RIGHT == theEvent.Hand) {
			isRightHandDraggingUI = true;
		}
	}

	private void OnUiStopDrag(VRMeeting.Events.UI.UiStopDragEvent theEvent) {
		if(CommonComponent.Hand.LEFT == theEvent.Hand) {
			isLeftHandDraggingUI = false;
		} else if( CommonComponent.Hand.RIGHT == theEvent.Hand) {
			isRightHandDraggingUI = false;
		}
	}

	private void OnWebRequestEncounterErrorEvent(VRMeeting.Events.WebRequest.WebRequestEncounterErrorEvent inEvent) {
		Debug.Log("[ModelViewingDevice][OnWebRequestEncounterErrorEvent][Enter]");
		// A web request error only closes the shared models while the user is in their own
		// personal office; anywhere else this handler does nothing beyond logging.
		if(IsInSelfPersonalOffice()) {
			this.CloseAllSharedModels();
		}
		Debug.Log("[ModelViewingDevice][OnWebRequestEncounterErrorEvent][Leave]");
	}

	private void OnWebRequestCheckWebRequestSuccessEvent(VRMeeting.Events.WebRequest.WebRequestCheckWebRequestSuccessEvent inEvent) {
		Debug.Log("[ModelViewingDevice][OnWebRequestCheckWebRequestSuccessEvent][Enter]");
		// After a successful request check in the own personal office, the current 3D model state
		// is fetched again from the multiplayer manager. The caller tag is passed for logging, and
		// null is passed as the second argument.
		if(IsInSelfPersonalOffice()) {
			VRMeeting.Multiplayer.VRMeetingMultiplayerManager.instance.GetCurrent3DModelState("[OnWebRequestCheckWebRequestSuccessEvent]", null);
		}
		Debug.Log("[ModelViewingDevice][OnWebRequestCheckWebRequestSuccessEvent][Leave]");
	}
	
	/// <summary>
	/// Builds one request covering every shared model whose control owner is the local player. On
	/// success it notifies the other players with a play message. Success and error both raise the
	/// complete event, so anything waiting on it is released either way.
	/// </summary>
	private void OnPDSMakeSelfPublishModelIsRoomCreatorEvent(VRMeeting.Events.ModelInteraction.PDSMakeSelfPublishModelIsRoomCreatorEvent inEvent) {
		Debug.Log("[ModelViewingDevice][OnPDSMakeSelfPublishModelIsRoomCreatorEvent][Enter]");
		VRMeeting.Session.ForceUpdateModelIsPublishedByRoomCreatorInputData inputData = new VRMeeting.Session.ForceUpdateModelIsPublishedByRoomCreatorInputData();

		List<long> ids = new List<long>();
		string myPlayerId = GetLocalPlayerID();
		// string.Equals is null-safe. If the local player owns no models, an empty id array is
		// still sent.
		for( int i =0 ; i <sharedModels.Count; i++) {
			SharedModel sharedModel = sharedModels[i];
			if(string.Equals(sharedModel.metadata.modelControlOwner, myPlayerId)) {
				ids.Add(sharedModel.ID);
				Debug.Log("[ModelViewingDevice][OnPDSMakeSelfPublishModelIsRoomCreatorEvent] Add ID : " + sharedModel.ID);
			}
		}
			
		inputData.ids = ids.ToArray();
		inputData.belongRoomToken = VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token;
		inputData.isPublishedByRoomCreator = inEvent.isPublishedByRoomCreator;

		VrMeetingWebServiceHelper webServiceHelper = new VrMeetingWebServiceHelper();
		webServiceHelper.ForceUpdateIsPublishByRoomCreatorRequest(
			inputData,
			(string inStr)=> {
				Debug.Log("[ModelViewingDevice][OnPDSMakeSelfPublishModelIsRoomCreatorEvent] complete");
				VRMeeting.Multiplayer.VRMeetingMultiplayerManager.instance.SendPlay3DModelMessage(CommonComponent.NetworkTargets.OTHERS);
				CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.ModelInteraction.PDSMakeSelfPublishModelIsRoomCreatorCompleteEvent());
			},
			(string inErr)=> {
				Debug.LogError("[ModelViewingDevice][OnPDSMakeSelfPublishModelIsRoomCreatorEvent] inErr : " + inErr);
				CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.ModelInteraction.PDSMakeSelfPublishModelIsRoomCreatorCompleteEvent());
			},
			false
		);

		Debug.Log("[ModelViewingDevice][OnPDSMakeSelfPublishModelIsRoomCreatorEvent][Leave]");
	}
	
	/// <summary>
	/// Updates only the model id carried by the event, with no ownership filter. The callbacks just
	/// log, and the last argument is true, where the self-publish variant passes false.
	/// </summary>
	private void OnPDSMakeModelIsRoomCreatorEvent(VRMeeting.Events.ModelInteraction.PDSMakeModelIsRoomCreatorEvent inEvent) {
		Debug.Log("[ModelViewingDevice][OnPDSMakeModelIsRoomCreatorEvent][Enter]");
		VRMeeting.Session.ForceUpdateModelIsPublishedByRoomCreatorInputData inputData = new VRMeeting.Session.ForceUpdateModelIsPublishedByRoomCreatorInputData();

		List<long> ids = new List<long>();
		ids.Add(inEvent.modelId);
		string myPlayerId = GetLocalPlayerID();
	
		inputData.ids = ids.ToArray();
		inputData.belongRoomToken = VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token;
		inputData.isPublishedByRoomCreator = inEvent.isPublishedByRoomCreator;

		VrMeetingWebServiceHelper webServiceHelper = new VrMeetingWebServiceHelper();
		webServiceHelper.ForceUpdateIsPublishByRoomCreatorRequest(
			inputData,
			(string inStr)=> {
				Debug.Log("[ModelViewingDevice][OnPDSMakeModelIsRoomCreatorEvent] complete");
			},
			(string inErr)=> {
				Debug.LogError("[ModelViewingDevice][OnPDSMakeModelIsRoomCreatorEvent] inErr : " + inErr);
			},
			true
		);

		Debug.Log("[ModelViewingDevice][OnPDSMakeModelIsRoomCreatorEvent][Leave]");
	}

	private bool IsInSelfPersonalOffice() {
		// The && chain short-circuits, so a null SessionData or CurrentFileRoomData stops the
		// check before any dereference. All of these must hold: the room is a personal office, its
		// custom scene matches the join manager's personal office scene, and its creator is the
		// signed-in account.
		return null != VRMeetingDataManager.instance.SessionData 
			&& VRMeetingDataManager.instance.SessionData.CurrentFileRoomData != null 
			&& VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.isPersonalOffice 
			&& CommonComponent.ManagerComponent<VRMeetingJoinRoomManager>.Instance.PersonalOfficeCustomScene == VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.customScene
			&& CommonComponent.SocialManager.instance.IsSignInAccount(VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.creator);
			
	}
		
	private void OnPDSQuerySelf3DModelNumEvent(VRMeeting.Events.PDS.UI.PDSQuerySelf3DModelNumEvent inEvent) {
		// Answers the query event with a separate return event that carries GetSelfModelCount.
		CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.PDS.UI.PDSReturnSelf3DModelNumEvent(GetSelfModelCount()));
	}

	private void OnLowMemoryStatus(VRMeeting.Events.Memory.LowMemoryStatusEvent inEvent) {
		OnLowMemory();
	}

	private void OnVRMeetingMultiplayer3DModelSetLockEvent(VRMeeting.Events.Multiplayer.VRMeetingMultiplayer3DModelSetLockEvent inEvent) {
		Debug.Log("[Request3DModelControlHandler][VRMeetingMultiplayer3DModelSetLockEvent][Enter]");
		// A null event or an id not found in the shared models is only logged. Otherwise the lock
		// state is applied through SetLock. The auto-rotate and init-scale handlers below use the
		// same pattern.
		if(null != inEvent) {
			Debug.Log("[Request3DModelControlHandler][VRMeetingMultiplayer3DModelSetLockEvent] modelId: " + inEvent.modelId);
			ModelViewingDevice.SharedModel ContentWindow = FindSharedModel(inEvent.modelId);
			if(null == ContentWindow) {
				Debug.LogError("[Request3DModelControlHandler][VRMeetingMultiplayer3DModelSetLockEvent] sharedModel not found. modelId: " + inEvent.modelId);
			} else {
				ContentWindow.SetLock(inEvent.isLocked);
			}
		}
		Debug.Log("[Request3DModelControlHandler][VRMeetingMultiplayer3DModelSetLockEvent][Leave]");
	}

	private void OnVRMeetingMultiplayer3DModelSetAutoRotateEvent(VRMeeting.Events.Multiplayer.VRMeetingMultiplayer3DModelSetAutoRotateEvent inEvent) {
		Debug.Log("[ModelViewingDevice][VRMeetingMultiplayer3DModelSetAutoRotateEvent][Enter]");
		if(null != inEvent) {
			Debug.Log("[ModelViewingDevice][VRMeetingMultiplayer3DModelSetAutoRotateEvent] modelId: " + inEvent.modelId);
			ModelViewingDevice.SharedModel ContentWindow = FindSharedModel(inEvent.modelId);
			if(null == ContentWindow) {
				Debug.LogError("[ModelViewingDevice][VRMeetingMultiplayer3DModelSetAutoRotateEvent] sharedModel not found. modelId: " + inEvent.modelId);
			} else {
				ContentWindow.SetAutoRotate(inEvent.isAutoRotating);
			}

		}
		Debug.Log("[ModelViewingDevice][VRMeetingMultiplayer3DModelSetAutoRotateEvent][Leave]");
	}

	private void OnVRMeetingMultiplayer3DModelSetInitScaleEvent(VRMeeting.Events.Multiplayer.VRMeetingMultiplayer3DModelSetInitScaleEvent inEvent) {
		Debug.Log("[ModelViewingDevice][OnVRMeetingMultiplayer3DModelSetInitScaleEvent][Enter]");
		if(null != inEvent) {
			Debug.Log("[ModelViewingDevice][OnVRMeetingMultiplayer3DModelSetInitScaleEvent] modelId: " + inEvent.modelId);
			ModelViewingDevice.SharedModel ContentWindow = FindSharedModel(inEvent.modelId);
			if(null == ContentWindow) {
				Debug.LogError("[ModelViewingDevice][OnVRMeetingMultiplayer3DModelSetInitScaleEvent] sharedModel not found. modelId: " + inEvent.modelId);
			} else {
				ContentWindow.SetInitScale(inEvent.scale);
			}
		}
		Debug.Log("[ModelViewingDevice][OnVRMeetingMultiplayer3DModelSetInitScaleEvent][Leave]");
	}

	private void OnRetrievePlacedSharedModelsEvent(VRMeeting.Events.PlacedObjects.RetrieveSharedModelPlacedInfosEvent e) {
		Debug.Log("[ModelViewingDevice][OnRetrievePlacedSharedModelsEvent][Enter]");

		List<VRMeeting.PlacedObjects.PlacedObjectInfo> allSharedModelInfos = new List<VRMeeting.PlacedObjects.PlacedObjectInfo>();
		VRMeeting.Users.UsersDataHandler usersData = VRMeetingDataManager.instance.UsersData;
		// Reassigns the sharedModels field from GetAllSharedModels before iterating it, so later
		// code in the class sees this refreshed list.
		sharedModels = GetAllSharedModels();
		sharedModels.ForEach((x) => {
			var m = x.metadata;

			// A null, empty or whitespace owner name is shown as "-".
			var ownerName = !string.IsNullOrWhiteSpace(m.ownerName) ? m.ownerName : "-";

			// The creation timestamp is converted to local time and formatted with a 12-hour clock
			// plus an AM/PM designator (hh and tt).
			var createTime = TimeUtils.TimeUtility.GetDateTimeFromTimeStamp(m.createTimeStamp).ToLocalTime().ToString("yyyy/MM/dd hh:mm tt");

			var isOwner = m.modelControlOwner == usersData.Me.Profile.Id;

			// The format is the text after the last dot. "chair.fbx" gives "fbx", "a.b.obj" gives
			// "obj", and a name with no dot gives the whole name.
			string[] segments = m.objectName.Split(new char[]{'.'});
			var format = segments[segments.Length-1];

			// Stays -1 when the model has no ModelMemoryUsageEstimator component, so receivers can
			// tell that no estimate exists.
			float estimatedModelMemoryUsage = -1;
			if( null == x.Model) {
				Debug.LogError("[ModelViewingDevice][OnRetrievePlacedSharedModelsEvent] model is null : " + x.metadata?.ToString());
				// Returning from the lambda skips only this model, so the returned list can be
				// shorter than sharedModels.
				return;
			}
			RecordMemory.ModelMemoryUsageEstimator estimator = x.Model.GetComponent<RecordMemory.ModelMemoryUsageEstimator>();
			if(null != estimator) {
				Debug.Log("[ModelViewingDevice][OnRetrievePlacedSharedModelsEvent] Estimate memory");
				estimatedModelMemoryUsage = estimator.EstimateMemoryUsage(x.metadata.objectName, x.metadata.ownerName, x.metadata.textureAccumulatedSize, x.metadata.IsPolygonStreaming);
			} 

			var sharedModelInfo = new PlacedObjects.SharedModelPlacedInfo(
				x.Model,
				m.objectName,
				m.modelControlOwner,
				ownerName,
				createTime,
				format,
				isOwner,
				x.ID,
				x.metadata.IsPolygonStreaming,
				estimatedModelMemoryUsage,
				x.metadata.fileSize,
				x.metadata.displayGroup
			);

			allSharedModelInfos.Add(sharedModelInfo);

		});
		CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.PlacedObjects.ReturnSharedModelPlacedInfosEvent(allSharedModelInfos));
	}

	private void OnGetModelMemoryUsageListEvent(RecordMemory.GetModelMemoryUsageListEvent evt) {
		// Also replaces sharedModels with GetAllSharedModels. Models without an estimator
		// component are left out of the list. Non-streaming models are added with whatever
		// estimate they already hold.
		Debug.Log("[ModelViewingDevice][OnGetContentWindowTextureMemoryUsageListEvent]");

		List<RecordMemory.ModelMemoryUsageEstimator> list = new List<RecordMemory.ModelMemoryUsageEstimator>();
		VRMeeting.Users.UsersDataHandler usersData = VRMeetingDataManager.instance.UsersData;
		sharedModels = GetAllSharedModels();
		sharedModels.ForEach((x) => {
			// A model still loading has no Model object yet and is skipped. For streaming models
			// the estimate is refreshed before the estimator is added to the list.
			if( null == x.Model) {
				return;
			}
			RecordMemory.ModelMemoryUsageEstimator estimator = x.Model.GetComponent<RecordMemory.ModelMemoryUsageEstimator>();
			if(null != estimator) {
					if(x.metadata.IsPolygonStreaming) {
						Debug.Log("[ModelViewingDevice][OnGetModelMemoryUsageListEvent] PolygonStreaming model");
						estimator.EstimateMemoryUsage(x.metadata.objectName, x.metadata.ownerName, x.metadata.textureAccumulatedSize, x.metadata.IsPolygonStreaming);
					}
				list.Add(estimator);
			}
		});
		CommonComponent.EventBus.TriggerEvent(new RecordMemory.ReceiveModelMemoryUsageListEvent(list));
	}

	private void OnRemovePlacedSharedModelEvent(VRMeeting.Events.PlacedObjects.RemovePlacedSharedModelEvent e) {
		Debug.Log("[ModelViewingDevice][OnRemovePlacedSharedModelEvent][Enter]");
		// Unshares one model by id, passing false where the host-lock path passes true.
		this.UnShareModel(e.id, false);
	}

	private void OnTelemetryRetrieveSharedModelNumberEvent(VRMeeting.Events.TelemetryEvents.TelemetryRetrieveSharedModelNumberEvent theEvent) {
		Debug.Log("[ModelViewingDevice][OnTelemetryRetrieveSharedModelNumberEvent][Enter]");
		int num = 0;
		List<SharedModel> list = this.GetAllSharedModels();
		// A null list is reported as 0 models.
		if(null != list) {
			num = list.Count;
		}
		CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.TelemetryEvents.TelemetryReturnSharedModelNumberEvent(num));
	}

	private void OnVisualQualityLevelSettingsChanged(VRMeeting.Events.PDS.PDSSettingsChangedEvent theEvent) {
		// Other setting ids are ignored. newSettingValue is cast straight to the VisualQuality
		// enum.
		if(theEvent.settingItemId == SettingsItemId.VisualQuality) {
			VisualQuality visualQuality = (VisualQuality)theEvent.newSettingValue;
			Debug.Log("[ModelViewingDevice][PolygonStreaming][OnVisualQualityLevelSettingsChanged] " + visualQuality);
			SetTriangleBudget(visualQuality);
		}
	}

	/// <summary>
	/// A locally saved budget overrides the quality preset, but only if it parses and lies within
	/// POLYGON_STREAMING_LOWEST_BUDGET..POLYGON_STREAMING_HIGHEST_BUDGET, inclusive at both ends.
	/// An unknown quality falls back to the medium preset.
	/// </summary>
	void SetTriangleBudget(VisualQuality visualQuality) {
		int tempQualityBudget;
		switch (visualQuality) {
			case VisualQuality.Low:
				tempQualityBudget = lowQuality;
				break;
			case VisualQuality.Mid:
				tempQualityBudget = mediumQuality;
				break;
			case VisualQuality.High:
				tempQualityBudget = highQuality;
				break;
			default:
				tempQualityBudget = mediumQuality;
				break;
		}

		string savedBudget = PDSSettingsUtils.LoadPolygonStreamingBudgetFromLocal();
		int storedBudget = 0;

		// On a parse failure TryParse sets storedBudget to 0. For example, a missing or "abc"
		// value becomes 0, which goes to the preset branch unless 0 is inside the allowed range.
		int.TryParse(savedBudget, out storedBudget);
		if(storedBudget >= POLYGON_STREAMING_LOWEST_BUDGET && storedBudget <= POLYGON_STREAMING_HIGHEST_BUDGET) {
			// valid budget
			Debug.Log("[ModelViewingDevice][PolygonStreaming][SetTriangleBudget] " + storedBudget);
			streamController.streamControllerInitOptions.TriangleBudget = storedBudget;
		} else {
			// invalid budget, use loaded visual quality
			Debug.Log("[ModelViewingDevice][PolygonStreaming][SetTriangleBudget] " + tempQualityBudget);
			streamController.streamControllerInitOptions.TriangleBudget = tempQualityBudget;
		}
	}

	int GetTriangleBudget() {
		// Returns 0 when streamController or its init options are null, so a budget of 0 from the
		// retrieve event means no controller is available.
		if(null != streamController && null != streamController.streamControllerInitOptions) {
			return streamController.streamControllerInitOptions.TriangleBudget;
		} else {
			return 0;
		}
	}
	private void OnSetPolygonStreamingBudgetEvent(VRMeeting.Events.Settings.SetPolygonStreamingBudgetEvent inEvent) {
		Debug.Log("[ModelViewingDevice][OnSetPolygonStreamingBudgetEvent] polygonStreamingBudget : " + inEvent.polygonStreamingBudget);
		// The event value is applied as given, with no range check and without saving it locally.
		streamController.streamControllerInitOptions.TriangleBudget = inEvent.polygonStreamingBudget;
	}
	private void OnSetPolygonStreamingBudgetByQualitySettingsEvent(VRMeeting.Events.Settings.SetPolygonStreamingBudgetByQualitySettingsEvent inEvent) {
		Debug.Log("[ModelViewingDevice][OnSetPolygonStreamingBudgetByQualitySettingsEvent] visualQuality : " + inEvent.visualQuality);
		// Goes through SetTriangleBudget, so a valid locally saved budget still takes precedence
		// over the requested quality.
		SetTriangleBudget(inEvent.visualQuality);
	}
	private void OnRetrievePolygonStreamingBudgetEvent(VRMeeting.Events.Settings.RetrievePolygonStreamingBudgetEvent inEvent) {
		Debug.Log("[ModelViewingDevice][OnRetrievePolygonStreamingBudgetEvent]");
		CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.Settings.ReturnPolygonStreamingBudgetEvent(GetTriangleBudget()));
	}
		

	/// <summary>
	/// The same quality-to-budget mapping as SetTriangleBudget, but it only returns the preset and
	/// ignores any saved budget.
	/// </summary>
	public static int GetTriangleBudget(VisualQuality inVisualQuality) {
		switch (inVisualQuality) {
			case VisualQuality.Low:
				return lowQuality;
			case VisualQuality.Mid:
				return mediumQuality;
			case VisualQuality.High:
				return highQuality;
			default:
				return mediumQuality;
		}
	}

	// ------------ about hardisk cache -----------
	internal bool IsHardDiskCacheFileUpToDate(long modelLastWriteTimeStamp, string modelWorkingPath) {
		// The cache counts as current only if three things hold: the metadata file next to the
		// model path exists, its JSON marks the download complete, and the model timestamp is at
		// most the stored one. Example: model 1000 against stored 1200 gives true, model 1300
		// gives false, and equal values count as current.
		Debug.Log("[ModelViewingDevice][IsHardDiskCacheFileUpToDate][Enter]");
		string metaDataFilePath= modelWorkingPath + ModelViewingDevice.metaDataFileExtension;
		if ( !System.IO.File.Exists( metaDataFilePath)) {
			Debug.Log("[ModelViewingDevice][IsHardDiskCacheFileUpToDate][Leave] " + metaDataFilePath + " not exist.");
			return false;
		}
		// The File.Exists check above ensures the reader opens an existing file. Read or JSON
		// errors are not caught here and propagate to the caller.
		string fileContext = LoadMetaDataFile(metaDataFilePath);
		Debug.Log("[ModelViewingDevice][IsHardDiskCacheFileUpToDate] "+ fileContext);
		ModelInteraction.ModelHardDiskCacheMetaData metaData = JsonConvert.DeserializeObject<ModelInteraction.ModelHardDiskCacheMetaData>(fileContext);
		if(!metaData.isDownloadComplete) {
			Debug.Log("[ModelViewingDevice][IsHardDiskCacheFileUpToDate][Leave] isDownloadComplete not existed or false");
			return false;
		}
		long hardDiskCacheFileLastWriteTimeStamp = metaData.LastWriteTimeStamp;
		Debug.Log("[ModelViewingDevice][IsHardDiskCacheFileUpToDate]\ncurrent model LastWriteTimeStamp:\n"+modelLastWriteTimeStamp+"\nhard disk file LastWriteTimeStamp:\n"+hardDiskCacheFileLastWriteTimeStamp);

		bool isUpToDate = (modelLastWriteTimeStamp <= hardDiskCacheFileLastWriteTimeStamp);
		Debug.Log("[ModelViewingDevice][IsHardDiskCacheFileUpToDate][Leave]");
		return isUpToDate;
	}

	/// <summary>
	/// Overwrites the metadata file (append false) with the model's timestamp and a completion
	/// flag. Exceptions are logged and swallowed, and the Leave log prints on every path.
	/// </summary>
	internal void SaveMetaDataFile(string modelWorkingPath, ModelMetadata metadata, bool isDownloadComplete) {
		Debug.Log("[ModelViewingDevice][SaveMetaDataFile][Enter]");
		try {
			if(string.IsNullOrEmpty(modelWorkingPath)) {
				Debug.LogError("[ModelViewingDevice][SaveMetaDataFile] modelWorkingPath is null or empty");
				return;
			}
			System.IO.StreamWriter writer = new System.IO.StreamWriter(modelWorkingPath + ModelViewingDevice.metaDataFileExtension, false);
			// A timestamp of long.MaxValue is stored as 0, so a later IsHardDiskCacheFileUpToDate
			// check with, for example, timestamp 500 tests 500 <= 0, finds it out of date and
			// triggers a refetch.
			string fileContext = JsonConvert.SerializeObject(new ModelInteraction.ModelHardDiskCacheMetaData(metadata.lastWriteTimeStamp == long.MaxValue? 0: metadata.lastWriteTimeStamp, isDownloadComplete)); 
			writer.WriteLine(fileContext);
			writer.Close();
		} catch(Exception e) {
			Debug.LogError("[ModelViewingDevice][SaveMetaDataFile] Exception: " + e.Message);
		}
		Debug.Log("[ModelViewingDevice][SaveMetaDataFile][Leave]  writer closed");
	}

	private string LoadMetaDataFile(string metaDataFilePath) {
		Debug.Log("[ModelViewingDevice][GetLastWriteTimeStampFromFile][Enter]");

		// Reads the whole metadata file as one string, which the caller parses as JSON.
		System.IO.StreamReader reader = new System.IO.StreamReader(metaDataFilePath);
		string fileContext = reader.ReadToEnd();
		reader.Close();

		Debug.Log("[ModelViewingDevice][GetLastWriteTimeStampFromFile][Leave] " + fileContext);
		return fileContext;
	}

	private void DeleteOutDatedFileFromHardDiskCache() {
		Debug.Log("[ModelViewingDevice][DeleteOutDatedFileFromHardDiskCache][Enter] ");
		// Runs the shared outdated-file cleanup on the hard-disk cache folder;
		// DeleteOutDatedTempMetaDataAndFile runs the same cleanup on the non-owner model folder.
		DeleteOutDatedMetaDataAndFile(ModelViewingDevice.hardDiskCacheLocalFolderName);
		Debug.Log("[ModelViewingDevice][DeleteOutDatedFileFromHardDiskCache][Leave] ");
	}

	private void DeleteOutDatedTempMetaDataAndFile() {
		Debug.Log("[ModelViewingDevice][DeleteOutDatedTempMetaDataAndFile][Enter] ");
		DeleteOutDatedMetaDataAndFile(ModelViewingDevice.nonOwnerModelLocalFolderName);
		Debug.Log("[ModelViewingDevice][DeleteOutDatedTempMetaDataAndFile][Leave] ");
	}
}

}
