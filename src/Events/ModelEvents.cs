/*
 * Declares immutable event payloads for sharing, host control, UI, model interaction, multiplayer
 * model state, option menus, model placing, web requests, memory, placed objects, telemetry and
 * quality settings. Every class only copies its constructor arguments into public readonly fields,
 * and the empty ones signal by their type alone. Several come in named pairs. In one kind of pair,
 * a data-less Query, Retrieve or Get class is matched by a Return or Receive class that carries
 * the answer. In the other kind, Create/Destroy and Open/Close classes come as matching pairs for
 * option menus.
 */
namespace VRMeeting.Events
{
    public class StopAllMySharingEvent
    {
        /// <summary>
        /// The constructor has no default value, so every sender must state whether the stop is
        /// immediate.
        /// </summary>
        public readonly bool immediately;

        public StopAllMySharingEvent(bool inImmediately)
        {
            immediately = inImmediately;
        }
    }
}

namespace VRMeeting.Events.HostControl
{
    public class HostControlBeRequestedToLockShareEvent
    {
        /// <summary>
        /// One class carries both lock and unlock through this flag.
        /// </summary>
        public readonly bool isLock;

        public HostControlBeRequestedToLockShareEvent(bool inIsLock)
        {
            isLock = inIsLock;
        }
    }
}

namespace VRMeeting.Events.UI
{
    public class CloseModelCommandEvent
    {
        public readonly bool isClose;

        public CloseModelCommandEvent(bool inIsClose)
        {
            isClose = inIsClose;
        }
    }

    public class UiStartDragEvent
    {
        /// <summary>
        /// The field shares its name with the enum, which is why the type is written fully
        /// qualified as CommonComponent.Hand.
        /// </summary>
        public readonly CommonComponent.Hand Hand;

        public UiStartDragEvent(CommonComponent.Hand inHand)
        {
            Hand = inHand;
        }
    }

    public class UiStopDragEvent
    {
        public readonly CommonComponent.Hand Hand;

        public UiStopDragEvent(CommonComponent.Hand inHand)
        {
            Hand = inHand;
        }
    }
}

namespace VRMeeting.Events.ModelInteraction
{
    public class ClearSelfSharedModelsEvent
    {
        /// <summary>
        /// Same shape as StopAllMySharingEvent, but a separate type, so the two are handled
        /// independently.
        /// </summary>
        public readonly bool immediately;

        public ClearSelfSharedModelsEvent(bool inImmediately)
        {
            immediately = inImmediately;
        }
    }

    public class PDSMakeSelfPublishModelIsRoomCreatorEvent
    {
        public readonly bool isPublishedByRoomCreator;

        public PDSMakeSelfPublishModelIsRoomCreatorEvent(bool inIsPublishedByRoomCreator)
        {
            isPublishedByRoomCreator = inIsPublishedByRoomCreator;
        }
    }

    /// <summary>
    /// Carries no data. Only its name links it to the self-publish request above.
    /// </summary>
    public class PDSMakeSelfPublishModelIsRoomCreatorCompleteEvent
    {
    }

    public class PDSMakeModelIsRoomCreatorEvent
    {
        /// <summary>
        /// A long id, the same type used by the multiplayer 3D model events and
        /// RemovePlacedSharedModelEvent.
        /// </summary>
        public readonly long modelId;
        public readonly bool isPublishedByRoomCreator;

        public PDSMakeModelIsRoomCreatorEvent(long inModelId, bool inIsPublishedByRoomCreator)
        {
            modelId = inModelId;
            isPublishedByRoomCreator = inIsPublishedByRoomCreator;
        }
    }
}

namespace VRMeeting.Events.Multiplayer
{
    public class VRMeetingMultiplayerUpdateClosed3DModelEvent
    {
        /// <summary>
        /// The list reference is stored, not copied, so changes the sender makes to the list
        /// afterwards are visible through the event.
        /// </summary>
        public readonly System.Collections.Generic.List<VRMeeting.Session.UpdateContentRoomDataCoOwnerIds> urdList;

