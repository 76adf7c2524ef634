// Stand-in for UnityEngine.GameObject: components, activation with Awake/OnEnable/OnDisable, tags, layers, messages and hierarchy copies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Registers every game object in a shared list and keeps its components with the Transform
    /// always at index 0. Awake and OnEnable run through EngineLoop when a subtree becomes active
    /// or a component is added to an active object, and OnDisable and OnDestroy run when objects or
    /// components are deactivated or destroyed. Hierarchy copies for Instantiate are built with no
    /// messages and then activated once.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        /// <summary>While a copy is being built no message runs.</summary>
        internal static int Cloning;
        internal readonly List<Component> ComponentList = new List<Component>();
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            var t = new Transform();
            t.gameObject = this;
            ComponentList.Add(t);
            foreach (var type in components) AddComponent(type);
        }

        /// <summary>A bare object for hierarchy copies: no Awake until it is activated.</summary>
        private GameObject(string name, bool bare)
        {
            this.name = name;
            All.Add(this);
        }

        public Transform transform => (Transform)ComponentList[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is accepted here, while Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored, while Unity throws when the tag is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// This always gives the active scene, while Unity gives the scene the object belongs to.
        /// </summary>
        public Scene scene => SceneManager.GetActiveScene();
        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject._activeSelf) return false;
                return true;
            }
        }

        /// <summary>
        /// An undefined tag simply gives false here, while Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        #region Activation

        public void SetActive(bool value)
        {
            if (value == _activeSelf || destroyed) return;
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            if (!value && parentActive) Deactivate();
            _activeSelf = value;
            if (value && parentActive) Activate();
        }

        /// <summary>Awake and OnEnable for every behaviour of this now active subtree, in hierarchy order.</summary>
        internal void Activate()
        {
            foreach (var go in Subtree().ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.ComponentList.ToArray()) EngineLoop.Activated(c);
            }
        }

        private void Deactivate()
        {
            foreach (var go in Subtree().Reverse().ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.ComponentList.ToArray()) EngineLoop.Deactivated(c);
            }
        }

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (var child in transform.Children.ToArray())
                foreach (var go in child.gameObject.Subtree()) yield return go;
        }

        #endregion

        #region Components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            {
                Debug.LogWarning($"Can't add component '{type.Name}' to {name} because such a component is already added to the game object!");
                return null;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            FillSerializedDefaults(c);
            if (c is Transform rect)
            {
                // A RectTransform takes the place of the plain Transform, as in Unity.
                transform.ReplaceWith(rect);
                ComponentList[0] = rect;
                return rect;
            }
            ComponentList.Add(c);
            if (activeInHierarchy) EngineLoop.Activated(c);
            return c;
        }

        internal void DestroyComponent(Component c)
        {
            if (activeInHierarchy) EngineLoop.Deactivated(c);
            EngineLoop.Destroyed(c);
            ComponentList.Remove(c);
            c.destroyed = true;
        }

        internal void DestroyGameObject()
        {
            if (destroyed) return;
            if (activeInHierarchy) Deactivate();
            foreach (var go in Subtree().Reverse().ToArray())
            {
                foreach (var c in go.ComponentList.ToArray()) { EngineLoop.Destroyed(c); c.destroyed = true; }
                go.destroyed = true;
                All.Remove(go);
            }
            transform.DetachFromParent();
        }

        public T GetComponent<T>() => (T)(object)ComponentList.FirstOrDefault(c => c is T && !c.destroyed);
        public Component GetComponent(Type type) => ComponentList.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => ComponentList.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.ComponentList.Where(c => !c.destroyed).OfType<T>());
            foreach (var child in go.transform.Children.ToArray()) Collect(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    result.AddRange(t.gameObject.ComponentList.Where(c => !c.destroyed).OfType<T>());
            return result.ToArray();
        }

        #endregion

        #region Messages

        /// <summary>Calls the method of that name on every MonoBehaviour of this object, as Unity's SendMessage.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var c in ComponentList.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    received |= EngineLoop.Send(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        #endregion

        #region Find

        /// <summary>
        /// An undefined tag gives an empty array here, while Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            All.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();

        /// <summary>
        /// The MeshFilter gets no mesh here, while Unity assigns the primitive's built-in mesh.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // Cylinder, Cube, Plane and Quad all fall to the BoxCollider default here, while Unity
            // gives a Cylinder a CapsuleCollider and a Plane or Quad a MeshCollider.
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<BoxCollider>(); break;
            }
            return go;
        }

        #endregion

        #region Copies

        /// <summary>Copies this hierarchy without running any message; fills <paramref name="map"/> from originals to copies.</summary>
        internal GameObject CloneHierarchy(Dictionary<object, object> map)
        {
            var copy = new GameObject(name, true) { layer = layer, tag = tag, _activeSelf = _activeSelf };
            map[this] = copy;
            foreach (var c in ComponentList.Where(c => !c.destroyed))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                if (c is Behaviour b) ((Behaviour)cc).SetEnabledSilently(b.enabled);
                copy.ComponentList.Add(cc);
                map[c] = cc;
            }
            Transform t = transform, ct = copy.transform;
            ct.localPosition = t.localPosition;
            ct.localRotation = t.localRotation;
            ct.localScale = t.localScale;
            foreach (var child in t.Children)
                child.gameObject.CloneHierarchy(map).transform.SetParent(ct, false);
            return copy;
        }

        #endregion
    }
}
