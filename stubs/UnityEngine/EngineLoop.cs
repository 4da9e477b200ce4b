// Stand-in for the Unity engine: the player loop. Calls Awake/OnEnable/Start/FixedUpdate/Update/
// LateUpdate/OnDisable/OnDestroy by name, runs coroutines, destroys objects at the end of the frame
// and loads scenes through a builder that the host sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The frame driver. The host (and tests) call RunFrame/RunFrames; scenes are built by SceneBuilder,
    /// which gets the scene name and creates the scene's objects. Build defers Awake/OnEnable until the
    /// objects it creates are wired, as the engine does when it loads a scene.
    /// </summary>
    public static partial class EngineLoop
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> s_pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<GameObject> s_touched = new List<GameObject>();
        private static readonly List<AsyncOperation> s_sceneOps = new List<AsyncOperation>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static string s_pendingScene;
        private static int s_buildDepth;
        private static int s_tick;
        private static float s_fixedTime;

        /// <summary>Builds the objects of the named scene; set by the host.</summary>
        public static Action<string> SceneBuilder { get; set; }

        public static string LoadedSceneName { get; private set; }

        /// <summary>Folder of the text assets that Resources.Load reads.</summary>
        public static string ResourcesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The live GameObjects, in creation order.</summary>
        public static GameObject[] Objects
        {
            get { return s_objects.FindAll(go => !go.m_destroyed).ToArray(); }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
                RunFrame();
        }

        public static void RunFrame()
        {
            Time.Advance();
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_started && CanRun(mb))
                {
                    mb.m_started = true;
                    SendMessageByName(mb, "Start");
                }
            }
            if (Time.fixedDeltaTime > 0f)
            {
                Time.s_inFixedUpdate = true;
                try
                {
                    while (s_fixedTime + Time.fixedDeltaTime <= Time.s_time)
                    {
                        s_fixedTime += Time.fixedDeltaTime;
                        CallAll("FixedUpdate");
                    }
                }
                finally
                {
                    Time.s_inFixedUpdate = false;
                }
            }
            CallAll("Update");
            ResumeCoroutines(false);
            CallAll("LateUpdate");
            ResumeCoroutines(true);
            // Here destruction comes after the end-of-frame coroutines. In Unity, objects are
            // destroyed before rendering, and so before WaitForEndOfFrame resumes.
            ProcessDestroys();
            if (s_pendingScene != null)
            {
                string scene = s_pendingScene;
                s_pendingScene = null;
                LoadScene(scene);
                foreach (AsyncOperation op in s_sceneOps)
                    op.m_done = true;
                s_sceneOps.Clear();
                ProcessDestroys();
            }
        }

        /// <summary>Destroys every object that is not kept with DontDestroyOnLoad, then builds the named scene.</summary>
        public static void LoadScene(string sceneName)
        {
            ProcessDestroys();
            DeactivateRoots(false);
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.m_destroyed && ReferenceEquals(go.m_transform.m_parent, null) && !go.m_dontDestroyOnLoad)
                    DestroyNow(go);
            }
            LoadedSceneName = sceneName;
            Time.s_timeSinceLevelLoad = 0f;
            if (SceneBuilder == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no scene builder is set.");
                return;
            }
            Build(delegate() { SceneBuilder(sceneName); });
        }

        /// <summary>
        /// As in Unity, every object of the scene is disabled before any is destroyed; with
        /// includeKept, also those kept with DontDestroyOnLoad.
        /// </summary>
        private static void DeactivateRoots(bool includeKept)
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.m_destroyed && ReferenceEquals(go.m_transform.m_parent, null) && (includeKept || !go.m_dontDestroyOnLoad) && go.activeInHierarchy)
                    Deactivate(go);
            }
        }

        /// <summary>
        /// Runs build; Awake and OnEnable of the objects and components it creates follow when it
        /// returns, so fields can be wired first, as in a loaded scene.
        /// </summary>
        public static void Build(Action build)
        {
            s_buildDepth++;
            try
            {
                build();
            }
            finally
            {
                s_buildDepth--;
            }
            if (s_buildDepth > 0)
                return;
            GameObject[] touched = s_touched.ToArray();
            s_touched.Clear();
            foreach (GameObject go in touched)
            {
                if (!go.m_destroyed && go.activeInHierarchy)
                    Activate(go);
            }
        }

        /// <summary>Destroys all objects and clears the clock, coroutines, scene hook and PlayerPrefs cache.</summary>
        public static void Reset()
        {
            s_pendingScene = null;
            s_sceneOps.Clear();
            s_buildDepth = 0;
            s_touched.Clear();
            DeactivateRoots(true);
            for (int pass = 0; pass < 3 && s_objects.Count > 0; pass++)
            {
                foreach (GameObject go in s_objects.ToArray())
                {
                    if (!go.m_destroyed && ReferenceEquals(go.m_transform.m_parent, null))
                        DestroyNow(go);
                }
                ProcessDestroys();
            }
            foreach (GameObject go in s_objects)
                go.m_destroyed = true;
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_pendingDestroy.Clear();
            s_tick = 0;
            s_fixedTime = 0f;
            Time.ResetClock();
            // Reseeds with a fixed value, so every reset gives the same random sequence. Unity
            // starts each run with a seed that differs from run to run.
            Random.InitState(0);
            PlayerPrefs.ClearCache();
            SceneBuilder = null;
            LoadedSceneName = null;
        }

        internal static AsyncOperation RequestSceneLoad(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            s_pendingScene = sceneName;
            s_sceneOps.Add(op);
            return op;
        }

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
            if (s_buildDepth > 0)
                s_touched.Add(go);
        }

        private static bool CanRun(MonoBehaviour mb)
        {
            return !mb.m_destroyed && mb.m_awoken && mb.m_enabled && mb.m_gameObject.activeInHierarchy;
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.m_started && CanRun(mb))
                    SendMessageByName(mb, message);
            }
        }

        // ---- activation ----

        internal static void OnComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || !c.m_gameObject.activeInHierarchy)
                return;
            if (s_buildDepth > 0)
                s_touched.Add(c.m_gameObject);
            else
                ActivateBehaviour(mb);
        }

        internal static void OnActiveChanged(GameObject go, bool active)
        {
            if (!active)
                Deactivate(go);
            else if (s_buildDepth > 0)
                s_touched.Add(go);
            else
                Activate(go);
        }

        internal static void OnEnabledChanged(MonoBehaviour mb, bool enabled)
        {
            if (!enabled)
            {
                if (mb.m_onEnableSent)
                {
                    mb.m_onEnableSent = false;
                    SendMessageByName(mb, "OnDisable");
                }
            }
            else if (s_buildDepth > 0)
            {
                s_touched.Add(mb.m_gameObject);
            }
            else
            {
                ActivateBehaviour(mb);
            }
        }

        private static void ActivateBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                SendMessageByName(mb, "Awake");
            }
            if (mb.m_enabled && !mb.m_onEnableSent && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
            {
                mb.m_onEnableSent = true;
                SendMessageByName(mb, "OnEnable");
            }
        }

        private static void Activate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy)
                    return;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_destroyed)
                    ActivateBehaviour(mb);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                if (child.m_gameObject.m_activeSelf && !child.m_gameObject.m_destroyed && go.activeInHierarchy)
                    Activate(child.m_gameObject);
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed)
                    continue;
                if (mb.m_onEnableSent)
                {
                    mb.m_onEnableSent = false;
                    SendMessageByName(mb, "OnDisable");
                }
                StopCoroutines(mb, null);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                if (child.m_gameObject.m_activeSelf)
                    Deactivate(child.m_gameObject);
            }
        }

        // ---- destruction ----

        internal static void ProcessDestroys()
        {
            while (s_pendingDestroy.Count > 0)
            {
                Object[] pending = s_pendingDestroy.ToArray();
                s_pendingDestroy.Clear();
                foreach (Object o in pending)
                    DestroyNow(o);
            }
            s_behaviours.RemoveAll(mb => mb.m_destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed)
                return;
            obj.m_destroyPending = false;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component)
            {
                Component c = (Component)obj;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    if (mb.m_onEnableSent)
                    {
                        mb.m_onEnableSent = false;
                        SendMessageByName(mb, "OnDisable");
                    }
                    if (mb.m_awoken)
                        SendMessageByName(mb, "OnDestroy");
                    StopCoroutines(mb, null);
                }
                c.m_destroyed = true;
                c.m_gameObject.m_components.Remove(c);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy)
                Deactivate(go);
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_awoken && !mb.m_destroyed)
                        SendMessageByName(mb, "OnDestroy");
                }
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_components)
                {
                    if (c is MonoBehaviour)
                        StopCoroutines((MonoBehaviour)c, null);
                    c.m_destroyed = true;
                }
                g.m_destroyed = true;
                s_objects.Remove(g);
            }
            go.m_transform.SetParentRaw(null);
        }

        private static void CollectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.m_transform.m_children)
                CollectTree(child.m_gameObject, tree);
        }

        // ---- messages ----

        /// <summary>Finds an instance method declared on the type or its bases (most derived first).</summary>
        internal static MethodInfo FindMethod(Type type, string name, bool allowOneParameter)
        {
            Dictionary<string, MethodInfo> byName;
            if (!s_methods.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                s_methods[type] = byName;
            }
            string key = allowOneParameter ? name + "/1" : name;
            MethodInfo found;
            if (byName.TryGetValue(key, out found))
                return found;
            found = null;
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                        continue;
                    int count = m.GetParameters().Length;
                    if (count == 0)
                    {
                        found = m;
                        break;
                    }
                    if (count == 1 && allowOneParameter && found == null)
                        found = m;
                }
            }
            byName[key] = found;
            return found;
        }

        internal static object Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Calls a parameterless engine message (Awake, Update, ...) if the object declares it.</summary>
        internal static void SendMessageByName(Object target, string message)
        {
            MethodInfo m = FindMethod(target.GetType(), message, false);
            if (m == null)
                return;
            object result = Invoke(m, target, null);
            IEnumerator routine = result as IEnumerator;
            if (routine != null && message == "Start" && target is MonoBehaviour)
                StartCoroutine((MonoBehaviour)target, routine, null);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
                throw new ArgumentNullException("routine");
            if (owner.m_destroyed || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.m_owner = owner;
            c.m_routine = routine;
            c.m_methodName = methodName;
            s_coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (ReferenceEquals(c.m_owner, owner) && (methodName == null || c.m_methodName == methodName))
                {
                    c.m_done = true;
                    s_coroutines.Remove(c);
                }
            }
        }

        private static void Step(Coroutine c)
        {
            if (c.m_done)
                return;
            c.m_waitFor = null;
            bool more;
            try
            {
                more = c.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.m_done)
                return;
            if (!more)
            {
                c.m_done = true;
                s_coroutines.Remove(c);
                foreach (Coroutine waiter in c.m_waiters.ToArray())
                {
                    if (ReferenceEquals(waiter.m_waitFor, c))
                        Step(waiter);
                }
                return;
            }
            object y = c.m_routine.Current;
            c.m_yieldFrame = Time.s_frameCount;
            c.m_yieldTick = s_tick;
            WaitForSeconds seconds = y as WaitForSeconds;
            if (seconds != null)
                c.m_resumeTime = Time.s_time + seconds.m_seconds;
            IEnumerator nestedRoutine = y as IEnumerator;
            if (nestedRoutine != null && !(y is CustomYieldInstruction))
                y = StartCoroutine(c.m_owner, nestedRoutine, null);
            Coroutine nested = y as Coroutine;
            if (nested != null && !nested.m_done)
                nested.m_waiters.Add(c);
            c.m_waitFor = y;
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            s_tick++;
            int tick = s_tick;
            int frame = Time.s_frameCount;
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done)
                    continue;
                object w = c.m_waitFor;
                bool earlierFrame = c.m_yieldFrame < frame;
                bool ready;
                if (w is WaitForEndOfFrame)
                    ready = endOfFrame && c.m_yieldTick < tick;
                else if (endOfFrame)
                    ready = false;
                else if (w is Coroutine)
                    ready = ((Coroutine)w).m_done && earlierFrame;
                else if (w is WaitForSeconds)
                    ready = earlierFrame && Time.s_time >= c.m_resumeTime;
                else if (w is AsyncOperation)
                    ready = earlierFrame && ((AsyncOperation)w).m_done;
                else if (w is CustomYieldInstruction)
                    ready = earlierFrame && !((CustomYieldInstruction)w).keepWaiting;
                else
                    ready = earlierFrame;
                if (ready)
                    Step(c);
            }
        }
    }
}