        public VRMeetingMultiplayerUpdateClosed3DModelEvent(System.Collections.Generic.List<VRMeeting.Session.UpdateContentRoomDataCoOwnerIds> inUrdList)
        {
            urdList = inUrdList;
        }
    }

    public class VRMeetingMultiplayerPlay3DModelEvent
    {
        /// <summary>
        /// The list reference is stored as given, as with urdList above.
        /// </summary>
        public readonly System.Collections.Generic.List<VRMeeting.Menu.ModelMetadata> models;

        public VRMeetingMultiplayerPlay3DModelEvent(System.Collections.Generic.List<VRMeeting.Menu.ModelMetadata> inModels)
        {
            models = inModels;
        }
    }

    /// <summary>
    /// This class and the two after it each pair a long modelId with one value.
    /// </summary>
    public class VRMeetingMultiplayer3DModelSetLockEvent
    {
        public readonly long modelId;
        public readonly bool isLocked;

        public VRMeetingMultiplayer3DModelSetLockEvent(long inModelId, bool inIsLocked)
        {
            modelId = inModelId;
            isLocked = inIsLocked;
        }
    }

    public class VRMeetingMultiplayer3DModelSetAutoRotateEvent
    {
        public readonly long modelId;
        public readonly bool isAutoRotating;

        public VRMeetingMultiplayer3DModelSetAutoRotateEvent(long inModelId, bool inIsAutoRotating)
        {
            modelId = inModelId;
            isAutoRotating = inIsAutoRotating;
        }
    }

    public class VRMeetingMultiplayer3DModelSetInitScaleEvent
    {
        public readonly long modelId;
        /// <summary>
        /// Stored as given, with no range check.
        /// </summary>
        public readonly float scale;

        public VRMeetingMultiplayer3DModelSetInitScaleEvent(long inModelId, float inScale)
        {
            modelId = inModelId;
            scale = inScale;
        }
    }
}

namespace VRMeeting.Events.Draw3D
{
    public class PDSDraw3DOptionMenuEnableEvent
    {
        public readonly bool isEnable;

        public PDSDraw3DOptionMenuEnableEvent(bool inIsEnable)
        {
            isEnable = inIsEnable;
        }
    }
}

namespace VRMeeting.Events.LaserPen
{
    public class CreateLaserPenOptionMenuEvent
    {
    }

    public class DestroyLaserPenOptionMenuEvent
    {
    }
}

namespace VRMeeting.Events.Emoji
{
    public class CreateEmojiOptionMenuEvent
    {
    }

    public class DestroyEmojiOptionMenuEvent
    {
    }
}

namespace VRMeeting.Events.ScreenCapture
{
    public class CreateScreenCaptureOptionMenuEvent
    {
    }

    public class DestroyScreenCaptureOptionMenuEvent
    {
    }
}

namespace VRMeeting.Events.Annotation
{
    public class PDSOpenAnnotationOptionMenuEvent
    {
    }

    public class PDSCloseAnnotationOptionMenuEvent
    {
    }
}

namespace VRMeeting.Events.ModelPlacing
{
    public class ModelPlacingMenuEnabledEvent
    {
        /// <summary>
        /// The placing events name their hand field handId, while the drag events name it Hand.
        /// </summary>
        public readonly CommonComponent.Hand handId;

        public ModelPlacingMenuEnabledEvent(CommonComponent.Hand inHandId)
        {
            handId = inHandId;
        }
    }

    public class ModelPlacingMenuDisabledEvent
    {
        public readonly CommonComponent.Hand handId;

        public ModelPlacingMenuDisabledEvent(CommonComponent.Hand inHandId)
        {
            handId = inHandId;
        }
    }
}

namespace VRMeeting.Events.WebRequest
{
    public class WebRequestEncounterErrorEvent
    {
    }

    public class WebRequestCheckWebRequestSuccessEvent
    {
    }
}

