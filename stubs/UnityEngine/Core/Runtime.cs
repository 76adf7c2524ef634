// Stand-in for UnityEngine's Time, Application, Debug, LayerMask, JsonUtility and the component attributes the engine reads.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Models a fixed-step clock, the log output, the project's layer table, and a JsonUtility
    /// built on Newtonsoft.Json that writes the fields Unity would serialize. It also holds the
    /// component attributes that GameObject.AddComponent reads.
    /// </summary>
    public static class Time
    {
        internal static bool inFixedStep;
        internal static double frameTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float time => (float)frameTime;
        public static float fixedTime => (float)frameTime;
        /// <summary>
        /// Every frame lasts exactly fixedDeltaTime scaled by timeScale, while Unity measures the
        /// real frame time.
        /// </summary>
        public static float deltaTime => inFixedStep ? fixedDeltaTime : fixedDeltaTime * timeScale;
        public static float unscaledDeltaTime => fixedDeltaTime;
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor { get; set; } // Test hook: false (a built player) unless a caller sets it.
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath => Path.Combine(Path.GetTempPath(), "GALVOTIA");
        /// <summary>
        /// The body is empty, while a Unity player quits.
        /// </summary>
        public static void Quit() { }
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public sealed class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();

        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            if (!unityLogger.logEnabled) return;
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.RaiseLog(text, (message as Exception)?.StackTrace ?? "", type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
    }

    public struct LayerMask
    {
        /// <summary>The project's layers, as its tag manager sets them.</summary>
        private static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Agent", "Agent Debris",
            "Agent (No Agent Collisions)", "Ground", "Walls", "Obstacles", "Walls Invisible ToCam2",
        };

        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | (1 << l));
    }

    /// <summary>Reads and writes the fields Unity serializes (public or [SerializeField]) of the runtime type.</summary>
    public static class JsonUtility
    {
        private sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (objectType.GetConstructor(Type.EmptyTypes) == null)
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                return contract;
            }

            /// <summary>
            /// Every serialized field is written, including dictionaries and other types that
            /// Unity's JsonUtility skips.
            /// </summary>
            protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) =>
                Object.SerializedFields(type).Select(f =>
                {
                    var p = CreateProperty(f, memberSerialization);
                    p.Readable = p.Writable = true;
                    Type element = f.FieldType.IsArray ? f.FieldType.GetElementType()
                        : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : null;
                    if (typeof(Object).IsAssignableFrom(f.FieldType)) p.Converter = References;
                    else if (element != null && typeof(Object).IsAssignableFrom(element)) p.ItemConverter = References;
                    return p;
                }).ToList();
        }

        /// <summary>A field that holds a Unity object is written as its instance id, and read back as the live object with that id.</summary>
        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(Object.IsNull((Object)value) ? 0 : ((Object)value).GetInstanceID());
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                int id = Newtonsoft.Json.Linq.JObject.Load(reader).Value<int>("instanceID");
                return GameObject.All.SelectMany(g => g.ComponentList.Cast<Object>().Prepend(g))
                    .FirstOrDefault(o => !o.destroyed && o.GetInstanceID() == id && objectType.IsInstanceOfType(o));
            }
        }

        private static readonly ObjectReferenceConverter References = new ObjectReferenceConverter();

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj, bool prettyPrint = false) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        /// <summary>
        /// Any type is created here, while Unity throws when asked for a MonoBehaviour or
        /// ScriptableObject.
        /// </summary>
        public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, Settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }
}
