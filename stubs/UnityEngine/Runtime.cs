// Stand-in for the Unity engine, which no registry serves: time, input, screen and scenes as src/
// calls them, and Engine, the host's side that plays the frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        A,
        D,
        E,
        Q,
        R,
        S,
        T,
        W,
        Space,
        LeftControl,
        LeftShift,
        Escape,
        Mouse0
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    public static class Input
    {
        // Host side: the mouse in screen pixels, from the lower-left corner.
        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => Engine.Keys.Contains(key);
        // Held this frame and not the frame before.
        public static bool GetKeyDown(KeyCode key) => GetKey(key) && !Engine.keysBefore.Contains(key);
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    /// <summary>
    /// The host's side: what Unity does itself as it loads a scene and plays its frames.
    /// </summary>
    public static class Engine
    {
        internal const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<(Object target, float time)> destroys = new();
        internal static HashSet<KeyCode> keysBefore = new();
        internal static bool inFrame;

        // The keys held in the coming frames.
        public static readonly HashSet<KeyCode> Keys = new();

        public static IEnumerable<GameObject> Objects => objects.Where(o => o.inScene);

        // Sets a component's [SerializeField] fields by name, as loading a scene does.
        public static T Set<T>(T target, params (string name, object value)[] fields) where T : Object
        {
            foreach (var (name, value) in fields)
            {
                FieldInfo field = Declarers(target.GetType()).Select(type => type.GetField(name, Declared)).FirstOrDefault(found => found != null);
                (field ?? throw new MissingFieldException(target.GetType().Name, name)).SetValue(target, value);
            }

            return target;
        }

        public static void Frame(float length)
        {
            inFrame = true;
            Time.deltaTime = length * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (Rigidbody body in Live<Rigidbody>())
            {
                body.Move(Time.deltaTime);
            }

            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => !b.awake))
            {
                Wake(behaviour);
            }

            foreach (string method in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => b.awake))
                {
                    Call(behaviour, method);
                }
            }

            foreach (var due in destroys.Where(d => d.time <= Time.time).ToList())
            {
                destroys.Remove(due);
                due.target.Remove();
            }

            keysBefore = new(Keys);
            inFrame = false;
            SceneManagement.SceneManager.LoadPending();
        }

        // Behaviours of active objects in the scene, checked as the walk reaches them.
        internal static IEnumerable<T> Live<T>() => objects.ToList().Where(o => o.inScene && o.activeInHierarchy).SelectMany(o => o.components.OfType<T>());

        internal static void Wake(MonoBehaviour behaviour)
        {
            behaviour.awake = true;
            Call(behaviour, "Awake");
        }

        // A type and its base classes, where private members are declared.
        internal static IEnumerable<Type> Declarers(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                yield return type;
            }
        }

        // Finds the private method up the class chain, as Unity's messages do.
        private static void Call(MonoBehaviour behaviour, string name)
        {
            MethodInfo method = Declarers(behaviour.GetType()).Select(type => type.GetMethod(name, Declared, Type.EmptyTypes)).FirstOrDefault(found => found != null);
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<int, Action> builders = new();
        private static int activeIndex;
        private static int? pendingIndex;

        // Host side: a builder for each build index, as Unity's build settings list the scenes.
        public static void Register(int buildIndex, Action builder) => builders[buildIndex] = builder;

        public static Scene GetActiveScene() => new() { buildIndex = activeIndex };

        // Loads at the end of the current frame, or at once between frames.
        public static void LoadScene(int sceneBuildIndex)
        {
            pendingIndex = sceneBuildIndex;
            if (!Engine.inFrame)
            {
                LoadPending();
            }
        }

        internal static void LoadPending()
        {
            if (pendingIndex is int index)
            {
                pendingIndex = null;
                activeIndex = index;
                Engine.objects.Clear();
                builders[index]();
            }
        }
    }
}
