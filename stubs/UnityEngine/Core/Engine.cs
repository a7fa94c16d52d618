// Stand-in for the Unity player loop. Not a Unity type: the start (Player) and the tests drive the game with it.
// One Frame() runs: scheduled work (scene loads), Start, Update, coroutines, LateUpdate, end-of-frame coroutines, destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly List<Action> nextFrame = new List<Action>();
        private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        // Exceptions thrown by messages and coroutines: logged, as Unity does, and kept here for tests.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static bool QuitRequested { get; internal set; }

        // The scene objects: prefabs are left out.
        internal static List<GameObject> GameObjects
        {
            get { return gameObjects.FindAll(go => !go.IsAsset); }
        }

        // For the start: makes a built object a prefab, an asset that Instantiate copies. It stays across scene loads,
        // gets no messages, and lookups inside it (GetComponentsInChildren) see it as active.
        public static void MakePrefab(GameObject root)
        {
            root.asset = true;
            root.dontDestroyOnLoad = true;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            Time.Advance();
            List<Action> work = new List<Action>(nextFrame);
            nextFrame.Clear();
            foreach (Action a in work)
            {
                a();
            }
            List<MonoBehaviour> snapshot = new List<MonoBehaviour>(behaviours);
            foreach (MonoBehaviour mb in snapshot)
            {
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    mb.started = true;
                    object result = SendMessage(mb, "Start");
                    if (result is IEnumerator routine)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
            Physics.SimulateTriggers();
            // Only Update and LateUpdate are sent in this loop, so a behaviour's FixedUpdate never
            // runs here, unlike Unity, which calls FixedUpdate on its fixed timestep before
            // Update.
            callAll(snapshot, "Update");
            stepCoroutines(false);
            callAll(snapshot, "LateUpdate");
            processDestroy();
            stepCoroutines(true);
            processDestroy();
            Input.EndFrame();
        }

        // Runs an action at the start of the next frame.
        public static void Schedule(Action action)
        {
            nextFrame.Add(action);
        }

        // Sends OnApplicationPause(paused) to every active behaviour, as the player does on suspend and resume.
        public static void SetPaused(bool paused)
        {
            foreach (MonoBehaviour mb in new List<MonoBehaviour>(behaviours))
            {
                if (mb.isActiveAndEnabled && !mb.destroyed)
                {
                    SendMessage(mb, "OnApplicationPause", paused);
                }
            }
        }

        // Drops every object, coroutine and scene, so that a test starts from nothing.
        public static void Reset()
        {
            foreach (GameObject go in gameObjects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            nextFrame.Clear();
            Exceptions.Clear();
            QuitRequested = false;
            Time.Reset();
            Physics.ResetContacts();
            SceneManagement.SceneManager.Reset();
        }

        private static void callAll(List<MonoBehaviour> snapshot, string message)
        {
            foreach (MonoBehaviour mb in snapshot)
            {
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    SendMessage(mb, message);
                }
            }
        }

        private static void stepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in new List<Coroutine>(coroutines))
            {
                if (co.done || co.endOfFrame != endOfFrame || !co.Ready)
                {
                    continue;
                }
                if (!endOfFrame && co.lastStepFrame == Time.frameCount)
                {
                    continue;
                }
                co.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (ReferenceEquals(co.owner, owner))
                {
                    co.done = true;
                }
            }
        }

        internal static void ReportException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // Calls the named parameterless (or matching) method of the object's class or its bases, public or not.
        public static object SendMessage(object target, string method, params object[] args)
        {
            MethodInfo mi = findMethod(target.GetType(), method, args.Length);
            if (mi == null)
            {
                return null;
            }
            try
            {
                return mi.Invoke(target, args);
            }
            catch (Exception e)
            {
                ReportException(e);
                return null;
            }
        }

        private static MethodInfo findMethod(Type type, string method, int argCount)
        {
            string key = type.FullName + ":" + method + ":" + argCount;
            if (methodCache.TryGetValue(key, out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == method && mi.GetParameters().Length == argCount && !mi.IsAbstract)
                    {
                        found = mi;
                        break;
                    }
                }
            }
            methodCache[key] = found;
            return found;
        }

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static Component CreateComponent(GameObject go, Type type, Transform replacing = null)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(c);
            c.owner = go;
            if (replacing != null)
            {
                go.components[go.components.IndexOf(replacing)] = c;
            }
            else
            {
                go.components.Add(c);
            }
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
            }
            return c;
        }

        internal static void ComponentAdded(Component c)
        {
            if (!c.gameObject.activeInHierarchy || c.gameObject.IsAsset)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                awake(mb);
            }
            if (c is Behaviour b && b.enabled && !b.destroyed)
            {
                SendMessage(b, "OnEnable");
            }
        }

        private static void awake(MonoBehaviour mb)
        {
            mb.awoken = true;
            SendMessage(mb, "Awake");
        }

        // Sends Awake/OnEnable or OnDisable to the subtree whose activeInHierarchy changed.
        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool nowActive = go.activeInHierarchy;
            if (nowActive == wasActive || go.IsAsset)
            {
                return;
            }
            List<GameObject> affected = new List<GameObject>();
            collectActiveSubtree(go, affected);
            foreach (GameObject g in affected)
            {
                foreach (Component c in new List<Component>(g.components))
                {
                    if (!(c is Behaviour b) || b.destroyed)
                    {
                        continue;
                    }
                    MonoBehaviour mb = b as MonoBehaviour;
                    if (nowActive)
                    {
                        if (mb != null && !mb.awoken)
                        {
                            awake(mb);
                        }
                        if (b.enabled && !b.destroyed)
                        {
                            SendMessage(b, "OnEnable");
                        }
                    }
                    else
                    {
                        if (mb != null)
                        {
                            StopCoroutines(mb);
                        }
                        if ((mb == null || mb.awoken) && b.enabled)
                        {
                            SendMessage(b, "OnDisable");
                        }
                    }
                }
            }
        }

        private static void collectActiveSubtree(GameObject go, List<GameObject> into)
        {
            if (!go.activeSelf)
            {
                return;
            }
            into.Add(go);
            foreach (Transform child in new List<Transform>(go.transform.children))
            {
                collectActiveSubtree(child.gameObject, into);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb && !mb.awoken) && b.gameObject.activeInHierarchy && !b.gameObject.IsAsset)
            {
                SendMessage(b, b.enabled ? "OnEnable" : "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void processDestroy()
        {
            List<KeyValuePair<Object, float>> due = pendingDestroy.FindAll(p => p.Value <= Time.time);
            pendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (KeyValuePair<Object, float> p in due)
            {
                DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> subtree = new List<GameObject>();
                collectSubtree(go, subtree);
                bool active = go.activeInHierarchy;
                foreach (GameObject g in subtree)
                {
                    foreach (Component c in new List<Component>(g.components))
                    {
                        if (c is MonoBehaviour mb && active && g.activeInHierarchy && mb.awoken && mb.enabled && !mb.destroyed)
                        {
                            SendMessage(mb, "OnDisable");
                        }
                    }
                }
                foreach (GameObject g in subtree)
                {
                    foreach (Component c in new List<Component>(g.components))
                    {
                        destroyComponent(c);
                    }
                    g.destroyed = true;
                    gameObjects.Remove(g);
                }
                Transform parent = go.transform.parentTransform;
                if (parent != null)
                {
                    parent.children.Remove(go.transform);
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled && mb.awoken)
                {
                    SendMessage(mb, "OnDisable");
                }
                destroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                // Other objects, such as a ScriptableObject, get OnDestroy but no OnDisable in
                // this stub, while Unity sends a ScriptableObject OnDisable before OnDestroy when
                // it is destroyed.
                SendMessage(obj, "OnDestroy");
                obj.destroyed = true;
            }
        }

        private static void destroyComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                if (mb.awoken)
                {
                    SendMessage(mb, "OnDestroy");
                }
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        private static void collectSubtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in new List<Transform>(go.transform.children))
            {
                collectSubtree(child.gameObject, into);
            }
        }

        // Destroys at once every object that does not live in the given scene or in DontDestroyOnLoad.
        internal static void UnloadScene(string sceneName)
        {
            foreach (GameObject go in new List<GameObject>(gameObjects))
            {
                if (go != null && go.transform.parentTransform == null && !go.dontDestroyOnLoad && go.sceneName == sceneName)
                {
                    DestroyNow(go);
                }
            }
        }

        // Awake and OnEnable for a freshly built, unawoken subtree (Instantiate).
        internal static void ActivateNew(GameObject root)
        {
            if (root.activeInHierarchy)
            {
                ActivationChanged(root, false);
            }
        }
    }
}
