// The engine's part (Unity's player loop) as one static driver: frames, messages, coroutines,
// timers, input, scenes and object lifetimes. The host program and the tests drive it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        static List<GameObject> _objects = new List<GameObject>();
        static List<Coroutine> _coroutines = new List<Coroutine>();
        static List<(float at, bool scaled, Action action)> _timers = new List<(float, bool, Action)>();
        static List<(float at, Object obj)> _destroys = new List<(float, Object)>();
        static readonly ConcurrentQueue<(int epoch, Action action)> _mainThread = new ConcurrentQueue<(int, Action)>();
        static readonly SemaphoreSlim _posted = new SemaphoreSlim(0);
        static Dictionary<int, Action> _scenes = new Dictionary<int, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        static HashSet<Renderer> _inView = new HashSet<Renderer>();
        static AsyncOperation _sceneLoad;
        static int _sceneIndex;
        static bool _building;
        static float _fixedAccumulator;
        static int _inFlight;
        /// <summary>Counts resets, so a late reply meant for an earlier engine is dropped.</summary>
        static int _epoch;

        /// <summary>Runs after each frame's end; the screen capture stand-in hooks in here.</summary>
        internal static event Action EndOfFrame;
        /// <summary>Cleared by Reset; stand-ins with static state subscribe.</summary>
        internal static event Action Resetting;

        public static int SceneIndex => _sceneIndex;

        public static void RegisterScene(int index, Action build) { _scenes[index] = build; }

        /// <summary>A fresh engine: every object, coroutine, timer and setting is dropped.</summary>
        public static void Reset()
        {
            foreach (GameObject go in _objects.ToArray()) DestroyNow(go);
            _objects = new List<GameObject>();
            _coroutines = new List<Coroutine>();
            _timers = new List<(float, bool, Action)>();
            _destroys = new List<(float, Object)>();
            while (_mainThread.TryDequeue(out _)) { }
            _scenes = new Dictionary<int, Action>();
            _inView = new HashSet<Renderer>();
            _sceneLoad = null;
            _sceneIndex = -1;
            _fixedAccumulator = 0;
            _inFlight = 0;
            _epoch++;
            Time.Reset();
            Input.Reset();
            Physics.gravity = new Vector3(0, -9.81f, 0);
            Resetting?.Invoke();
        }

        // ---- objects ----
        internal static void Register(GameObject go) { _objects.Add(go); }
        internal static IEnumerable<GameObject> Objects() => _objects.Where(o => !o._destroyed && !o._asset).ToArray();

        internal static void Attach(GameObject go, Component c)
        {
            c.gameObject = go;
            if (c is Transform t) { go.transform = t; go._components.Insert(0, t); }
            else go._components.Add(c);
        }

        internal static void Added(Component c)
        {
            if (_building || c.gameObject._asset || !(c is MonoBehaviour mb) || !c.gameObject.activeInHierarchy) return;
            Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb._awoken) { mb._awoken = true; Call(mb, "Awake", null); }
            if (mb.enabled && !mb._destroyed) Call(mb, "OnEnable", null);
        }

        /// <summary>Marks a hierarchy as an asset (a prefab): never run, only cloned.</summary>
        public static GameObject MakeAsset(GameObject go)
        {
            go._asset = true;
            foreach (Transform c in go.transform._children) MakeAsset(c.gameObject);
            return go;
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now) return;
            Visit(go.transform, now, true);
        }

        static void Visit(Transform t, bool now, bool root)
        {
            if (!root && !t.gameObject._active) return;
            foreach (MonoBehaviour mb in t.gameObject._components.OfType<MonoBehaviour>().ToArray())
            {
                if (now) Wake(mb);
                else if (mb._awoken)
                {
                    if (mb.enabled) Call(mb, "OnDisable", null);
                    StopCoroutines(mb, null, null, null, true);
                }
            }
            foreach (Transform c in t._children.ToArray()) Visit(c, now, false);
        }

        internal static IEnumerable<Object> FindObjectsOfType(Type t)
        {
            foreach (GameObject go in Objects())
                if (go.activeInHierarchy)
                    foreach (Component c in go._components)
                        if (t.IsInstanceOfType(c)) yield return c;
        }

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source.transform, map).gameObject;
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (Component c in map.Values.OfType<Component>()) Remap(c, map);
            if (!_building && copy.activeInHierarchy) Visit(copy.transform, true, true);
            return map[original];
        }

        static Transform CloneTree(Transform t, Dictionary<Object, Object> map)
        {
            var go = new GameObject(true) { name = t.name, tag = t.gameObject.tag };
            go._active = t.gameObject._active;
            map[t.gameObject] = go;
            foreach (Component c in t.gameObject._components)
            {
                Component copy = c.CloneFor(go);
                map[c] = copy;
                Attach(go, copy);
            }
            Register(go);
            foreach (Transform child in t._children) CloneTree(child, map).SetParent(go.transform, false);
            return go.transform;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            if (c is UnityEngine.UI.Button b) b.Remap(map);
            foreach (FieldInfo f in Fields(c.GetType()))
            {
                object v = f.GetValue(c);
                if (v is Object o && map.TryGetValue(o, out Object m)) f.SetValue(c, m);
                else if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
                {
                    Array n = (Array)a.Clone();
                    for (int i = 0; i < n.Length; i++)
                        if (n.GetValue(i) is Object e && map.TryGetValue(e, out Object me)) n.SetValue(me, i);
                    f.SetValue(c, n);
                }
            }
        }

        static FieldInfo[] Fields(Type t)
        {
            if (_fields.TryGetValue(t, out FieldInfo[] fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type x = t; x != null && x != typeof(Component); x = x.BaseType)
                list.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !typeof(Delegate).IsAssignableFrom(f.FieldType) && f.DeclaringType != typeof(Transform)));
            return _fields[t] = list.ToArray();
        }

        internal static void DestroyLater(Object obj, float delay) { _destroys.Add((Time.time + delay, obj)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                foreach (Transform c in go.transform._children.ToArray()) DestroyNow(c.gameObject);
                foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToArray())
                {
                    if (active && mb._awoken && mb.enabled) Call(mb, "OnDisable", null);
                    if (mb._awoken) Call(mb, "OnDestroy", null);
                    StopCoroutines(mb, null, null, null, true);
                }
                foreach (Component c in go._components) c._destroyed = true;
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
                go._destroyed = true;
                _objects.Remove(go);
            }
            else if (obj is Component comp)
            {
                // Destroying an awake, enabled MonoBehaviour on its own sends only OnDestroy here;
                // Unity sends OnDisable first when the behaviour is enabled on an active object.
                if (comp is MonoBehaviour mb && mb._awoken)
                {
                    Call(mb, "OnDestroy", null);
                    StopCoroutines(mb, null, null, null, true);
                }
                comp.gameObject._components.Remove(comp);
                comp._destroyed = true;
            }
            else obj._destroyed = true;
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (_methods.TryGetValue((t, name), out MethodInfo m)) return m;
            for (Type x = t; x != null && m == null; x = x.BaseType)
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name);
            return _methods[(t, name)] = m;
        }

        /// <summary>Calls a message by name; an exception is logged and the frame goes on.</summary>
        internal static bool Call(MonoBehaviour mb, string name, object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            try
            {
                object[] a = m.GetParameters().Length == 0 ? null : args;
                object r = m.Invoke(mb, a);
                if (r is IEnumerator e) StartCoroutine(mb, e, name);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            catch (Exception ex) { Debug.LogException(ex); }
            return true;
        }

        static void Broadcast(string message, Func<MonoBehaviour, bool> filter)
        {
            foreach (GameObject go in Objects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToArray())
                    if (mb._awoken && mb.enabled && !mb._destroyed && filter(mb)) Call(mb, message, null);
            }
        }

        // ---- coroutines and timers ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, root = routine, methodName = name };
            co.stack.Push(routine);
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            co.waitFor = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; break; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitFor = y ?? co;
                co.stepFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                break;
            }
        }

        static bool Ready(Coroutine co)
        {
            object w = co.waitFor;
            if (w == co) return co.stepFrame < Time.frameCount;
            if (w is WaitForSeconds) return Time.time >= co.resumeAt - 1e-5f;
            if (w is Coroutine other) return other.done;
            if (w is AsyncOperation op) return op.isDone;
            if (w is WaitForFixedUpdate) return false;
            // Any other yielded object that is not an IEnumerator resumes on the next frame here;
            // in Unity, a WaitForEndOfFrame resumes at the end of the same frame.
            return co.stepFrame < Time.frameCount;
        }

        static void RunCoroutines(bool fixedStep)
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (fixedStep ? co.waitFor is WaitForFixedUpdate : Ready(co)) Step(co);
            }
            _coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutines(MonoBehaviour mb, Coroutine c, IEnumerator e, string name, bool all = false)
        {
            foreach (Coroutine co in _coroutines)
                if (co.owner == mb && (all || co == c || (e != null && co.root == e) || (name != null && co.methodName == name)))
                    co.done = true;
        }

        internal static void Schedule(float delay, bool scaled, Action action)
        {
            _timers.Add(((scaled ? Time.time : Time.unscaledTime) + delay, scaled, action));
        }

        /// <summary>Runs an action after that much game time, in the frame's timer phase.</summary>
        public static void After(float seconds, Action action) => Schedule(seconds, true, action);

        /// <summary>Queues work for the main thread, as network callbacks are delivered.</summary>
        public static void Post(Action action) { _mainThread.Enqueue((_epoch, action)); _posted.Release(); }
        /// <summary>A request starts; its reply belongs to this engine only.</summary>
        internal static int BeginRequest() { Interlocked.Increment(ref _inFlight); return _epoch; }
        internal static void EndRequest(int epoch, Action callback)
        {
            _mainThread.Enqueue((epoch, () => { Interlocked.Decrement(ref _inFlight); callback?.Invoke(); }));
            _posted.Release();
        }

        // ---- scenes ----
        internal static AsyncOperation LoadSceneAsync(int index)
        {
            _sceneLoad = new AsyncOperation();
            _pendingIndex = index;
            return _sceneLoad;
        }
        static int _pendingIndex;

        /// <summary>Loads a scene at once: every root not kept across scenes goes, the builder runs.</summary>
        public static void LoadScene(int index)
        {
            foreach (GameObject go in Objects().Where(o => o.transform.parent == null && !o._keep)) DestroyNow(go);
            _sceneIndex = index;
            int first = _objects.Count;
            _building = true;
            try { _scenes[index](); }
            finally { _building = false; }
            foreach (GameObject go in _objects.Skip(first).Where(o => !o._asset && o.activeInHierarchy).ToArray())
                foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToArray())
                    if (!mb._destroyed && go.activeInHierarchy) Wake(mb);
        }

        // ---- frames ----
        public static void Frame(float dt = 1f / 60f)
        {
            if (_inFlight > 0 && _mainThread.IsEmpty) _posted.Wait(50);
            Time.Advance(dt);
            while (_mainThread.TryDequeue(out var posted))
            {
                if (posted.epoch != _epoch) continue;
                try { posted.action(); } catch (Exception ex) { Debug.LogException(ex); }
            }
            Input.BeginFrame();
            foreach (GameObject go in Objects())
                if (go.activeInHierarchy)
                    foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToArray())
                        if (mb._awoken && mb.enabled && !mb._started && !mb._destroyed && go.activeInHierarchy)
                        {
                            mb._started = true;
                            Call(mb, "Start", null);
                        }
            _fixedAccumulator += Time.deltaTime;
            float delta = Time.deltaTime;
            // There is no limit on fixed steps per frame here: Frame(1f) runs FixedUpdate 50 times
            // at the default 0.02, whereas Unity limits a frame's time with Time.maximumDeltaTime.
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate", mb => mb._started);
                Physics.Step(Time.fixedDeltaTime);
                RunCoroutines(true);
            }
            Time.deltaTime = delta;
            Broadcast("Update", mb => mb._started);
            RunCoroutines(false);
            foreach (var t in _timers.ToArray())
            {
                if ((t.scaled ? Time.time : Time.unscaledTime) + 1e-5f < t.at) continue;
                _timers.Remove(t);
                try { t.action(); } catch (Exception ex) { Debug.LogException(ex); }
            }
            DG.Tweening.DOTween.Step(Time.deltaTime);
            Broadcast("LateUpdate", mb => mb._started);
            Cull();
            EndOfFrame?.Invoke();
            foreach (var d in _destroys.ToArray())
                if (d.at <= Time.time + 1e-5f) { _destroys.Remove(d); DestroyNow(d.obj); }
            if (_sceneLoad != null && _sceneLoad.allowSceneActivation)
            {
                AsyncOperation op = _sceneLoad;
                _sceneLoad = null;
                LoadScene(_pendingIndex);
                op.isDone = true;
            }
        }

        /// <summary>No picture is drawn: a renderer is in view when its position lies in the enabled main
        /// camera's frustum (60° high, the screen's aspect, 0.3 to 1000 deep). One that was in view and
        /// no longer is gets OnBecameInvisible.</summary>
        static void Cull()
        {
            // Unity tests a renderer's bounds against every camera that draws it; here only the
            // first enabled camera tagged MainCamera counts, and only the renderer's position is
            // tested. A large object whose centre leaves the frustum is therefore treated as gone
            // while its edge would still show.
            Camera camera = FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
            if (camera == null) return;
            Quaternion toCamera = Quaternion.Inverse(camera.transform.rotation);
            float tan = (float)Math.Tan(Math.PI / 6), aspect = (float)Screen.width / Screen.height;
            var inView = new HashSet<Renderer>();
            foreach (Renderer r in FindObjectsOfType(typeof(Renderer)).Cast<Renderer>().ToArray())
            {
                Vector3 p = toCamera * (r.transform.position - camera.transform.position);
                // Only OnBecameInvisible is ever sent here; OnBecameVisible, which Unity sends
                // when a renderer comes into view, is never called.
                if (p.z > 0.3f && p.z < 1000f && Math.Abs(p.y) < p.z * tan && Math.Abs(p.x) < p.z * tan * aspect) inView.Add(r);
                else if (_inView.Contains(r))
                    foreach (MonoBehaviour mb in r.gameObject._components.OfType<MonoBehaviour>().ToArray())
                        if (mb.enabled) Call(mb, "OnBecameInvisible", null);
            }
            _inView = inView;
        }

        public static void RunFor(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += dt) Frame(dt);
        }

        /// <summary>Runs frames until the condition holds; bounded in game time and in real time.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 10f, float dt = 1f / 60f)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            for (float t = 0; t < maxSeconds && watch.Elapsed.TotalSeconds < maxSeconds + 20; t += dt)
            {
                if (condition()) return true;
                Frame(dt);
            }
            return condition();
        }

        // ---- input ----
        public static void Press(Vector2 position) => Input.Queue(position, TouchPhase.Began);
        public static void Release() => Input.Queue(Input._position, TouchPhase.Ended);
        public static void KeyDown(KeyCode key) => Input.QueueKey(key);

        /// <summary>A touch (press, one frame, release) on the centre of a UI object.</summary>
        public static void Tap(RectTransform target)
        {
            Press(target.ScreenCenter());
            Frame();
            Release();
            Frame();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float unscaledDeltaTime { get; internal set; } = 1f / 60f;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            // deltaTime here is dt times timeScale, with no upper bound; Unity caps it at
            // Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = 1f / 60f;
            time = unscaledTime = 0;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum TouchPhase { Began, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public enum KeyCode { Escape = 27, F = 102, I = 105, J = 106 }

    public static class Input
    {
        internal static Vector2 _position;
        static bool _held;
        static TouchPhase? _pending, _current;
        static readonly HashSet<KeyCode> _pendingKeys = new HashSet<KeyCode>(), _keys = new HashSet<KeyCode>();

        internal static void Queue(Vector2 position, TouchPhase phase) { _position = position; _pending = phase; }
        internal static void QueueKey(KeyCode key) { _pendingKeys.Add(key); }
        internal static void Reset() { _held = false; _pending = _current = null; _pendingKeys.Clear(); _keys.Clear(); }

        internal static void BeginFrame()
        {
            _keys.Clear();
            _keys.UnionWith(_pendingKeys);
            _pendingKeys.Clear();
            if (_pending.HasValue)
            {
                _current = _pending;
                _held = _pending == TouchPhase.Began;
                _pending = null;
            }
            else _current = _held ? TouchPhase.Stationary : (TouchPhase?)null;
        }

        public static int touchCount => _current.HasValue ? 1 : 0;
        /// <summary>
        /// The index is ignored here, and with no touch a Canceled touch at the last position is
        /// returned; Unity only accepts an index below touchCount.
        /// </summary>
        public static Touch GetTouch(int index) => new Touch { phase = _current ?? TouchPhase.Canceled, position = _position };
        public static bool GetKeyDown(KeyCode key) => _keys.Contains(key);
        /// <summary>
        /// An unknown key name returns false here; Unity throws an ArgumentException for a key name
        /// it does not know.
        /// </summary>
        public static bool GetKeyDown(string name) => _keys.Any(k => k.ToString().ToLowerInvariant() == name);
    }
}
