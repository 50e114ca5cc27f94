// Stand-in for the Unity engine (UnityEngine.Object, GameObject, Component, MonoBehaviour): not Unity's code.
// Objects, the scene's object list, activation and the lifecycle messages Awake/OnEnable/Start/OnDisable/OnDestroy,
// Instantiate (a clone of a hierarchy whose inner references point at the clones) and Destroy at the end of a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId;
        readonly int instanceId = ++nextInstanceId;
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original) where T : Object => (T)SceneObjects.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)SceneObjects.Clone(original, parent, null, null);
        /// <summary>
        /// worldPositionStays is ignored: the clone is always parented keeping its local position,
        /// rotation and scale, whereas Unity with true keeps the original's world position instead.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)SceneObjects.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)SceneObjects.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)SceneObjects.Clone(original, parent, position, rotation);
        public static Object Instantiate(Object original) => SceneObjects.Clone(original, null, null, null);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj) SceneObjects.pendingDestroys.Add((obj, Time.time + t));
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) =>
            SceneObjects.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.Cast<Object>().Prepend(go))
                .Where(type.IsInstanceOfType).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        bool active = true;

        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asAsset)
        {
            this.name = name;
            isAsset = asAsset;
            // Every object here starts with a RectTransform as component 0, where a GameObject
            // made with this constructor in Unity gets a plain Transform.
            components.Add(new RectTransform { gameObjectRef = this });
            if (!asAsset) SceneObjects.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            SceneObjects.UpdateActivation(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObjectRef = this;
            components.Add(component);
            SceneObjects.UpdateActivation(this);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SceneObjects.Hierarchy(this).Where(go => includeInactive || go.activeInHierarchy || go.isAsset).SelectMany(go => go.GetComponents<T>()).ToArray();

        /// <summary>Finds an active scene object by name, or by a path of names from a root.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in SceneObjects.objects.Where(go => go.transform.parent == null && go.name == parts[0]).ToList())
                {
                    var t = root.transform;
                    for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return SceneObjects.objects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;
        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef.transform;
        public override string name { get => gameObjectRef.name; set => gameObjectRef.name = value; }
        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set { if (enabledValue == value) return; enabledValue = value; SceneObjects.UpdateActivation(gameObject); }
        }
        public bool isActiveAndEnabled => enabledValue && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }
        public void StopCoroutine(IEnumerator routine) => coroutines.Where(c => c.root == routine).ToList().ForEach(c => c.Stop());
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopAllCoroutines() => coroutines.ToList().ForEach(c => c.Stop());
    }

    public class ScriptableObject : Object { }


    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    /// <summary>The scene's objects and the engine's rules for them.</summary>
    internal static class SceneObjects
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
                foreach (var go in Hierarchy(child.gameObject)) yield return go;
        }

        /// <summary>Calls a message on a behaviour by name, private methods included, as the engine does.</summary>
        internal static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            var key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                var types = args.Select(a => a.GetType()).ToArray();
                for (var type = key.Item1; method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
                messages[key] = method;
            }
            if (method == null) return;
            try
            {
                var result = method.Invoke(behaviour, args);
                if (result is IEnumerator routine) behaviour.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Sends Awake/OnEnable or OnDisable to the behaviours whose active state changed (only Awake when
        /// enable is false).</summary>
        internal static void UpdateActivation(GameObject root, bool enable = true)
        {
            if (root.isAsset) return;
            foreach (var go in Hierarchy(root).ToList())
            {
                bool active = go.activeInHierarchy;
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (behaviour.destroyed) continue;
                    if (active && !behaviour.awoken)
                    {
                        behaviour.awoken = true;
                        Send(behaviour, "Awake");
                    }
                    if (!enable) continue;
                    bool enabling = active && behaviour.enabled && !behaviour.destroyed;
                    if (enabling && !behaviour.onEnabled)
                    {
                        behaviour.onEnabled = true;
                        Send(behaviour, "OnEnable");
                    }
                    else if (!enabling && behaviour.onEnabled)
                    {
                        behaviour.onEnabled = false;
                        // Coroutines stop here also when only the behaviour's enabled flag is set
                        // to false; Unity stops them when the GameObject is deactivated or the
                        // behaviour destroyed, but keeps them running when just the behaviour is
                        // disabled.
                        behaviour.StopAllCoroutines();
                        Send(behaviour, "OnDisable");
                    }
                }
            }
        }

        /// <summary>
        /// A Transform given here is only flagged destroyed while its GameObject stays in the
        /// scene; Unity refuses to destroy a Transform and logs an error.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (var node in Hierarchy(go).Reverse().ToList())
                {
                    foreach (var component in node.components.ToList()) DestroyComponent(component);
                    node.destroyed = true;
                    objects.Remove(node);
                }
                go.transform.SetParentInternal(null);
            }
            else if (obj is Component component && !(component is Transform))
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour.onEnabled)
                {
                    behaviour.onEnabled = false;
                    behaviour.StopAllCoroutines();
                    Send(behaviour, "OnDisable");
                }
                if (behaviour.awoken) Send(behaviour, "OnDestroy");
            }
            component.destroyed = true;
        }

        internal static void DestroyDue()
        {
            var due = pendingDestroys.Where(p => p.at <= Time.time).ToList();
            pendingDestroys.RemoveAll(due.Contains);
            foreach (var (obj, _) in due) DestroyNow(obj);
        }

        /// <summary>Instantiate: copies a GameObject hierarchy (or the one holding a component) with its components.</summary>
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool activate = true)
        {
            var sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null) return CloneAsset(original);
            var map = new Dictionary<object, object>();
            var pairs = new List<(GameObject source, GameObject copy)>();
            foreach (var source in Hierarchy(sourceRoot))
            {
                var copy = new GameObject(source.name, true);
                copy.SetActive(source.activeSelf);
                map[source] = copy;
                map[source.transform] = copy.transform;
                for (int i = 1; i < source.components.Count; i++)
                {
                    var component = (Component)Activator.CreateInstance(source.components[i].GetType(), true);
                    component.gameObjectRef = copy;
                    copy.components.Add(component);
                    map[source.components[i]] = component;
                }
                pairs.Add((source, copy));
            }
            foreach (var (source, copy) in pairs)
            {
                var t = source.transform;
                copy.transform.CopyLocal(t);
                if (t != sourceRoot.transform) copy.transform.SetParentInternal((Transform)map[t.parent]);
                for (int i = 1; i < source.components.Count; i++) CopyFields(source.components[i], copy.components[i], map);
            }
            var root = pairs[0].copy;
            root.name = sourceRoot.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, false);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            foreach (var (_, copy) in pairs)
            {
                copy.isAsset = false;
                objects.Add(copy);
            }
            UpdateActivation(root, activate);
            return (Object)map[original];
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<object, object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>
        /// Unlike Unity, which copies only serialized state, this also copies private fields of
        /// Object type and every field of engine types, and it copies public fields marked
        /// NonSerialized too.
        /// </summary>
        static void CopyFields(object source, object copy, Dictionary<object, object> map)
        {
            for (var type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(Object) && type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)) || typeof(Object).IsAssignableFrom(field.FieldType) || IsEngineType(type))
                        field.SetValue(copy, CopyValue(field.GetValue(source), map));
        }

        static bool IsEngineType(Type type) => type.Namespace != null && (type.Namespace.StartsWith("UnityEngine") || type.Namespace == "TMPro");

        /// <summary>Points a reference inside the cloned hierarchy at its clone; copies lists, arrays and serializable classes.</summary>
        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object obj: return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case string _: return value;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
            }
            var type = value.GetType();
            // Values of System types other than strings, arrays and List<T> end up shared between
            // original and clone; Unity does not serialize such types, so its clone keeps the
            // value its own field initializer gives.
            if (type.IsValueType || !type.IsSerializable || typeof(Delegate).IsAssignableFrom(type) || type.Namespace?.StartsWith("System") == true) return value;
            var copy = Activator.CreateInstance(type, true);
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                field.SetValue(copy, CopyValue(field.GetValue(value), map));
            return copy;
        }
    }
}
