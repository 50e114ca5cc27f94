using System;
using System.IO;
using StandInServers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VRMeeting.Tests
{
    /// <summary>Each test starts on an empty scene, with the stand-in servers running and the setting pointing at them.</summary>
    public abstract class EngineTest
    {
        protected static readonly BackendServer Backend = new BackendServer();

        static EngineTest()
        {
            Environment.SetEnvironmentVariable("VRMEETING_SERVER_URL", Backend.Url);
            Environment.SetEnvironmentVariable("VRMEETING_DATA_DIR", Directory.CreateTempSubdirectory("vrmeeting-tests").FullName);
        }

        protected EngineTest()
        {
            EngineHost.Reset();
        }

        /// <summary>A root object of the scene, as the example's scene loading makes it.</summary>
        protected static GameObject Load(string scenePrefab) => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scene/" + scenePrefab));
    }
}
