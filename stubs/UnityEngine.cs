// Stand-in for the Unity engine, the host of this launcher, which is not here: the members that the
// launcher's code calls, and Unity's part in running scripts on one frame loop (Awake, Start, Update,
// coroutines, awaits). Nothing is drawn: a text's new value and a shown or hidden object are printed.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Clones the object with its children; the clones' references into the original point at the clones.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var clones = new Dictionary<Object, Object>();
            Clone((original as Component)?.gameObject ?? original as GameObject, parent, clones);
            foreach (var component in clones.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object value && clones.TryGetValue(value, out var clone))
                        {
                            field.SetValue(component, clone);
                        }
                    }
                }
            }
            return (T)clones[original];
        }

        private static void Clone(GameObject original, Transform parent, Dictionary<Object, Object> clones)
        {
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            copy.transform.SetParent(parent);
            clones[original] = copy;
            clones[original.transform] = copy.transform;
            foreach (var component in original.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                clones[component] = clone;
            }
            foreach (var child in original.transform.children)
            {
                Clone(child.gameObject, copy.transform, clones);
            }
        }

        /// <summary>
        /// Detaches the object at once, so childCount drops immediately; Unity destroys it only at
        /// the end of the current frame.
        /// </summary>
        public static void Destroy(GameObject obj) => obj.transform.siblings.Remove(obj.transform);

        /// <summary>
        /// Also finds components on inactive objects, unlike Unity's FindObjectOfType, which skips
        /// inactive ones by default.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object => Engine.Components().OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            transform.SetParent(null);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf != value)
            {
                Debug.Log("[" + name + "] " + (value ? "shown" : "hidden"));
            }
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        internal List<Transform> siblings => parent != null ? parent.children : Engine.roots;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            siblings.Remove(this);
            parent = newParent;
            siblings.Add(this);
        }

        public void SetAsLastSibling() => SetParent(parent);

        // Nothing is drawn here, so there is nothing to turn.
        public void Rotate(Vector3 eulers) { }
    }

    public class MonoBehaviour : Component
    {
        internal void Call(string method)
        {
            var found = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            Engine.Try(() => found?.Invoke(this, null));
        }

        /// <summary>
        /// Returns nothing here; Unity's StartCoroutine returns the Coroutine it started, which can
        /// be stopped later.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Step(routine);
    }

    // The player's frame loop, which Unity runs and the host project calls.
    public static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        private static readonly List<(IEnumerator routine, YieldInstruction wait)> routines = new List<(IEnumerator, YieldInstruction)>();
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>(), started = new HashSet<MonoBehaviour>();

        public static bool quitting { get; internal set; }

        // Empties the scene and makes this thread the player's main thread, where awaits come back.
        public static void NewScene()
        {
            roots.Clear();
            routines.Clear();
            posted.Clear();
            awoken.Clear();
            started.Clear();
            quitting = false;
            SynchronizationContext.SetSynchronizationContext(new MainThread());
        }

        // Runs frames until done() holds, Application.Quit is called or the time is up; answers done().
        public static bool Run(Func<bool> done, double seconds)
        {
            var end = clock.Elapsed.TotalSeconds + seconds;
            while (!done() && !quitting && clock.Elapsed.TotalSeconds < end)
            {
                Thread.Sleep(10);
                Frame();
            }
            return done();
        }

        private static void Frame()
        {
            var now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = now - Time.time;
            Time.time = now;
            var behaviours = Components().OfType<MonoBehaviour>().Where(b => b.gameObject.activeInHierarchy).ToList();
            // Awake runs here on the first frame the object is active in the hierarchy, not during
            // AddComponent as in Unity, so fields set right after AddComponent are already in
            // place when Awake runs.
            foreach (var behaviour in behaviours.Where(awoken.Add))
            {
                behaviour.Call("Awake");
            }
            foreach (var behaviour in behaviours.Where(started.Add))
            {
                behaviour.Call("Start");
            }
            foreach (var behaviour in behaviours)
            {
                behaviour.Call("Update");
            }
            foreach (var waiting in routines.Where(r => r.wait == null || r.wait.done()).ToList())
            {
                routines.Remove(waiting);
                Step(waiting.routine);
            }
            while (posted.TryDequeue(out var work))
            {
                Try(work);
            }
        }

        internal static IEnumerable<Component> Components() => roots.SelectMany(Components).ToList();

        private static IEnumerable<Component> Components(Transform transform) => transform.gameObject.components.Concat(transform.children.SelectMany(Components));

        internal static void Step(IEnumerator routine)
        {
            Try(() =>
            {
                if (routine.MoveNext())
                {
                    routines.Add((routine, routine.Current as YieldInstruction));
                }
            });
        }

        internal static void Try(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                Debug.LogError(e.GetBaseException());
            }
        }

        private class MainThread : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue(() => callback(state));
        }
    }

    public class YieldInstruction
    {
        internal Func<bool> done;
    }

    public class AsyncOperation : YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds)
        {
            var end = Time.time + seconds;
            done = () => Time.time >= end;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        internal static float time;
    }

    public enum RuntimePlatform { LinuxPlayer, WindowsEditor }

    public static class Application
    {
        public static string dataPath;
        public static string productName;
        public static string version;
        public static bool isEditor;
        public static RuntimePlatform platform;

        /// <summary>
        /// Only prints the address, which the tests look for; Unity opens the URL or file with the
        /// system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

        /// <summary>
        /// Only sets the flag that Engine.Run stops on; Unity closes the player, and ignores the
        /// call in the editor.
        /// </summary>
        public static void Quit() => Engine.quitting = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }
    }

    public struct Vector3
    {
        /// <summary>
        /// The arguments are dropped, unlike Unity's Vector3, which keeps x, y and z.
        /// </summary>
        public Vector3(float x, float y, float z) { }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class SerializeField : Attribute { }

    public class ExecuteInEditMode : Attribute { }
}
