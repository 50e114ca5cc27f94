using System;
using System.IO;
using System.Linq;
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

        /// <summary>Root objects of the scene, as the example's scene loading makes them.</summary>
        protected static GameObject Load(params string[] scenePrefabs) =>
            EngineHost.LoadScene(scenePrefabs.Select(name => Resources.Load<GameObject>("Scene/" + name))).First();
    }
}
