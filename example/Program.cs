// The host's part (Unity's place): starts the stand-in servers, loads the scene's root prefabs from Resources/Scene,
// plays the player loop and reads one host command a line from standard input (see README.md).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;
using StandInServers;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    /// <summary>
    /// Lets the call and member lookups reach private and static members as well as public instance
    /// ones.
    /// </summary>
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>Options: --player &lt;id&gt; [--name &lt;name&gt;] --room &lt;room id&gt; --password &lt;password&gt; joins the room as that
    /// player. With VRMEETING_SERVER_URL set, the servers there (another example's) are used instead of starting new ones.</summary>
    static void Main(string[] options)
    {
        // Servers start only when the variable is unset or empty; otherwise backend is null, which
        // using accepts, and the servers run until Main returns when input ends.
        using var backend = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("VRMEETING_SERVER_URL")) ? new BackendServer() : null;
        if (backend != null)
        {
            // Later reads of the variable in this process get the URL of the servers started here.
            Environment.SetEnvironmentVariable("VRMEETING_SERVER_URL", backend.Url);
            Console.WriteLine("Stand-in servers at " + backend.Url);
        }
        // The scene loads before the room join, since ManagerComponent.Instance finds managers
        // with FindObjectOfType and needs them to exist.
        LoadScene();
        // The word after the flag, or null when the flag is missing or last:
        // ["--player","a","--room"] gives "a" for --player and null for --room.
        string Option(string name) => Array.IndexOf(options, name) is int i && i >= 0 && i + 1 < options.Length ? options[i + 1] : null;
        // Both player and room are required; a missing password is passed on as null.
        if (Option("--player") != null && Option("--room") != null)
        {
            // The app's room-join flow: the backend's room first, then the room server's room of the same token.
            var profile = VRMeeting.VRMeetingDataManager.instance.UsersData.Me.Profile;
            profile.Id = Option("--player");
            // Without --name, the player id doubles as the display name.
            profile.Name = Option("--name") ?? profile.Id;
            CommonComponent.ManagerComponent<VRMeeting.VRMeetingJoinRoomManager>.Instance.JoinFileRoom(Option("--room"), Option("--password"), (result, message) =>
            {
                // Only a successful backend join goes on to the room server, using the token the
                // backend stored in the session data.
                if (result == VRMeeting.JoinRoomResultType.Success)
                    CommonComponent.NetworkManager.instance.JoinRoom(VRMeeting.VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token, profile.Id, profile.Name);
            });
        }
        // Every event the program raises is printed, as the parts outside this one would receive it.
        foreach (var eventType in typeof(CommonComponent.EventBus).Assembly.GetTypes().Where(t => t.Name.EndsWith("Event") && t.IsClass && !t.IsAbstract))
            typeof(CommonComponent.EventBus).GetMethod("StartListeningEvent").MakeGenericMethod(eventType).Invoke(null, new object[] { Callback(typeof(Action<>).MakeGenericType(eventType), eventType.Name) });
        // Comes after the listeners are registered, so anything this first step triggers on the
        // bus is printed too.
        EngineHost.Step();
        string line;
        // Ends at end of input, and the servers are disposed then.
        while ((line = Console.ReadLine()) != null)
        {
            // Splits on spaces only, dropping runs of them: "  call  X  m " gives
            // ["call","X","m"].
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped.
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            try
            {
                Run(words[0], words.Skip(1).ToArray());
            }
            catch (Exception e)
            {
                // A failed command prints its message and the loop goes on; reflection wraps the
                // called code's exceptions in TargetInvocationException, so the inner message is
                // shown.
                Console.WriteLine($"! {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}");
            }
        }
    }

    /// <summary>The scene's root objects: every prefab in Resources/Scene, named as in a scene (no "(Clone)").</summary>
    static void LoadScene() => EngineHost.LoadScene(Directory.GetFiles(Path.Combine(Application.dataPath, "Resources", "Scene"), "*.json")
        .Select(file => Resources.Load<GameObject>("Scene/" + Path.GetFileNameWithoutExtension(file))));

    /// <summary>
    /// Runs one command line: args holds the words after the command name, and results print as "=
    /// value".
    /// </summary>
    static void Run(string command, string[] args)
    {
        switch (command)
        {
            case "scene":
                SceneManager.LoadScene(args[0]);
                break;
            case "new":
                // Resources.Load gives null for an unknown path, which becomes an
                // ArgumentException naming the prefab.
                var created = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(args[0]) ?? throw new ArgumentException("No prefab " + args[0]));
                // Without a second word, the instance keeps the name Unity gives the copy.
                if (args.Length > 1) created.name = args[1];
                Console.WriteLine("= " + created.name);
                break;
            case "call":
                var (target, type) = Target(args[0]);
                // For a GameObject, the object itself is tried before each of its components, in
                // GetComponents order; any other target is tried alone. A null target, such as a
                // type with no Instance, is searched by its type for static methods.
                var owners = target is GameObject go ? go.GetComponents<Component>().Prepend<object>(go) : new[] { target };
                // The last value takes the rest of the line (a text with spaces).
                var (method, owner) = owners.SelectMany(o => (o?.GetType() ?? type).GetMethods(Members).Select(m => (m, o))).FirstOrDefault(c => c.m.Name == args[1]
                    && c.m.GetParameters().Count(p => !typeof(Delegate).IsAssignableFrom(p.ParameterType)) is int n && (n == args.Length - 2 || n > 0 && n < args.Length - 2));
                // The first method with the name wins when its count n of non-delegate parameters
                // equals the number of values given, or is at least 1 and smaller, with the extra
                // words joined into the last value.
                if (method == null) throw new ArgumentException($"{args[0]} has no method {args[1]} taking {args.Length - 2} values");
                int valueCount = method.GetParameters().Count(p => !typeof(Delegate).IsAssignableFrom(p.ParameterType));
                // With args ["X","Say","hello","big","world"] and two values, this gives "hello"
                // and "big world"; with one value, it gives "hello big world".
                var values = args.Skip(2).Take(valueCount - 1).Append(string.Join(" ", args.Skip(1 + valueCount))).GetEnumerator();
                // Static methods are invoked without an owner; each delegate parameter gets a
                // printing callback named after the parameter, and every other parameter parses
                // the next value.
                var result = method.Invoke(method.IsStatic ? null : owner, method.GetParameters().Select(p =>
                    typeof(Delegate).IsAssignableFrom(p.ParameterType) ? Callback(p.ParameterType, p.Name) : Parse(values.MoveNext() ? (string)values.Current : null, p.ParameterType)).ToArray());
                // Void methods print nothing.
                if (method.ReturnType != typeof(void)) Console.WriteLine("= " + Format(result));
                break;
            case "set":
                (target, type) = Target(args[0]);
                // Everything after the member name is one value, parsed to the member's type.
                Member(type, args[1]).set(target, string.Join(" ", args.Skip(2)));
                break;
            case "print":
                (target, type) = Target(args[0]);
                Console.WriteLine("= " + Format(Member(type, args[1]).get(target)));
                break;
            case "event":
                var eventType = FindType(args[0]);
                // The constructor is picked by argument count alone; each word is one value here,
                // so unlike call, no value can contain spaces.
                var constructor = eventType.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == args.Length - 1)
                    ?? throw new ArgumentException($"{eventType.Name} takes no {args.Length - 1} values");
                var theEvent = constructor.Invoke(constructor.GetParameters().Select((p, i) => Parse(args[i + 1], p.ParameterType)).ToArray());
                // TriggerEvent is made generic on the event's own type, because the bus looks
                // listeners up by the exact type T.
                typeof(CommonComponent.EventBus).GetMethod("TriggerEvent").MakeGenericMethod(eventType).Invoke(null, new[] { theEvent });
                break;
            case "say":
                // The default microphone must already be recording, or there is nowhere to feed
                // the speech.
                if (!Microphone.IsRecording(null)) throw new InvalidOperationException("The microphone is not recording");
                Microphone.Feed(StandInSpeech.Encode(string.Join(" ", args), 16000));
                break;
            case "key":
                // Key names are matched case-insensitively, so "space" and "Space" both work.
                EngineHost.PressKey(Enum.Parse<KeyCode>(args[0], true));
                break;
            case "wait":
                // Invariant culture makes "0.5" parse the same on every locale.
                EngineHost.Run(float.Parse(args[0], CultureInfo.InvariantCulture));
                break;
            default:
                // The loop in Main prints this like any other error.
                throw new ArgumentException("Unknown command " + command);
        }
    }

    /// <summary>An object by name or path (inactive ones too), "object/Component" for one of its components, or a
    /// type: its static Instance (e.g. LanguageManager) or its static members (e.g. PDSSettingsUtils).</summary>
    static (object, Type) Target(string path)
    {
        // Scene objects are tried first, so an object wins over a type with the same name.
        var found = Find(path);
        if (found != null) return (found, typeof(GameObject));
        var type = TypeNamed(path);
        var single = type?.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public);
        // A type with a public static Instance targets that value under the property's type;
        // without one, the target is null and only static members can be used.
        if (type != null) return (single?.GetValue(null), single?.PropertyType ?? type);
        // "Parent/Child/Component" splits at the last slash: the object "Parent/Child", then the
        // component whose type name is "Component". A leading slash does not count as a split.
        int slash = path.LastIndexOf('/');
        var owner = slash > 0 ? Find(path.Substring(0, slash)) : null;
        var component = owner?.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == path.Substring(slash + 1));
        if (component == null) throw new ArgumentException("No object " + path);
        return (component, component.GetType());
    }

    static GameObject Find(string path)
    {
        // Walks every object under the active scene's roots, inactive ones included, parent before
        // children.
        var all = SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(r => Descendants(r.transform)).ToList();
        // An exact name match anywhere beats a full path match; with duplicate names, the first
        // one in walk order is used.
        return all.FirstOrDefault(go => go.name == path) ?? all.FirstOrDefault(go => PathOf(go.transform) == path);
    }

    /// <summary>
    /// Pre-order: the object, then each child's subtree in child order.
    /// </summary>
    static System.Collections.Generic.IEnumerable<GameObject> Descendants(Transform t) =>
        t.Cast<Transform>().SelectMany(Descendants).Prepend(t.gameObject);

    /// <summary>
    /// The names from the root down, joined by slashes, e.g. "Root/Panel/Button".
    /// </summary>
    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    /// <summary>A field or property by name; "A.B.C" walks through the members on the way.</summary>
    static (Func<object, object> get, Action<object, string> set) Member(Type type, string name)
    {
        // "A.B.C" resolves A here and hands "B.C" to the recursive call.
        int dot = name.IndexOf('.');
        if (dot > 0)
        {
            var outer = Member(type, name.Substring(0, dot));
            // The inner member is looked up again on each get or set, using the runtime type of
            // the value A holds, so members of a subclass are found.
            return (o => Member(outer.get(o).GetType(), name.Substring(dot + 1)).get(outer.get(o)),
                (o, v) => Member(outer.get(o).GetType(), name.Substring(dot + 1)).set(outer.get(o), v));
        }
        // DeclaredOnly at each level of the base chain reaches private fields and properties of
        // base classes, which a single lookup on the derived type would miss. A field is tried
        // before a property at each level.
        for (var t = type; t != null; t = t.BaseType)
        {
            if (t.GetField(name, Members | BindingFlags.DeclaredOnly) is FieldInfo field)
                return (field.GetValue, (o, v) => field.SetValue(o, Parse(v, field.FieldType)));
            if (t.GetProperty(name, Members | BindingFlags.DeclaredOnly) is PropertyInfo property)
                return (property.GetValue, (o, v) => property.SetValue(o, Parse(v, property.PropertyType)));
        }
        // Reached only when no class in the chain declares the name.
        throw new ArgumentException($"{type.Name} has no member {name}");
    }

    static object Parse(string text, Type type)
    {
        // A missing value or the word "null" gives the default of value types (0, false) and null
        // for others.
        if (text == null || text == "null") return type.IsValueType ? Activator.CreateInstance(type) : null;
        // Text is passed as it is when a string or plain object is expected.
        if (type == typeof(string) || type == typeof(object)) return text;
        // Enum names match case-insensitively.
        if (type.IsEnum) return Enum.Parse(type, text, true);
        // Numbers and booleans convert with the invariant culture, e.g. "1.5" for a float.
        if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        // Any other type is read as JSON, e.g. ["a","b"] for a list of strings.
        return JsonConvert.DeserializeObject(text, type);
    }

    /// <summary>A callback for a delegate parameter: it prints its arguments.</summary>
    static Delegate Callback(Type delegateType, string name)
    {
        // The delegate's Invoke method gives the parameter list to copy.
        var invoke = delegateType.GetMethod("Invoke");
        var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
        Expression body = Expression.Call(typeof(Program).GetMethod(nameof(PrintCallback), BindingFlags.Static | BindingFlags.NonPublic),
            Expression.Constant(name), Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
        // Delegates that return a value return that type's default, e.g. false for a Func<bool>.
        if (invoke.ReturnType != typeof(void)) body = Expression.Block(body, Expression.Default(invoke.ReturnType));
        return Expression.Lambda(delegateType, body, parameters).Compile();
    }

    /// <summary>
    /// An Action&lt;string,int&gt; callback named "onDone", called with ("ok", 3), prints "&gt;
    /// onDone(ok, 3)".
    /// </summary>
    static void PrintCallback(string name, object[] args) => Console.WriteLine($"> {name}({string.Join(", ", args.Select(Format))})");

    /// <summary>An event as its fields.</summary>
    static string FormatEvent(object e) => "{" + string.Join(", ", e.GetType().GetFields().Select(f => f.Name + ": " + Format(f.GetValue(e)))) + "}";

    static string Format(object value)
    {
        switch (value)
        {
            case null: return "null";
            // Unity's overloaded truth test treats destroyed objects as null, so these print
            // "null" instead of a name.
            case UnityEngine.Object o: return o ? o.name : "null";
            // Strings come before the IEnumerable case, which would otherwise print them as a list
            // of characters.
            case string s: return s;
            // Byte arrays print only their length, before the IEnumerable case.
            case byte[] bytes: return $"<{bytes.Length} bytes>";
            // Collections print each item through Format, e.g. "[a, 3, null]".
            case IEnumerable items: return "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]";
        }
        // Any type whose name ends in Event prints its public fields.
        if (value.GetType().Name.EndsWith("Event")) return FormatEvent(value);
        // Primitives, enums and UnityEngine types use their own invariant text, e.g. a Vector3's
        // "(1.0, 2.0, 3.0)".
        if (value.GetType().IsPrimitive || value.GetType().IsEnum || value.GetType().Namespace == "UnityEngine") return Convert.ToString(value, CultureInfo.InvariantCulture);
        // Reference loops are skipped and enums written as names; if serialization still throws,
        // the result falls back to ToString.
        try { return JsonConvert.SerializeObject(value, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() } }); }
        catch (Exception) { return value.ToString(); }
    }

    /// <summary>
    /// Searches every loaded assembly, matching a full or simple name; the first match in assembly
    /// order wins.
    /// </summary>
    static Type TypeNamed(string name) => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name || t.Name == name);

    /// <summary>
    /// Unlike TypeNamed, fails loudly when nothing matches.
    /// </summary>
    static Type FindType(string name) => TypeNamed(name) ?? throw new ArgumentException("No type " + name);
}
