// Stand-in for UnityEngine.Object: names, Unity's null semantics for destroyed objects, Destroy, Instantiate and the Find calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Gives every object an instance id and a destroyed flag, so comparisons with null follow
    /// Unity and treat a destroyed object as null. Destroy waits for EngineLoop, while
    /// DestroyImmediate acts at once. Instantiate copies a whole hierarchy with no messages, remaps
    /// the copied serialized fields that point inside it to the new objects, places the copy, then
    /// activates it. The Find calls scan only the registered game objects and their components.
    /// </summary>
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum Space { World, Self }

    public class Object
    {
        private static int s_lastInstanceId;
        private readonly int _instanceId = ++s_lastInstanceId;
        private string _name;
        internal bool destroyed;

        public int GetInstanceID() => _instanceId;

        public string name
        {
            get => this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : _name ?? "";
            set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value; else _name = value; }
        }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        #region Destroy

        /// <summary>Destroys at the end of the frame (or after <paramref name="t"/> seconds), as Unity does.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: go.DestroyGameObject(); break;
                case Transform t: Debug.LogError("Destroying the transform component is not allowed."); break;
                case Component c: c.gameObject?.DestroyComponent(c); break;
                default:
                    EngineLoop.Send(obj, "OnDisable");
                    EngineLoop.Send(obj, "OnDestroy");
                    obj.destroyed = true;
                    break;
            }
        }

        /// <summary>
        /// The body is empty, so nothing is kept when scenes change, unlike Unity, which keeps the
        /// target across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        #endregion

        #region Instantiate

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);

        private static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)CloneObject(original, new Dictionary<object, object>());
                copy._name = original.name + "(Clone)";
                EngineLoop.Send(copy, "Awake");
                EngineLoop.Send(copy, "OnEnable");
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject.Cloning++;
            GameObject clone;
            try
            {
                clone = source.CloneHierarchy(map);
                foreach (var pair in map.ToArray())
                    if (pair.Value is Component c && !(c is Transform)) CopySerializedFields(pair.Key, c, map);
            }
            finally { GameObject.Cloning--; }
            clone.name = source.name + "(Clone)";
            Transform ct = clone.transform;
            if (position.HasValue)
            {
                ct.SetParent(parent, false);
                ct.SetPositionAndRotation(position.Value, rotation.Value);
            }
            else if (parent != null)
            {
                ct.position = source.transform.position;
                ct.rotation = source.transform.rotation;
                ct.SetParent(parent, worldPositionStays);
                if (!worldPositionStays)
                {
                    ct.localPosition = source.transform.localPosition;
                    ct.localRotation = source.transform.localRotation;
                }
            }
            else
            {
                ct.localPosition = source.transform.position;
                ct.localRotation = source.transform.rotation;
                ct.localScale = source.transform.localScale;
            }
            clone.Activate();
            return original is GameObject ? clone : (Object)map[original];
        }

        private static readonly Dictionary<Type, FieldInfo[]> SerializedFieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, not [NonSerialized].</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (SerializedFieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly)
                        list.Add(f);
            return SerializedFieldCache[type] = list.ToArray();
        }

        /// <summary>Whether Unity's serializer keeps a field of this type: primitives, enums, strings, Unity objects, Unity's structs,
        /// [Serializable] types of the game's own, and one-level arrays and lists of those. Others (dictionaries, sets, delegates) it leaves alone.</summary>
        private static bool UnitySerializes(Type t)
        {
            bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
            if ((t.IsArray && t.GetArrayRank() == 1) || list)
            {
                Type e = list ? t.GetGenericArguments()[0] : t.GetElementType();
                return !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && UnitySerializes(e);
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.FullName.StartsWith("System.")) return false;
            return t.IsSerializable || (t.Namespace ?? "").StartsWith("UnityEngine");
        }

        /// <summary>Fills null serialized fields as Unity's serializer does: empty strings, arrays and lists, new [Serializable] objects.</summary>
        internal static void FillSerializedDefaults(object target)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null || !UnitySerializes(f.FieldType)) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray && t.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) continue;
                else if ((t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || (t.IsSerializable && !t.FullName.StartsWith("System.")))
                {
                    if (t.GetConstructor(Type.EmptyTypes) != null) f.SetValue(target, Activator.CreateInstance(t));
                }
            }
        }

        internal static void CopySerializedFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                if (UnitySerializes(f.FieldType)) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Delegate _: return null;
                case Array a:
                {
                    var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                    return copy;
                }
                case IList l when value.GetType().IsGenericType:
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) copy.Add(CopyValue(item, map));
                    return copy;
                }
            }

            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (!type.IsSerializable || type.Namespace == "System" || type.FullName.StartsWith("System.")) return type.IsValueType ? value : null;
            return CloneObject(value, map);
        }

        private static object CloneObject(object value, Dictionary<object, object> map)
        {
            if (map.TryGetValue(value, out var done)) return done;
            object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
            var ctor = value.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) ctor.Invoke(copy, null);
            if (!value.GetType().IsValueType) map[value] = copy;
            CopySerializedFields(value, copy, map);
            return copy;
        }

        #endregion

        #region Find

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll<T>(false).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindAll<T>(false).FirstOrDefault();
        /// <summary>
        /// The sort mode is ignored, so results always follow registration order, while Unity sorts
        /// by instance id when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindAll<T>(false).ToArray();
        /// <summary>
        /// The sort mode is ignored here as well.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            FindAll<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();

        private static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            foreach (var go in GameObject.All.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) yield return g;
                foreach (var c in go.ComponentList.ToArray())
                    if (c is T t && !c.destroyed) yield return t;
            }
        }

        #endregion
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            FillSerializedDefaults(so);
            so.name = "";
            EngineLoop.Send(so, "Awake");
            EngineLoop.Send(so, "OnEnable");
            return so;
        }
    }
}
