using System;
using UnityEngine;

namespace VRMeeting.Menu
{
    /// <summary>
    /// A 3D model shared in a room, as the room's records on the backend describe it.
    /// </summary>
    [Serializable]
    public class ModelMetadata
    {
        public long modelId;
        public string objectName;
        /// <summary>
        /// The player id of the user who shared the model and controls it.
        /// </summary>
        public string modelControlOwner;
        public string ownerName;
        public long createTimeStamp;
        public long lastWriteTimeStamp;
        public long fileSize;
        public long textureAccumulatedSize;
        public bool IsPolygonStreaming;
        public string displayGroup;

        public override string ToString()
        {
            return modelId + " " + objectName + " (" + modelControlOwner + ")";
        }
    }
}

namespace VRMeeting.ModelInteraction
{
    /// <summary>
    /// What is kept beside a model file in the disk cache.
    /// </summary>
    public class ModelHardDiskCacheMetaData
    {
        public long LastWriteTimeStamp;
        public bool isDownloadComplete;

        public ModelHardDiskCacheMetaData(long lastWriteTimeStamp, bool isDownloadComplete)
        {
            LastWriteTimeStamp = lastWriteTimeStamp;
            this.isDownloadComplete = isDownloadComplete;
        }
    }
}

namespace VRMeeting.Session
{
    /// <summary>
    /// A content record still in the room.
    /// </summary>
    [Serializable]
    public class UpdateContentRoomDataCoOwnerIds
    {
        public long id;
    }

    [Serializable]
    public class ForceUpdateModelIsPublishedByRoomCreatorInputData
    {
        public long[] ids;
        public string belongRoomToken;
        public bool isPublishedByRoomCreator;
    }
}

namespace VRMeeting.PlacedObjects
{
    /// <summary>
    /// An object placed in the room, as the placed objects list shows it.
    /// </summary>
    public class PlacedObjectInfo
    {
        public GameObject model;
        public string objectName;
        public string controlOwner;
        public string ownerName;
        public string createTime;
        public bool isOwner;
        public long id;
    }

    public class SharedModelPlacedInfo : PlacedObjectInfo
    {
        public string format;
        public bool isPolygonStreaming;
        public float estMemory;
        public long fileSize;
        public string displayGroup;

        public SharedModelPlacedInfo(GameObject inModel, string inObjectName, string inControlOwner, string inOwnerName, string inCreateTime, string inFormat,
            bool inIsOwner, long inId, bool inIsPolygonStreaming, float inEstMemory, long inFileSize, string inDisplayGroup)
        {
            model = inModel;
            objectName = inObjectName;
            controlOwner = inControlOwner;
            ownerName = inOwnerName;
            createTime = inCreateTime;
            format = inFormat;
            isOwner = inIsOwner;
            id = inId;
            isPolygonStreaming = inIsPolygonStreaming;
            estMemory = inEstMemory;
            fileSize = inFileSize;
            displayGroup = inDisplayGroup;
        }
    }
}

namespace RecordMemory
{
    /// <summary>
    /// Estimates the memory a loaded model takes, in MB, from the size of its textures.
    /// </summary>
    public class ModelMemoryUsageEstimator : MonoBehaviour
    {
        public string ObjectName { get; private set; }
        public string OwnerName { get; private set; }
        public float EstimatedMemoryUsage { get; private set; }

        public float EstimateMemoryUsage(string inObjectName, string inOwnerName, long inTextureAccumulatedSize, bool inIsPolygonStreaming)
        {
            ObjectName = inObjectName;
            OwnerName = inOwnerName;
            EstimatedMemoryUsage = inTextureAccumulatedSize / (1024f * 1024f);
            return EstimatedMemoryUsage;
        }
    }
}
