/*
 * Keeps the room's shared 3D models on this device. Models announced by the room go into a main
 * list and are pushed through a download queue and then a load queue, each drained by its own
 * update method. Models are matched by id, and both queues hold the same SharedModel instances as
 * the main list. The load step skips any model closed in the meantime. Files go under the
 * persistent data path in one folder for the local user's models and another for everyone else's.
 * Event listeners follow the component's enabled state, while the room-join hook follows its
 * lifetime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CommonComponent;
using UnityEngine;
using VRMeeting.Events.Multiplayer;
using VRMeeting.Multiplayer;

namespace VRMeeting.Menu {
public partial class ModelViewingDevice : MonoBehaviour {

	/// <summary>
	/// A 3D model shared in the room. Its content is a blank placeholder object: no model loader exists in this part.
	/// </summary>
	public class SharedModel {
		/// <summary>
		/// Compared against ModelMetadata.modelId. FindSharedModel and the duplicate check in
		/// OnPlay3DModel both rely on this field.
		/// </summary>
		public long ID;
		public ModelMetadata metadata;
		/// <summary>
		/// Null while the model is loading.
		/// </summary>
		public GameObject Model;
		public bool IsLocked;
		public bool IsAutoRotating;
		public float InitScale = 1f;

		/// <summary>
		/// Unity's Destroy removes the object at the end of the frame. Setting Model to null right
		/// away stops later calls in the same frame from touching it, and a second Close does
		/// nothing.
		/// </summary>
		public void Close() {
			if(null != Model) {
				UnityEngine.Object.Destroy(Model);
				Model = null;
			}
		}

		/// <summary>
		/// Only records the flag; nothing in this class moves or freezes the model because of it.
		/// </summary>
		public void SetLock(bool inIsLocked) {
			IsLocked = inIsLocked;
		}

		public void SetAutoRotate(bool inIsAutoRotating) {
			IsAutoRotating = inIsAutoRotating;
		}

		/// <summary>
		/// The scale is stored even before the object exists, and UpdateWaitForLoad applies it once
		/// the object is built. For example, 2 gives a local scale of (2, 2, 2).
		/// </summary>
		public void SetInitScale(float inScale) {
			InitScale = inScale;
			if(null != Model) {
				Model.transform.localScale = Vector3.one * inScale;
			}
		}
	}

	[Serializable]
	private class UnShareModelInputData {
		/// <summary>
		/// Sent with the id as the body of the remove request. It may be null when there is no
		/// current room data.
		/// </summary>
		public string roomToken;
		public long id;
	}

	public const int POLYGON_STREAMING_LOWEST_BUDGET = 50000;
	public const int POLYGON_STREAMING_HIGHEST_BUDGET = 5000000;
	/// <summary>
	/// Static and mutable, so a change here is seen by every ModelViewingDevice.
	/// </summary>
	public static int lowQuality = 300000;
	public static int mediumQuality = 1000000;
	public static int highQuality = 2000000;
	public static string metaDataFileExtension = ".meta";
	/// <summary>
	/// The local user's own models and everyone else's models go to separate folders, chosen in
	/// GetModelWorkingPath.
	/// </summary>
	public static string hardDiskCacheLocalFolderName = "SharedModelCache";
	public static string nonOwnerModelLocalFolderName = "SharedModelTemp";
	/// <summary>
	/// Cached files left unwritten longer than this are deleted when the device starts.
	/// </summary>
	private const int OUTDATED_FILE_DAYS = 30;

	[SerializeField] private PolygonStreaming.StreamController streamController = new PolygonStreaming.StreamController();

	/// <summary>
	/// The main list decides whether a model is still shared. The queues hold the same instances,
	/// so a model removed from here is skipped by UpdateWaitForLoad. CloseAllSharedModels empties
	/// all three lists.
	/// </summary>
	private List<SharedModel> sharedModels = new List<SharedModel>();
	private List<SharedModel> waitForDownloadModels = new List<SharedModel>();
	private List<SharedModel> waitForLoadModels = new List<SharedModel>();
	private bool isHostLockedShare = false;
	private bool selfPlayerJoinedRoom = false;

	private int numDrawingPenOptionMenus = 0;
	private int numLaserPenOptionMenus = 0;
	private int numEmojiOptionMenus = 0;
	private int numStickyNoteOptionMenus = 0;
	private int numScreenCaptureOptionMenus = 0;
	private bool isLeftModelPlacingMenuEnabled = false;
	private bool isRightModelPlacingMenuEnabled = false;
	private bool isLeftHandDraggingUI = false;
	private bool isRightHandDraggingUI = false;

	void Start() {
		// The triangle budget follows the stored visual quality setting before any model is
		// loaded.
		SetTriangleBudget(PDSSettingsUtils.GetVisualQuality());
		DeleteOutDatedFileFromHardDiskCache();
		DeleteOutDatedTempMetaDataAndFile();
		// Attached here and removed in OnDestroy, so the join hook lives as long as the object,
		// unlike the listeners of OnEnable and OnDisable.
		NetworkManager.instance.OnJoinedRoom += OnSelfPlayerJoinedRoom;
	}

	void OnDestroy() {
		NetworkManager.instance.OnJoinedRoom -= OnSelfPlayerJoinedRoom;
	}

	/// <summary>
	/// Each listener added here is removed in OnDisable with the same handler. A new listener must
	/// be added to both lists, or it stays subscribed while the component is disabled.
	/// </summary>
	void OnEnable() {
		EventBus.StartListeningEvent<VRMeeting.Events.HostControl.HostControlBeRequestedToLockShareEvent>(OnHostControlBeRequestedToLockShareEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.StopAllMySharingEvent>(OnStopAllMySharing);
		EventBus.StartListeningEvent<VRMeeting.Events.ModelInteraction.ClearSelfSharedModelsEvent>(OnClearSelfSharedModels);
		EventBus.StartListeningEvent<VRMeetingMultiplayerUpdateClosed3DModelEvent>(OnUpdateClosed3DModel);
		EventBus.StartListeningEvent<VRMeetingMultiplayerPlay3DModelEvent>(OnPlay3DModel);
		EventBus.StartListeningEvent<VRMeeting.Events.Draw3D.PDSDraw3DOptionMenuEnableEvent>(OnDraw3DOptionMenuEnabledOrDisabled);
		EventBus.StartListeningEvent<VRMeeting.Events.LaserPen.CreateLaserPenOptionMenuEvent>(OnCreateLaserPenOptionMenuEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.LaserPen.DestroyLaserPenOptionMenuEvent>(OnDestroyLaserPenOptionMenuEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.Emoji.CreateEmojiOptionMenuEvent>(OnCreateEmojiOptionMenuEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.Emoji.DestroyEmojiOptionMenuEvent>(OnDestroyEmojiOptionMenuEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.Annotation.PDSOpenAnnotationOptionMenuEvent>(OnOpenAnnotationOptionMenuEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.Annotation.PDSCloseAnnotationOptionMenuEvent>(OnCloseAnnotationOptionMenuEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.ScreenCapture.CreateScreenCaptureOptionMenuEvent>(OnCreateScreenCaptureOptionMenuEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.ScreenCapture.DestroyScreenCaptureOptionMenuEvent>(OnDestroyScreenCaptureOptionMenuEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.ModelPlacing.ModelPlacingMenuEnabledEvent>(OnModelPlacingMenuEnabled);
		EventBus.StartListeningEvent<VRMeeting.Events.ModelPlacing.ModelPlacingMenuDisabledEvent>(OnModelPlacingMenuDisabled);
		EventBus.StartListeningEvent<VRMeeting.Events.UI.UiStartDragEvent>(OnUiStartDrag);
		EventBus.StartListeningEvent<VRMeeting.Events.UI.UiStopDragEvent>(OnUiStopDrag);
		EventBus.StartListeningEvent<VRMeeting.Events.WebRequest.WebRequestEncounterErrorEvent>(OnWebRequestEncounterErrorEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.WebRequest.WebRequestCheckWebRequestSuccessEvent>(OnWebRequestCheckWebRequestSuccessEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.ModelInteraction.PDSMakeSelfPublishModelIsRoomCreatorEvent>(OnPDSMakeSelfPublishModelIsRoomCreatorEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.ModelInteraction.PDSMakeModelIsRoomCreatorEvent>(OnPDSMakeModelIsRoomCreatorEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.PDS.UI.PDSQuerySelf3DModelNumEvent>(OnPDSQuerySelf3DModelNumEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.Memory.LowMemoryStatusEvent>(OnLowMemoryStatus);
		EventBus.StartListeningEvent<VRMeetingMultiplayer3DModelSetLockEvent>(OnVRMeetingMultiplayer3DModelSetLockEvent);
		EventBus.StartListeningEvent<VRMeetingMultiplayer3DModelSetAutoRotateEvent>(OnVRMeetingMultiplayer3DModelSetAutoRotateEvent);
		EventBus.StartListeningEvent<VRMeetingMultiplayer3DModelSetInitScaleEvent>(OnVRMeetingMultiplayer3DModelSetInitScaleEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.PlacedObjects.RetrieveSharedModelPlacedInfosEvent>(OnRetrievePlacedSharedModelsEvent);
		EventBus.StartListeningEvent<RecordMemory.GetModelMemoryUsageListEvent>(OnGetModelMemoryUsageListEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.PlacedObjects.RemovePlacedSharedModelEvent>(OnRemovePlacedSharedModelEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.TelemetryEvents.TelemetryRetrieveSharedModelNumberEvent>(OnTelemetryRetrieveSharedModelNumberEvent);
		// Receives every settings change, including language changes, because the event carries
		// the item id alongside the value.
		EventBus.StartListeningEvent<VRMeeting.Events.PDS.PDSSettingsChangedEvent>(OnVisualQualityLevelSettingsChanged);
		EventBus.StartListeningEvent<VRMeeting.Events.Settings.SetPolygonStreamingBudgetEvent>(OnSetPolygonStreamingBudgetEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.Settings.SetPolygonStreamingBudgetByQualitySettingsEvent>(OnSetPolygonStreamingBudgetByQualitySettingsEvent);
		EventBus.StartListeningEvent<VRMeeting.Events.Settings.RetrievePolygonStreamingBudgetEvent>(OnRetrievePolygonStreamingBudgetEvent);
	}

	void OnDisable() {
		EventBus.StopListeningEvent<VRMeeting.Events.HostControl.HostControlBeRequestedToLockShareEvent>(OnHostControlBeRequestedToLockShareEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.StopAllMySharingEvent>(OnStopAllMySharing);
		EventBus.StopListeningEvent<VRMeeting.Events.ModelInteraction.ClearSelfSharedModelsEvent>(OnClearSelfSharedModels);
		EventBus.StopListeningEvent<VRMeetingMultiplayerUpdateClosed3DModelEvent>(OnUpdateClosed3DModel);
		EventBus.StopListeningEvent<VRMeetingMultiplayerPlay3DModelEvent>(OnPlay3DModel);
		EventBus.StopListeningEvent<VRMeeting.Events.Draw3D.PDSDraw3DOptionMenuEnableEvent>(OnDraw3DOptionMenuEnabledOrDisabled);
		EventBus.StopListeningEvent<VRMeeting.Events.LaserPen.CreateLaserPenOptionMenuEvent>(OnCreateLaserPenOptionMenuEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.LaserPen.DestroyLaserPenOptionMenuEvent>(OnDestroyLaserPenOptionMenuEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.Emoji.CreateEmojiOptionMenuEvent>(OnCreateEmojiOptionMenuEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.Emoji.DestroyEmojiOptionMenuEvent>(OnDestroyEmojiOptionMenuEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.Annotation.PDSOpenAnnotationOptionMenuEvent>(OnOpenAnnotationOptionMenuEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.Annotation.PDSCloseAnnotationOptionMenuEvent>(OnCloseAnnotationOptionMenuEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.ScreenCapture.CreateScreenCaptureOptionMenuEvent>(OnCreateScreenCaptureOptionMenuEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.ScreenCapture.DestroyScreenCaptureOptionMenuEvent>(OnDestroyScreenCaptureOptionMenuEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.ModelPlacing.ModelPlacingMenuEnabledEvent>(OnModelPlacingMenuEnabled);
		EventBus.StopListeningEvent<VRMeeting.Events.ModelPlacing.ModelPlacingMenuDisabledEvent>(OnModelPlacingMenuDisabled);
		EventBus.StopListeningEvent<VRMeeting.Events.UI.UiStartDragEvent>(OnUiStartDrag);
		EventBus.StopListeningEvent<VRMeeting.Events.UI.UiStopDragEvent>(OnUiStopDrag);
		EventBus.StopListeningEvent<VRMeeting.Events.WebRequest.WebRequestEncounterErrorEvent>(OnWebRequestEncounterErrorEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.WebRequest.WebRequestCheckWebRequestSuccessEvent>(OnWebRequestCheckWebRequestSuccessEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.ModelInteraction.PDSMakeSelfPublishModelIsRoomCreatorEvent>(OnPDSMakeSelfPublishModelIsRoomCreatorEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.ModelInteraction.PDSMakeModelIsRoomCreatorEvent>(OnPDSMakeModelIsRoomCreatorEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.PDS.UI.PDSQuerySelf3DModelNumEvent>(OnPDSQuerySelf3DModelNumEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.Memory.LowMemoryStatusEvent>(OnLowMemoryStatus);
		EventBus.StopListeningEvent<VRMeetingMultiplayer3DModelSetLockEvent>(OnVRMeetingMultiplayer3DModelSetLockEvent);
		EventBus.StopListeningEvent<VRMeetingMultiplayer3DModelSetAutoRotateEvent>(OnVRMeetingMultiplayer3DModelSetAutoRotateEvent);
		EventBus.StopListeningEvent<VRMeetingMultiplayer3DModelSetInitScaleEvent>(OnVRMeetingMultiplayer3DModelSetInitScaleEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.PlacedObjects.RetrieveSharedModelPlacedInfosEvent>(OnRetrievePlacedSharedModelsEvent);
		EventBus.StopListeningEvent<RecordMemory.GetModelMemoryUsageListEvent>(OnGetModelMemoryUsageListEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.PlacedObjects.RemovePlacedSharedModelEvent>(OnRemovePlacedSharedModelEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.TelemetryEvents.TelemetryRetrieveSharedModelNumberEvent>(OnTelemetryRetrieveSharedModelNumberEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.PDS.PDSSettingsChangedEvent>(OnVisualQualityLevelSettingsChanged);
		EventBus.StopListeningEvent<VRMeeting.Events.Settings.SetPolygonStreamingBudgetEvent>(OnSetPolygonStreamingBudgetEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.Settings.SetPolygonStreamingBudgetByQualitySettingsEvent>(OnSetPolygonStreamingBudgetByQualitySettingsEvent);
		EventBus.StopListeningEvent<VRMeeting.Events.Settings.RetrievePolygonStreamingBudgetEvent>(OnRetrievePolygonStreamingBudgetEvent);
	}

	/// <summary>
	/// Once in the room, the models already shared there are brought in.
	/// </summary>
	private void OnSelfPlayerJoinedRoom() {
		selfPlayerJoinedRoom = true;
		// Asks for the room's current model state right after joining. The models that come back
		// arrive through the play event.
		VRMeetingMultiplayerManager.instance.GetCurrent3DModelState("[OnSelfPlayerJoinedRoom]", null);
	}

	/// <summary>
	/// Models of the room not here yet are queued for download.
	/// </summary>
	private void OnPlay3DModel(VRMeetingMultiplayerPlay3DModelEvent inEvent) {
		// Only ids not yet known are added, so a repeated announcement does not queue a model
		// twice. The metadata of a known model is not updated. Models absent from the event are
		// not closed here.
		foreach(ModelMetadata metadata in inEvent.models) {
			if(null == FindSharedModel(metadata.modelId)) {
				SharedModel sharedModel = new SharedModel { ID = metadata.modelId, metadata = metadata };
				sharedModels.Add(sharedModel);
				waitForDownloadModels.Add(sharedModel);
			}
		}
	}

	/// <summary>
	/// Brings each queued model's file into the disk cache unless the cached one is up to date, then queues it for
	/// loading.
	/// </summary>
	private void UpdateWaitForDownload() {
		// Iterates over a copy because each model is removed from the queue inside the loop.
		foreach(SharedModel sharedModel in waitForDownloadModels.ToArray()) {
			waitForDownloadModels.Remove(sharedModel);
			string modelWorkingPath = GetModelWorkingPath(sharedModel.metadata);
			// The cached file is checked against the model's lastWriteTimeStamp. When it is
			// current, nothing is written; otherwise an empty file is written and its metadata
			// saved beside it. In both cases the model moves on to the load queue.
			if(!IsHardDiskCacheFileUpToDate(sharedModel.metadata.lastWriteTimeStamp, modelWorkingPath)) {
				File.WriteAllBytes(modelWorkingPath, new byte[0]);
				SaveMetaDataFile(modelWorkingPath, sharedModel.metadata, true);
			}
			waitForLoadModels.Add(sharedModel);
		}
	}

	/// <summary>
	/// Nothing in this part holds a download for the user's confirmation.
	/// </summary>
	private void UpdateWaitForUserConfirmDownload() {
	}

	/// <summary>
	/// Loads each downloaded model that is still shared: its placeholder object appears under the device.
	/// </summary>
	private void UpdateWaitForLoad() {
		foreach(SharedModel sharedModel in waitForLoadModels.ToArray()) {
			waitForLoadModels.Remove(sharedModel);
			// A model that was unshared or closed after being queued is dropped here instead of
			// being built.
			if(!sharedModels.Contains(sharedModel)) {
				continue;
			}
			sharedModel.Model = new GameObject(sharedModel.metadata.objectName);
			// With false the object keeps its local values, so it sits at the device's origin as a
			// child.
			sharedModel.Model.transform.SetParent(transform, false);
			sharedModel.Model.AddComponent<RecordMemory.ModelMemoryUsageEstimator>();
			// Re-applies the InitScale that may have been set while the model was still loading.
			sharedModel.SetInitScale(sharedModel.InitScale);
		}
	}

	/// <summary>
	/// Nothing in this part holds a load for the user's confirmation.
	/// </summary>
	private void UpdateWaitForUserConfirmLoad() {
	}

	private string GetModelWorkingPath(ModelMetadata inMetadata) {
		// The owner decides the folder: a model the local user controls goes to the cache folder,
		// and any other goes to the temp folder. CreateDirectory does nothing when the folder
		// already exists.
		string folderName = inMetadata.modelControlOwner == GetLocalPlayerID() ? hardDiskCacheLocalFolderName : nonOwnerModelLocalFolderName;
		string folder = Path.Combine(Application.persistentDataPath, folderName);
		Directory.CreateDirectory(folder);
		// The file name is the id, an underscore, then the object name; id 42 named chair gives
		// 42_chair.
		return Path.Combine(folder, inMetadata.modelId + "_" + inMetadata.objectName);
	}

	public List<SharedModel> GetAllSharedModels() {
		// Returns a copy of the list, so callers cannot add or remove entries. The SharedModel
		// objects in it are the same instances.
		return new List<SharedModel>(sharedModels);
	}

	public SharedModel FindSharedModel(long inId) {
		// Returns null for an unknown id. Ids are unique because OnPlay3DModel skips any id
		// already in the list.
		return sharedModels.Find(sharedModel => sharedModel.ID == inId);
	}

	private string GetLocalPlayerID() {
		return VRMeetingDataManager.instance.UsersData.Me.Profile.Id;
	}

	private int GetSelfModelCount() {
		// Counts the models whose modelControlOwner equals the local profile id.
		return sharedModels.FindAll(sharedModel => sharedModel.metadata.modelControlOwner == GetLocalPlayerID()).Count;
	}

	/// <summary>
	/// Stops sharing a model: the room's record is removed on the backend, the model closes and the others are told.
	/// Immediately closes it here without waiting for the backend.
	/// </summary>
	public void UnShareModel(long inId, bool immediately) {
		SharedModel sharedModel = FindSharedModel(inId);
		// An unknown id is only logged, and no request is sent.
		if(null == sharedModel) {
			Debug.LogError("[ModelViewingDevice][UnShareModel] sharedModel not found. modelId: " + inId);
			return;
		}
		if(immediately) {
			// Closing now removes the model from the list. The success callback still holds the
			// reference and closes it again, and Close and List.Remove both treat that second pass
			// as a no-op.
			CloseSharedModel(sharedModel);
		}

		UnShareModelInputData inputData = new UnShareModelInputData();
		inputData.roomToken = VRMeetingDataManager.instance.SessionData.CurrentFileRoomData?.token;
		inputData.id = inId;
		new VrMeetingWebServiceHelper().PostRequest("/api/room/models/remove", inputData,
			(string inStr) => {
				CloseSharedModel(sharedModel);
				// The other players are messaged only after the backend succeeds. On error the
				// model stays open here unless it was closed immediately.
				VRMeetingMultiplayerManager.instance.SendPlay3DModelMessage(NetworkTargets.OTHERS);
			},
			(string inErr) => Debug.LogError("[ModelViewingDevice][UnShareModel] inErr : " + inErr));
	}

	/// <summary>
	/// Stops sharing every model the local user shared.
	/// </summary>
	public void UnShareAllModels(bool immediately) {
		// FindAll builds a new list first, so UnShareModel removing entries from sharedModels does
		// not disturb this loop.
		foreach(SharedModel sharedModel in sharedModels.FindAll(m => m.metadata.modelControlOwner == GetLocalPlayerID())) {
			UnShareModel(sharedModel.ID, immediately);
		}
	}

	/// <summary>
	/// Closes every shared model here; the room's records stay.
	/// </summary>
	public void CloseAllSharedModels() {
		// Both queues are emptied as well, so no queued model is downloaded or built after this.
		foreach(SharedModel sharedModel in sharedModels) {
			sharedModel.Close();
		}
		sharedModels.Clear();
		waitForDownloadModels.Clear();
		waitForLoadModels.Clear();
	}

	/// <summary>
	/// Unlike UnShareModel, this sends no backend request and no message; only this device forgets
	/// the model.
	/// </summary>
	private void CloseSharedModel(SharedModel inSharedModel) {
		inSharedModel.Close();
		sharedModels.Remove(inSharedModel);
	}

	/// <summary>
	/// With memory low, the loaded models are let go.
	/// </summary>
	private void OnLowMemory() {
		CloseAllSharedModels();
	}

	private void StartToSearchNoOwner3DModels(float inDelay) {
		StartCoroutine(SearchNoOwner3DModels(inDelay));
	}

	/// <summary>
	/// Closes the models whose owner is neither the local user nor online in the room.
	/// </summary>
	private IEnumerator SearchNoOwner3DModels(float inDelay) {
		yield return new WaitForSeconds(inDelay);
		// Iterates over a copy because CloseSharedModel removes entries from the list during the
		// loop.
		foreach(SharedModel sharedModel in sharedModels.ToArray()) {
			string owner = sharedModel.metadata.modelControlOwner;
			// A model stays if the local user controls it or GetOnlineUser finds its owner. A null
			// result closes the model on this device only.
			if(owner != GetLocalPlayerID() && null == VRMeetingDataManager.instance.UsersData.GetOnlineUser(owner)) {
				Debug.Log("[ModelViewingDevice][SearchNoOwner3DModels] close model: " + sharedModel.ID);
				CloseSharedModel(sharedModel);
			}
		}
	}

	/// <summary>
	/// Deletes the files (models and their metadata) of the cache folder left unwritten for OUTDATED_FILE_DAYS.
	/// </summary>
	private void DeleteOutDatedMetaDataAndFile(string inFolderName) {
		string folder = Path.Combine(Application.persistentDataPath, inFolderName);
		if(!Directory.Exists(folder)) {
			return;
		}
		// GetFiles lists only the folder's top-level files, and subfolders are left alone.
		foreach(string file in Directory.GetFiles(folder)) {
			// Compares in UTC. With 30 days, a file last written 31 days ago is deleted and one
			// written 29 days ago is kept.
			if(File.GetLastWriteTimeUtc(file) < DateTime.UtcNow.AddDays(-OUTDATED_FILE_DAYS)) {
				Debug.Log("[ModelViewingDevice][DeleteOutDatedMetaDataAndFile] delete " + file);
				File.Delete(file);
			}
		}
	}
}

}
