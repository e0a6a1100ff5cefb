// Stand-in for the Unity player: the frame loop, the scene's object lists and the MonoBehaviour messages.
// `Player` is not Unity API; host/ and tests/ use it to run frames, set the device and deliver input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();

        // Seconds per frame; also Time.fixedDeltaTime's step for FixedUpdate.
        public static float TimeStep = 0.02f;

        // Folder of the PlayerPrefs file and Application.persistentDataPath.
        public static string DataPath = Path.Combine(AppContext.BaseDirectory, "PlayerData");

        // Folder that Resources.Load reads (layouts, text files, art names).
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static RuntimePlatform Platform = RuntimePlatform.Android;
        public static NetworkReachability InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static Vector3 Acceleration = Vector3.zero;

        // Set once Application.Quit has been called; the host ends its loop then.
        public static bool QuitRequested { get; internal set; }

        // What SceneManager.LoadScene(name) builds after it has cleared the scene.
        public static void RegisterScene(string name, Action build) { s_scenes[name] = build; }

        internal static Action SceneBuilder(string name)
        {
            Action build;
            return s_scenes.TryGetValue(name, out build) ? build : null;
        }

        public static void Step() { Lifecycle.Frame(); }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
                Lifecycle.Frame();
        }

        // A fresh, empty scene (DontDestroyOnLoad objects go too), Time and input back at zero, PlayerPrefs
        // reread from DataPath.
        public static void Reset()
        {
            foreach (var root in Lifecycle.Roots())
                Lifecycle.DestroyNow(root);
            Lifecycle.Clear();
            Time.Reset();
            Input.Reset();
            Resources.ClearCache();
            PlayerPrefs.Reload();
            QuitRequested = false;
        }

        // The app going to the background (true) or coming back (false): OnApplicationPause(bool).
        public static void Pause(bool paused) { Lifecycle.Broadcast("OnApplicationPause", paused); }

        // The key goes down in the next frame and up in the one after.
        public static void PressKey(KeyCode key) { Input.Enqueue(new Input.PointerEvent { key = key }); }

        // Pointer (one finger, also the left mouse button) at a screen position in pixels, origin bottom
        // left. Each event is seen by the next frame that has not seen one yet: Down, Move, Up queued
        // together show up as Began, Moved and Ended in three frames.
        public static void PointerDown(Vector2 screenPos) { Input.Enqueue(new Input.PointerEvent { phase = TouchPhase.Began, position = screenPos }); }
        public static void PointerMove(Vector2 screenPos) { Input.Enqueue(new Input.PointerEvent { phase = TouchPhase.Moved, position = screenPos }); }
        public static void PointerUp(Vector2 screenPos) { Input.Enqueue(new Input.PointerEvent { phase = TouchPhase.Ended, position = screenPos }); }
    }

    // The scene and the frame loop behind Player.
    static class Lifecycle
    {
        internal struct PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public float time;
        }

        struct PendingDestroy
        {
            public Object obj;
            public float time;
        }

        static readonly List<GameObject> s_roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> Invokes = new List<PendingInvoke>();
        static int s_loadingAssets;
        static string s_pendingScene;
        static AsyncOperation s_pendingSceneOp;

        // Timers due within this much of the frame's time fire in that frame (float sums drift).
        internal const float TimeEpsilon = 1e-4f;

        internal static bool LoadingAssets { get { return s_loadingAssets > 0; } }
        internal static void BeginAssets() { s_loadingAssets++; }
        internal static void EndAssets() { s_loadingAssets--; }

        internal static void AddRoot(GameObject go)
        {
            if (!go.m_isAsset && !s_roots.Exists(r => ReferenceEquals(r, go))) s_roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { s_roots.RemoveAll(r => ReferenceEquals(r, go)); }

        internal static GameObject[] Roots() { return s_roots.ToArray(); }

        internal static void Clear()
        {
            s_roots.Clear();
            s_behaviours.Clear();
            s_destroys.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            s_pendingScene = null;
            s_pendingSceneOp = null;
            AndroidJavaObject.ClearMessages();
        }

        // A copy built as an asset joins the scene and wakes up.
        internal static void AddToScene(GameObject root)
        {
            MarkInScene(root);
            AddRoot(root);
            if (root.activeInHierarchy) Activate(root);
        }

        static void MarkInScene(GameObject go)
        {
            go.m_isAsset = false;
            foreach (var child in go.m_transform.m_children) MarkInScene(child.gameObject);
        }

        internal static void ComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            var go = c.gameObject;
            if (mb == null || go.m_isAsset || !go.activeInHierarchy) return;
            Wake(mb);
            if (mb.m_enabled && !mb.m_destroyed && go.activeInHierarchy && !mb.m_enableCalled)
            {
                mb.m_enableCalled = true;
                Messages.Call(mb, Messages.Of(mb).onEnable);
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.m_isAsset || go.m_destroyed) return;
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Activate(go);
            else Deactivate(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            var mb = b as MonoBehaviour;
            if (mb == null || mb.m_destroyed || !mb.m_awoken || mb.gameObject.m_isAsset || !mb.gameObject.activeInHierarchy) return;
            if (mb.m_enabled && !mb.m_enableCalled)
            {
                mb.m_enableCalled = true;
                Messages.Call(mb, Messages.Of(mb).onEnable);
            }
            else if (!mb.m_enabled && mb.m_enableCalled)
            {
                mb.m_enableCalled = false;
                Messages.Call(mb, Messages.Of(mb).onDisable);
            }
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_awoken) return;
            mb.m_awoken = true;
            s_behaviours.Add(mb);
            Messages.Call(mb, Messages.Of(mb).awake);
        }

        static void Activate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed || !go.activeInHierarchy) continue;
                Wake(mb);
                if (mb.m_enabled && !mb.m_enableCalled && !mb.m_destroyed && go.activeInHierarchy)
                {
                    mb.m_enableCalled = true;
                    Messages.Call(mb, Messages.Of(mb).onEnable);
                }
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                if (child.gameObject.m_active && !child.m_destroyed && go.activeInHierarchy)
                    Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                StopCoroutines(mb);
                if (mb.m_enableCalled)
                {
                    mb.m_enableCalled = false;
                    Messages.Call(mb, Messages.Of(mb).onDisable);
                }
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                if (child.gameObject.m_active && !child.m_destroyed)
                    Deactivate(child.gameObject);
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in Coroutines)
                if (co.m_owner == mb) co.m_done = true;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj == null) return;
            s_destroys.Add(new PendingDestroy { obj = obj, time = Time.time + delay });
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                if (!go.m_isAsset && go.activeInHierarchy) Deactivate(go);
                SendDestroy(go);
                var t = go.m_transform;
                if (t.m_parent != null) t.m_parent.m_children.RemoveAll(x => ReferenceEquals(x, t));
                else RemoveRoot(go);
                MarkDestroyed(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    if (mb.m_enableCalled)
                    {
                        mb.m_enableCalled = false;
                        Messages.Call(mb, Messages.Of(mb).onDisable);
                    }
                    if (mb.m_awoken) Messages.Call(mb, Messages.Of(mb).onDestroy);
                }
                c.gameObject.m_components.RemoveAll(x => ReferenceEquals(x, c));
                c.m_destroyed = true;
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        static void SendDestroy(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed)
                {
                    StopCoroutines(mb);
                    Messages.Call(mb, Messages.Of(mb).onDestroy);
                }
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                SendDestroy(child.gameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_destroyed = true;
            foreach (var c in go.m_components) c.m_destroyed = true;
            foreach (var child in go.m_transform.m_children) MarkDestroyed(child.gameObject);
        }

        internal static AsyncOperation RequestScene(string name)
        {
            s_pendingScene = name;
            s_pendingSceneOp = new AsyncOperation();
            return s_pendingSceneOp;
        }

        static void LoadPendingScene()
        {
            string name = s_pendingScene;
            var op = s_pendingSceneOp;
            s_pendingScene = null;
            s_pendingSceneOp = null;
            foreach (var root in Roots())
                if (!root.m_dontDestroyOnLoad) DestroyNow(root);
            Time.LevelLoaded();
            Debug.Log("Loaded scene " + name);
            var build = Player.SceneBuilder(name);
            if (build != null) build();
            op.m_done = true;
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.m_destroyed && mb.m_enabled && mb.gameObject.activeInHierarchy;
        }

        internal static void Broadcast(string message, object value)
        {
            foreach (var mb in s_behaviours.ToArray())
                if (!mb.m_destroyed) Messages.SendWithValue(mb, message, value);
        }

        internal static void Frame()
        {
            Input.NextFrame();
            Time.Advance(Player.TimeStep);
            AndroidJavaObject.DeliverMessages();

            MonoBehaviour[] all = s_behaviours.ToArray();
            foreach (var mb in all)
            {
                if (mb.m_started || !Runs(mb)) continue;
                mb.m_started = true;
                Messages.Call(mb, Messages.Of(mb).start);
            }

            // The fixed step is the frame step, so FixedUpdate runs once a frame.
            foreach (var mb in all)
                if (mb.m_started && Runs(mb)) Messages.Call(mb, Messages.Of(mb).fixedUpdate);

            foreach (var mb in all)
                if (mb.m_started && Runs(mb)) Messages.Call(mb, Messages.Of(mb).update);

            RunInvokes();
            RunCoroutines(false);

            foreach (var mb in s_behaviours.ToArray())
                if (mb.m_started && Runs(mb)) Messages.Call(mb, Messages.Of(mb).lateUpdate);

            // Cameras "render": scripts beside an enabled Camera get OnPostRender.
            foreach (var mb in s_behaviours.ToArray())
            {
                if (!mb.m_started || !Runs(mb)) continue;
                var set = Messages.Of(mb);
                if (set.onPostRender == null) continue;
                var cam = mb.GetComponent<Camera>();
                if (cam != null && cam.enabled) Messages.Call(mb, set.onPostRender);
            }

            Event.s_current = new Event { type = EventType.Repaint };
            foreach (var mb in s_behaviours.ToArray())
                if (mb.m_started && Runs(mb)) Messages.Call(mb, Messages.Of(mb).onGUI);
            Event.s_current = null;

            RunCoroutines(true);
            RunDestroys();
            if (s_pendingScene != null) LoadPendingScene();

            s_behaviours.RemoveAll(mb => mb.m_destroyed);
            Coroutines.RemoveAll(co => co.m_done);
        }

        static void RunInvokes()
        {
            float now = Time.time + TimeEpsilon;
            var due = Invokes.FindAll(i => i.time <= now);
            Invokes.RemoveAll(i => i.time <= now);
            foreach (var inv in due)
            {
                if (inv.target == null) continue;
                if (!Messages.SendWithValue(inv.target, inv.method, null))
                    Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called.");
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in Coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (co.m_owner.m_destroyed || !co.m_owner.gameObject.activeInHierarchy)
                {
                    co.m_done = true;
                    continue;
                }
                if (co.Ready(endOfFrame)) co.Advance();
            }
        }

        static void RunDestroys()
        {
            float now = Time.time + TimeEpsilon;
            var due = s_destroys.FindAll(d => d.time <= now);
            s_destroys.RemoveAll(d => d.time <= now);
            foreach (var d in due)
                DestroyNow(d.obj);
        }
    }

    // Finds and calls the message methods (private ones too) that Unity calls by name.
    static class Messages
    {
        internal sealed class Set
        {
            public MethodInfo awake, onEnable, start, update, lateUpdate, fixedUpdate, onDisable, onDestroy, onGUI, onPostRender;
        }

        static readonly Dictionary<Type, Set> s_sets = new Dictionary<Type, Set>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_byName = new Dictionary<(Type, string), MethodInfo[]>();

        internal static Set Of(MonoBehaviour mb)
        {
            Type t = mb.GetType();
            Set set;
            if (!s_sets.TryGetValue(t, out set))
            {
                set = new Set
                {
                    awake = Find(t, "Awake"), onEnable = Find(t, "OnEnable"), start = Find(t, "Start"),
                    update = Find(t, "Update"), lateUpdate = Find(t, "LateUpdate"), fixedUpdate = Find(t, "FixedUpdate"),
                    onDisable = Find(t, "OnDisable"), onDestroy = Find(t, "OnDestroy"), onGUI = Find(t, "OnGUI"), onPostRender = Find(t, "OnPostRender"),
                };
                s_sets[t] = set;
            }
            return set;
        }

        static MethodInfo Find(Type t, string name)
        {
            foreach (var m in Named(t, name))
                if (m.GetParameters().Length == 0) return m;
            return null;
        }

        // Methods of that name, most derived first, with none or one parameter.
        static MethodInfo[] Named(Type t, string name)
        {
            MethodInfo[] found;
            if (s_byName.TryGetValue((t, name), out found)) return found;
            var list = new List<MethodInfo>();
            for (Type type = t; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
            found = list.ToArray();
            s_byName[(t, name)] = found;
            return found;
        }

        internal static void Call(MonoBehaviour mb, MethodInfo m, object[] args = null)
        {
            if (m == null) return;
            try
            {
                if (m.Invoke(mb, args) is IEnumerator routine && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
                    mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
        }

        // Calls name(value) or name() on the behaviour; false if it has no such method.
        internal static bool SendWithValue(MonoBehaviour mb, string name, object value)
        {
            MethodInfo[] methods = Named(mb.GetType(), name);
            foreach (var m in methods)
            {
                var ps = m.GetParameters();
                if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                {
                    Call(mb, m, new[] { value });
                    return true;
                }
            }
            foreach (var m in methods)
            {
                if (m.GetParameters().Length == 0)
                {
                    Call(mb, m);
                    return true;
                }
            }
            return false;
        }
    }
}
