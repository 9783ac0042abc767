// Stand-in for the Unity engine's player loop: script messages (Awake, OnEnable, Start, Update,
// OnDisable, called by name as Unity does), coroutines, end-of-frame Destroy and scene loads.
// The host (player/ or a test) builds scenes through SceneBuilder and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace EngineHost
{
    public static class Engine
    {
        private static readonly List<GameObject> all = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<UnityEngine.Object> toDestroy = new List<UnityEngine.Object>();
        private static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        private static List<MonoBehaviour> deferredAwake;
        private static string sceneToLoad;

        /// <summary>Builds the named scene's objects; set by the host.</summary>
        public static Action<string> SceneBuilder = name => { };

        /// <summary>What changed on screen, in words: a scene, a text, a popup, a sound, a log line.</summary>
        public static event Action<string> Changed;

        public static string ActiveScene { get; private set; } = "";
        public static int PendingRequests;
        public static bool QuitRequested;

        public static IEnumerable<GameObject> Live => all.Where(g => !g.destroyed).ToList();

        internal static void Register(GameObject go) => all.Add(go);

        internal static void Unregister(GameObject go) => all.Remove(go);

        public static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            return path;
        }

        public static void Report(string what) => Changed?.Invoke(what);

        internal static void Report(string kind, GameObject go, string value)
        {
            if (Changed != null && go != null) Changed(kind + " " + PathOf(go) + ": " + value);
        }

        /// <summary>Creates a scene's objects with their Awake held back until the fields are filled.</summary>
        public static void BeginLoad() => deferredAwake = new List<MonoBehaviour>();

        public static void EndLoad()
        {
            var list = deferredAwake;
            deferredAwake = null;
            foreach (var behaviour in list) Awaken(behaviour);
        }

        internal static void Awaken(MonoBehaviour behaviour)
        {
            if (deferredAwake != null) { deferredAwake.Add(behaviour); return; }
            if (behaviour.awoken || !behaviour.gameObject.activeInHierarchy) return;
            behaviour.awoken = true;
            Call(behaviour, "Awake");
            if (behaviour.gameObject.destroyed) return;
            // OnEnable is called even when the behaviour's enabled flag is off; Unity calls it
            // only for enabled scripts.
            Call(behaviour, "OnEnable");
            toStart.Add(behaviour);
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            // On activation and deactivation, OnEnable and OnDisable go to every script here,
            // enabled or not; Unity calls them only for enabled scripts.
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (active && !behaviour.awoken) Awaken(behaviour);
                else if (active) Call(behaviour, "OnEnable");
                else { Call(behaviour, "OnDisable"); StopCoroutines(behaviour); }
            }
            foreach (Transform child in go.transform.Children.ToList())
            {
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, active);
            }
        }

        /// <summary>Calls a script message by name, private or public; an IEnumerator one runs as a coroutine.</summary>
        private static void Call(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = null;
            for (Type t = behaviour.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            if (method == null) return;
            try
            {
                object result = method.Invoke(behaviour, null);
                // Any message that returns an IEnumerator starts a coroutine here, Awake and
                // OnEnable included; Unity does this for Start but not for Awake, OnEnable or
                // Update.
                if (result is IEnumerator routine) StartCoroutine(behaviour, routine);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        public static void LogException(Exception e) => Report("log exception: " + e.GetType().Name + ": " + e.Message + " " + FirstFrame(e));

        private static string FirstFrame(Exception e)
        {
            string line = e.StackTrace?.Split('\n').FirstOrDefault(l => l.Contains(" in ")) ?? "";
            return line.Trim();
        }

        public static void ScheduleDestroy(UnityEngine.Object obj)
        {
            if (!toDestroy.Contains(obj)) toDestroy.Add(obj);
        }

        public static void LoadScene(string name) => sceneToLoad = name;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner)) c.done = true;
        }

        private static bool Waiting(Coroutine c)
        {
            switch (c.waitingOn)
            {
                case WaitForSeconds wait: return UnityEngine.Time.time < wait.until;
                case AsyncOperation operation: return !operation.isDone;
                case Coroutine other: return !other.done;
                // Any other yielded value resumes on the next Step. In Unity, WaitForEndOfFrame
                // instead resumes at the end of the same frame.
                default: return false;
            }
        }

        private static void Advance(Coroutine c)
        {
            c.waitingOn = null;
            while (!c.done && c.stack.Count > 0)
            {
                if (c.owner.gameObject.destroyed) { c.done = true; break; }
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    c.done = true;
                    break;
                }
                if (!more) { c.stack.Pop(); continue; }
                object yielded = top.Current;
                if (yielded is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (yielded is WaitForSeconds wait) wait.until = UnityEngine.Time.time + wait.seconds;
                c.waitingOn = yielded ?? Frame.Next;
                return;
            }
            c.done = true;
        }

        private sealed class Frame { public static readonly Frame Next = new Frame(); }

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Step(float deltaTime)
        {
            UnityEngine.Time.deltaTime = deltaTime;
            UnityEngine.Time.time += deltaTime;

            foreach (var behaviour in toStart.ToList())
            {
                toStart.Remove(behaviour);
                // Start runs without checking enabled; Unity delays Start until a disabled script
                // is enabled.
                if (!behaviour.gameObject.destroyed && !behaviour.started && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }

            foreach (var behaviour in Live.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                if (behaviour.started && behaviour.enabled && behaviour.gameObject.activeInHierarchy && !behaviour.gameObject.destroyed)
                {
                    Call(behaviour, "Update");
                }
            }

            foreach (var c in coroutines.ToList())
            {
                if (!c.done && !Waiting(c)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);

            UnityMainThreadDispatcher.RunQueued();
            EndOfFrame();
        }

        private static void EndOfFrame()
        {
            foreach (var obj in toDestroy.ToList())
            {
                if (obj is GameObject go) DestroyTree(go);
                else if (obj is Component component) { component.destroyed = true; component.gameObject.components.Remove(component); }
            }
            toDestroy.Clear();

            if (sceneToLoad != null)
            {
                string name = sceneToLoad;
                sceneToLoad = null;
                foreach (var go in Live.Where(g => g.transform.parent == null && !g.keptOnLoad).ToList()) DestroyTree(go);
                ActiveScene = name;
                Report("scene " + name);
                SceneBuilder(name);
            }
            all.RemoveAll(g => g.destroyed);
        }

        private static void DestroyTree(GameObject go)
        {
            if (go.destroyed) return;
            if (go.activeInHierarchy)
            {
                // Only OnDisable is called on destruction; Unity also calls OnDestroy on scripts
                // that were awoken.
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().Where(b => b.awoken).ToList()) Call(behaviour, "OnDisable");
            }
            go.transform.parent?.children.Remove(go.transform);
            foreach (Transform child in go.transform.children.ToList()) DestroyTree(child.gameObject);
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
            foreach (var c in coroutines.Where(c => c.owner.gameObject == (object)go)) c.done = true;
        }

        /// <summary>Forgets every object, coroutine and pending load, for a fresh start in tests.</summary>
        public static void Reset()
        {
            foreach (var go in all) go.destroyed = true;
            all.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            toStart.Clear();
            sceneToLoad = null;
            ActiveScene = "";
            QuitRequested = false;
            UnityEngine.Time.time = 0;
            UnityMainThreadDispatcher.Clear();
        }
    }
}
