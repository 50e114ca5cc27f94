using System;
using System.Collections.Generic;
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

        /// <summary>Starts or stops adding every event of the type to the list.</summary>
        protected static void Listen(Type type, List<object> events, bool start) =>
            typeof(CommonComponent.EventBus).GetMethod(start ? "StartListeningEvent" : "StopListeningEvent").MakeGenericMethod(type)
                .Invoke(null, new object[] { Delegate.CreateDelegate(typeof(Action<>).MakeGenericType(type), events, typeof(List<object>).GetMethod("Add")) });

        /// <summary>Root objects of the scene, as the example's scene loading makes them.</summary>
        protected static GameObject Load(params string[] scenePrefabs) =>
            EngineHost.LoadScene(scenePrefabs.Select(name => Resources.Load<GameObject>("Scene/" + name))).First();
    }
}
