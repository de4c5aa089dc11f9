// Stand-in for the engine's (Unity's) object model: Object, GameObject, Component, Transform,
// RectTransform, Behaviour, MonoBehaviour and ScriptableObject. Driven by the static Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum Space { Self }

    public class Object
    {
        internal bool _destroyed;
        string _name = "";
        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : (o == null && this == null);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)Host.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Host.Clone(original, position, rotation, null);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (obj != null) Host.DestroyLater(obj, 0); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._keep = true;
        }
        public static T FindObjectOfType<T>() where T : Object => Host.FindObjectsOfType(typeof(T)).OfType<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _active = true;
        internal bool _keep;
        internal bool _asset;
        public Transform transform { get; internal set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("GameObject") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            Host.Attach(this, rect ? new RectTransform() : new Transform());
            Host.Register(this);
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }
        internal GameObject(bool bare) { }

        public bool activeSelf => _active;
        public bool activeInHierarchy => !_destroyed && _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            if (!_asset) Host.ActiveChanged(this, was);
        }

        public bool CompareTag(string t) => tag == t;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            Component c = (Component)Activator.CreateInstance(t, true);
            Host.Attach(this, c);
            Host.Added(c);
            return c;
        }
        public T GetComponent<T>() => transform.GetComponent<T>();
        public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => transform.SendMessage(method, value, options);
        public void SendMessage(string method, SendMessageOptions options) => transform.SendMessage(method, null, options);

        /// <summary>Finds an active object by name, or by a "a/b" path from a root.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            foreach (GameObject go in Host.Objects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--) { t = t.parent; ok = t != null && t.name == parts[i]; }
                if (ok) return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool CompareTag(string t) => gameObject.tag == t;

        public T GetComponent<T>() => gameObject._components.OfType<T>().FirstOrDefault(c => (c as Object) != null);
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            // The object the call starts from is always searched, whatever its own active state,
            // and its destroyed components are not filtered out as GetComponent filters them;
            // Unity, without includeInactive, returns nothing from objects that are inactive in
            // the hierarchy.
            Collect(transform, list, true);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, List<T> list, bool root)
        {
            // A child with its own active flag off is skipped together with its whole subtree,
            // because the recursion stops there.
            if (!root && !t.gameObject._active) return;
            list.AddRange(t.gameObject._components.OfType<T>());
            foreach (Transform c in t._children) Collect(c, list, false);
        }

        public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool found = false;
            foreach (Component c in gameObject._components.ToArray())
                if (c is MonoBehaviour mb && Host.Call(mb, method, value == null ? null : new[] { value })) found = true;
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }

        internal virtual Component CloneFor(GameObject go)
        {
            Component c = (Component)MemberwiseClone();
            c.gameObject = go;
            c._destroyed = false;
            return c;
        }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal List<Transform> _children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;
        public int GetChildCount() => _children.Count;
        public Transform GetChild(int i) => _children[i];

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            if (_parent != null) _parent._children.Remove(this);
            _parent = p;
            if (p != null) p._children.Add(this);
            // Only position and rotation are restored; localScale is left as it was, while Unity
            // with worldPositionStays also changes localScale to keep the world scale.
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public void Rotate(Vector3 eulers, Space space = Space.Self) { localRotation = localRotation * Quaternion.Euler(eulers); }

        public void LookAt(Vector3 target, Vector3 up) => rotation = Quaternion.LookRotation(target - position, up);

        /// <summary>A direct child by name, or a path "a/b".</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t._children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal override Component CloneFor(GameObject go)
        {
            Transform t = (Transform)base.CloneFor(go);
            t._children = new List<Transform>();
            t._parent = null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// Both anchors start at (0, 0) here, while a new Unity RectTransform has both at (0.5,
        /// 0.5); nothing in this stub reads them, so they move nothing.
        /// </summary>
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        /// <summary>
        /// The rect is always centred on the pivot with exactly sizeDelta as its size, ignoring
        /// anchors and pivot; in Unity, anchors that are apart add the parent's size to it.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

        /// <summary>The centre in screen pixels: anchored positions summed from the screen centre.</summary>
        public Vector2 ScreenCenter()
        {
            Vector2 p = anchoredPosition;
            for (Transform t = parent; t != null; t = t.parent)
                if (t is RectTransform r && r.GetComponent<Canvas>() == null) p += r.anchoredPosition;
            return p + new Vector2(Screen.width / 2f, Screen.height / 2f);
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy && mb._awoken)
                    Host.Call(mb, value ? "OnEnable" : "OnDisable", null);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = Host.FindMethod(GetType(), methodName);
            return Host.StartCoroutine(this, (IEnumerator)m.Invoke(this, value == null ? null : new[] { value }), methodName);
        }
        public void StopCoroutine(Coroutine c) => Host.StopCoroutines(this, c, null, null);
        public void StopCoroutine(IEnumerator e) => Host.StopCoroutines(this, null, e, null);
        public void Invoke(string methodName, float time) => Host.Schedule(time, true, () => { if (this != null) Host.Call(this, methodName, null); });

        internal override Component CloneFor(GameObject go)
        {
            MonoBehaviour mb = (MonoBehaviour)base.CloneFor(go);
            mb._awoken = mb._started = false;
            return mb;
        }
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator root;
        internal string methodName;
        internal object waitFor;
        internal float resumeAt;
        internal int stepFrame;
        internal bool done;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}
