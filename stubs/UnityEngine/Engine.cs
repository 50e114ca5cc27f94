// Stand-in for the Unity engine (player loop, coroutines and yield instructions, Time, Input, Screen, Application,
// Debug, PlayerPrefs): not Unity's code. EngineHost is the host's handle on it and not Unity API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>The host's handle on the engine: step a frame, run for a time, press a key.</summary>
    public static class EngineHost
    {
        public const float FrameTime = 1f / 30f;
        internal static readonly List<Networking.UnityWebRequestAsyncOperation> pendingWork = new List<Networking.UnityWebRequestAsyncOperation>();

        public static void Step(float deltaTime = FrameTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            // Web requests are finished before the frame looks at them; their completed events run here.
            List<Networking.UnityWebRequestAsyncOperation> finished;
            lock (pendingWork)
            {
                // Unlike Unity, this step blocks for up to 30 seconds until every pending web
                // request has finished before the frame goes on; in Unity a frame never waits for
                // a request, which completes over later frames.
                Task.WaitAll(pendingWork.Select(o => o.task).ToArray(), TimeSpan.FromSeconds(30));
                finished = pendingWork.Where(o => o.isDone).ToList();
                pendingWork.RemoveAll(finished.Contains);
            }
            finished.ForEach(o => o.Complete());
            var behaviours = SceneObjects.objects.ToList().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in behaviours.Where(b => !b.started && b.isActiveAndEnabled && !b.destroyed))
            {
                b.started = true;
                SceneObjects.Send(b, "Start");
            }
            foreach (var b in behaviours.Where(b => b.started && b.isActiveAndEnabled && !b.destroyed)) SceneObjects.Send(b, "Update");
            foreach (var b in behaviours.Where(b => !b.destroyed))
                foreach (var coroutine in b.coroutines.ToList())
                    if (coroutine.Ready()) coroutine.Advance();
            foreach (var b in behaviours.Where(b => b.started && b.isActiveAndEnabled && !b.destroyed)) SceneObjects.Send(b, "LateUpdate");
            SceneObjects.DestroyDue();
            Input.EndFrame();
        }

        /// <summary>Steps frames for that long in engine time, keeping pace with the clock.</summary>
        public static void Run(float seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (float start = Time.time, end = start + seconds - FrameTime / 2; Time.time < end;)
            {
                Step();
                var ahead = TimeSpan.FromSeconds(Time.time - start) - clock.Elapsed;
                if (ahead > TimeSpan.Zero) Thread.Sleep(ahead);
            }
        }

        public static void PressKey(KeyCode key) => Input.Press(key);

        /// <summary>Instantiates a scene's root objects, named as the prefabs: every Awake runs before any OnEnable, as a
        /// script execution order that runs the managers' setup first would have it.</summary>
        public static List<GameObject> LoadScene(IEnumerable<GameObject> rootPrefabs)
        {
            var roots = rootPrefabs.Select(prefab =>
            {
                var root = (GameObject)SceneObjects.Clone(prefab, null, null, null, false);
                root.name = prefab.name;
                return root;
            }).ToList();
            roots.ForEach(root => SceneObjects.UpdateActivation(root));
            return roots;
        }

        /// <summary>The app goes to the background (true) or comes back (false): OnApplicationPause to every behaviour.</summary>
        public static void Pause(bool paused)
        {
            foreach (var b in SceneObjects.objects.ToList().SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.isActiveAndEnabled))
                SceneObjects.Send(b, "OnApplicationPause", paused);
        }

        /// <summary>Destroys every scene object, as leaving a play session does.</summary>
        public static void Reset()
        {
            foreach (var go in SceneObjects.objects.Where(o => o.transform.parent == null).ToList()) SceneObjects.DestroyNow(go);
            SceneObjects.pendingDestroys.Clear();
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
        /// <summary>Raised on the main thread once the operation is done.</summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() => completed?.Invoke(this);
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitFor;
        float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            switch (waitFor)
            {
                case WaitForSeconds _: return Time.time >= resumeAt - 1e-4f;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case Coroutine other: return other.done;
                case AsyncOperation operation: return operation.isDone;
                default: return true;
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                bool moved;
                try { moved = stack.Peek().MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) Stop();
                    continue;
                }
                var current = stack.Peek().Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waitFor = current;
                if (current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
                return;
            }
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = EngineHost.FrameTime;
        public static float time { get; internal set; }
        /// <summary>
        /// Here this is the engine time that Step advances, so WaitForSecondsRealtime counts
        /// stepped time; in Unity it is wall-clock time since startup and does not follow time
        /// scale.
        /// </summary>
        public static float realtimeSinceStartup => time;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, LeftShift, RightShift, LeftControl, RightControl
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> next = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static void Press(KeyCode key) { lock (next) next.Add(key); }
        internal static void BeginFrame()
        {
            lock (next) { down.UnionWith(next); next.Clear(); }
        }
        internal static void EndFrame() => down.Clear();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and Screen.height are read-only and report the real window, while
        /// this stub lets them be set and starts them at 1920 by 1080.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        /// <summary>The folder that holds Resources/ (the program's output folder).</summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string persistentDataPath
        {
            get
            {
                // Unity builds this path from the company and product names, while this stub takes
                // it from an environment variable or a folder under local application data and
                // creates the folder on each read.
                var path = Environment.GetEnvironmentVariable("VRMEETING_DATA_DIR");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "VRMeeting");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Log(string message, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : $"{type}: {message}");
            // The stack trace passed to listeners is always empty in this stub, where Unity passes
            // the trace of the logged message.
            logMessageReceived?.Invoke(message, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString(), LogType.Log);
        public static void LogWarning(object message) => Application.Log(message?.ToString(), LogType.Warning);
        public static void LogError(object message) => Application.Log(message?.ToString(), LogType.Error);
        public static void LogException(Exception exception) => Application.Log(exception.ToString(), LogType.Exception);
    }

    /// <summary>Kept in a JSON file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Values => values ??= File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();

        public static void SetInt(string key, int value) => Values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? Convert.ToString(v) : defaultValue;
        public static void DeleteAll() => Values.Clear();
        /// <summary>
        /// Values reach the file only when Save is called here, while Unity also writes them when
        /// the application quits.
        /// </summary>
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
    }
}