namespace VRMeeting.Events.PDS.UI
{
    public class PDSQuerySelf3DModelNumEvent
    {
    }

    /// <summary>
    /// Answers PDSQuerySelf3DModelNumEvent with a count. The constructor does not check the number.
    /// </summary>
    public class PDSReturnSelf3DModelNumEvent
    {
        public readonly int num;

        public PDSReturnSelf3DModelNumEvent(int inNum)
        {
            num = inNum;
        }
    }
}

namespace VRMeeting.Events.Memory
{
    public class LowMemoryStatusEvent
    {
    }
}

namespace VRMeeting.Events.PlacedObjects
{
    public class RetrieveSharedModelPlacedInfosEvent
    {
    }

    public class ReturnSharedModelPlacedInfosEvent
    {
        /// <summary>
        /// The list reference is stored, not copied.
        /// </summary>
        public readonly System.Collections.Generic.List<VRMeeting.PlacedObjects.PlacedObjectInfo> placedObjectInfos;

        public ReturnSharedModelPlacedInfosEvent(System.Collections.Generic.List<VRMeeting.PlacedObjects.PlacedObjectInfo> inPlacedObjectInfos)
        {
            placedObjectInfos = inPlacedObjectInfos;
        }
    }

    public class RemovePlacedSharedModelEvent
    {
        /// <summary>
        /// A long id, like modelId in the model-interaction events.
        /// </summary>
        public readonly long id;

        public RemovePlacedSharedModelEvent(long inId)
        {
            id = inId;
        }
    }
}

namespace VRMeeting.Events.TelemetryEvents
{
    public class TelemetryRetrieveSharedModelNumberEvent
    {
    }

    /// <summary>
    /// Answers TelemetryRetrieveSharedModelNumberEvent with a count, in the same shape as
    /// PDSReturnSelf3DModelNumEvent.
    /// </summary>
    public class TelemetryReturnSharedModelNumberEvent
    {
        public readonly int num;

        public TelemetryReturnSharedModelNumberEvent(int inNum)
        {
            num = inNum;
        }
    }
}

namespace VRMeeting.Events.Settings
{
    public class SetPolygonStreamingBudgetEvent
    {
        /// <summary>
        /// A plain int with no range check. The Return class below carries the budget in the same
        /// int form.
        /// </summary>
        public readonly int polygonStreamingBudget;

        public SetPolygonStreamingBudgetEvent(int inPolygonStreamingBudget)
        {
            polygonStreamingBudget = inPolygonStreamingBudget;
        }
    }

    public class SetPolygonStreamingBudgetByQualitySettingsEvent
    {
        /// <summary>
        /// Sets the budget through a quality level instead of a number, so the conversion to a
        /// budget happens elsewhere.
        /// </summary>
        public readonly VisualQuality visualQuality;

        public SetPolygonStreamingBudgetByQualitySettingsEvent(VisualQuality inVisualQuality)
        {
            visualQuality = inVisualQuality;
        }
    }

    public class RetrievePolygonStreamingBudgetEvent
    {
    }

    public class ReturnPolygonStreamingBudgetEvent
    {
        public readonly int polygonStreamingBudget;

        public ReturnPolygonStreamingBudgetEvent(int inPolygonStreamingBudget)
        {
            polygonStreamingBudget = inPolygonStreamingBudget;
        }
    }
}

namespace RecordMemory
{
    public class GetModelMemoryUsageListEvent
    {
    }

    public class ReceiveModelMemoryUsageListEvent
    {
        /// <summary>
        /// The list reference is stored, not copied. It answers GetModelMemoryUsageListEvent.
        /// </summary>
        public readonly System.Collections.Generic.List<ModelMemoryUsageEstimator> estimators;

        public ReceiveModelMemoryUsageListEvent(System.Collections.Generic.List<ModelMemoryUsageEstimator> inEstimators)
        {
            estimators = inEstimators;
        }
    }
}
