// Stand-in for the Unity engine: objects, game objects, components and their lifecycle, Destroy and Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Every object not yet destroyed, prefab assets and inactive objects included.
        /// </summary>
        internal static readonly List<Object> Alive = new List<Object>();

        internal bool destroyed;
        internal bool pendingDestroy;
        private string _name = string.Empty;

        public Object()
        {
            Alive.Add(this);
        }

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            var aNull = !a;
            var bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Unity's Equals treats a destroyed object as equal to null, as == does; this stub
        /// compares references only, so a destroyed object never Equals null.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().Name})";

        /// <summary>
        /// Destroys the object at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity refuses to destroy a prefab asset with Destroy and logs an error; this stub
            // queues any object that is not already destroyed or pending.
            if (!obj || obj.pendingDestroy) return;
            obj.pendingDestroy = true;
            StandIn.DestroyQueue.Add(obj);
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, go =>
            {
                go.transform.localPosition = position;
                go.transform.localRotation = rotation;
            });

        private static T Instantiate<T>(T original, Action<GameObject> place) where T : Object
        {
            // Unity can instantiate any Object, a Material for one; this stub copies only
            // GameObjects and components and throws for anything else.
            var source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException($"Cannot instantiate {original}");
            var map = new Dictionary<Object, Object>();
            var copy = GameObject.CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            GameObject.CopyFields(map);
            place?.Invoke(copy);
            copy.Refresh();
            return (T)map[original];
        }

        /// <summary>
        /// sortMode is ignored and results come in creation order; in Unity InstanceID sorts by
        /// instance ID and None promises no order.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Alive.OfType<T>().Where(o => o && GameObject.Of(o) is { } go && go.IsLive && go.activeInHierarchy).ToArray();

        internal virtual void DestroyNow() => destroyed = true;
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public static class Resources
    {
        /// <summary>
        /// Everything of the type that is not destroyed: prefabs and inactive objects included.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Alive.OfType<T>().Where(o => o).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;

        /// <summary>
        /// A prefab asset: neither it nor anything under it is in the scene, so its components do
        /// not wake, start or update.
        /// </summary>
        internal bool isAsset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            AddComponent(transformType);
            foreach (var t in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// In the scene: not part of a prefab asset and not destroyed.
        /// </summary>
        internal bool IsLive => !destroyed && !transform.root.gameObject.isAsset;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Refresh();
        }

        /// <summary>
        /// [DisallowMultipleComponent] is not checked, so a second copy is added; Unity refuses it
        /// and returns null.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            c.Refresh();
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => c && type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => components.Where(c => c).OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>
        /// Unity's GetComponentInParent and GetComponentInChildren skip inactive GameObjects unless
        /// includeInactive is passed; these stub versions search inactive objects too.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            var c = GetComponent<T>();
            if (c != null) return c;
            foreach (var child in transform.children)
            {
                c = child.gameObject.GetComponentInChildren<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>
        /// Brings every behaviour in this tree to the state its object calls for: woken, enabled
        /// or disabled.
        /// </summary>
        internal void Refresh()
        {
            foreach (var c in components.ToArray()) c.Refresh();
            foreach (var child in transform.children.ToArray()) child.gameObject.Refresh();
        }

        internal static GameObject Of(Object o) => o as GameObject ?? (o as Component)?.gameObject;

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform.GetType()) { _activeSelf = source._activeSelf, isAsset = true };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1).Where(c => c))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            copy.isAsset = false;
            return copy;
        }

        /// <summary>
        /// Copies serialized fields as Unity does: references into the copied tree point at the
        /// copies, other references stay.
        /// </summary>
        internal static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var (src, dst) in map)
            {
                if (src is not Component) continue;
                for (var t = src.GetType(); t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsSerialized(f)) continue;
                        // Unity gives the copy new lists and arrays and leaves non-serializable
                        // types such as dictionaries at their initial values; this stub copies
                        // every field's reference, so original and clone share the same list or
                        // dictionary.
                        var v = f.GetValue(src);
                        if (v is Object o && o is not null && map.TryGetValue(o, out var mapped)) v = mapped;
                        f.SetValue(dst, v);
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            var ns = f.DeclaringType.Namespace ?? string.Empty;
            return f.IsPublic || f.IsDefined(typeof(SerializeField)) || ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro");
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            var all = new List<GameObject>();
            Collect(this, all);
            // Every behaviour hears OnDisable and OnDestroy before any of them is gone, so they can
            // still reach their siblings.
            var behaviours = all.SelectMany(g => g.components).OfType<Behaviour>().ToList();
            foreach (var b in behaviours) b.SetEnabledState(false);
            foreach (var b in behaviours) b.CallDestroy();
            foreach (var g in all)
            {
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
            transform.parent?.children.Remove(transform);
        }

        private static void Collect(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (var child in g.transform.children) Collect(child.gameObject, all);
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        public GameObject gameObject
        {
            get => _gameObject;
            internal set => _gameObject = value;
        }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal virtual void Refresh()
        {
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Behaviour b)
            {
                b.SetEnabledState(false);
                b.CallDestroy();
            }
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        [NonSerialized] internal bool awake;
        [NonSerialized] internal bool started;
        [NonSerialized] internal bool enabledState;

        public bool enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                Refresh();
            }
        }

        public bool isActiveAndEnabled => enabledState;

        internal override void Refresh()
        {
            if (destroyed) return;
            var live = gameObject.IsLive && gameObject.activeInHierarchy;
            if (live && !awake)
            {
                awake = true;
                Call("Awake");
            }
            SetEnabledState(live && _enabled);
        }

        internal void SetEnabledState(bool value)
        {
            if (enabledState == value || destroyed) return;
            enabledState = value;
            Call(value ? "OnEnable" : "OnDisable");
        }

        internal void CallDestroy()
        {
            if (awake) Call("OnDestroy");
        }

        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Calls a lifecycle message by name, private ones and those of base classes included, as
        /// Unity does. An exception is logged and does not stop the caller, as in Unity.
        /// </summary>
        internal void Call(string message)
        {
            var type = GetType();
            if (!Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method is null && t != typeof(Behaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                Messages[(type, message)] = method;
            }
            if (method is null) return;
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine($"[Unity] Exception in {type.Name}.{message}: {ex.InnerException}");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            // As in Unity, the routine runs at once up to its first yield.
            var co = new Coroutine(this, routine);
            // Unity refuses to start a coroutine on an inactive GameObject and logs an error; this
            // stub starts it regardless.
            if (StandIn.Step(co)) StandIn.Coroutines.Add(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine) => StandIn.Coroutines.Remove(routine);
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly System.Collections.IEnumerator routine;
        internal double wakeTime;
        internal int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, System.Collections.IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] private Transform _parent;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Transform root => _parent is null ? this : _parent.root;

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return _parent is null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent is not null) p = _parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var pos = position;
            var rot = rotation;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            // Unity also adjusts localScale so that the world scale stays the same; this stub
            // keeps only position and rotation, so under a scaled parent the object changes size.
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
            gameObject.Refresh();
        }

        /// <summary>
        /// Finds a direct child by name.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c && c.name == n);
    }

    public class RectTransform : Transform
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException(string message) : base(message) { }
    }
}
