// A stand-in for what the Unity player itself does for the game's scripts: the frame loop, the simplest
// physics, scenes by build index, input, time and the log. Not Unity: just enough for the scripts to run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        // The scenes' builders, by build index, as the build settings list them.
        public static Action[] scenes = { };
        public static List<GameObject> objects = new List<GameObject>();
        public static bool quit;
        internal static int activeScene = -1;
        internal static int sceneToLoad = -1;
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // As in Unity's player, an exception that ends one of the game's threads is logged and the game goes on.
        static Engine() => ExceptionHandling.SetUnhandledExceptionHandler(e =>
        {
            Debug.LogError("Unhandled exception in a thread: " + e.GetType().Name + ": " + e.Message);
            return true;
        });

        // OnDestroy on each script of the old scene, then the new scene is built.
        public static void LoadScene(int index)
        {
            foreach (var script in Scripts(objects)) if (script.started) Call(script, "OnDestroy");
            objects = new List<GameObject>();
            touching.Clear();
            activeScene = index;
            scenes[index]();
        }

        // One frame: the input (a key held for this frame, or the name of a button to click), each script's
        // Start before its first Update, Update, a physics step, and a scene load asked for in the frame.
        public static void Frame(string input = null)
        {
            Input.key = input;
            var button = objects.FirstOrDefault(o => o.name == input && o.activeInHierarchy)?.GetComponent<Button>();
            if (button != null && button.interactable) Run(button.onClick.Invoke);
            // Awake, OnEnable, FixedUpdate and LateUpdate are never called here, unlike in Unity.
            foreach (var script in Scripts(Active())) if (!script.started) { script.started = true; Call(script, "Start"); }
            foreach (var script in Scripts(Active())) if (script.started) Call(script, "Update");
            Step();
            Input.key = null;
            if (sceneToLoad >= 0)
            {
                int index = sceneToLoad;
                sceneToLoad = -1;
                LoadScene(index);
            }
        }

        static List<GameObject> Active() => objects.Where(o => o.activeInHierarchy).ToList();

        static List<MonoBehaviour> Scripts(List<GameObject> from) => from.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

        // Bodies fall and move by their velocity; colliders whose boxes start to overlap are told so.
        static void Step()
        {
            var active = Active();
            foreach (var body in active.SelectMany(o => o.components.OfType<Rigidbody>()))
            {
                if (body.useGravity) body.velocity = body.velocity + Physics.gravity * Time.deltaTime;
                body.position = body.position + body.velocity * Time.deltaTime;
            }
            var colliders = active.SelectMany(o => o.components.OfType<Collider>()).ToList();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Only the enter messages are sent; Unity also sends Stay and Exit messages.
                    if (!Overlap(a, b)) touching.Remove((a, b));
                    else if (touching.Add((a, b)))
                    {
                        Enter(a, b);
                        Enter(b, a);
                    }
                }
        }

        static bool Overlap(Collider a, Collider b)
        {
            // Boxes are axis-aligned and ignore rotation and scale, unlike Unity's colliders.
            Vector3 apart = a.transform.position - b.transform.position, reach = (a.size + b.size) * 0.5f;
            return Math.Abs(apart.x) < reach.x && Math.Abs(apart.y) < reach.y && Math.Abs(apart.z) < reach.z;
        }

        static void Enter(Collider self, Collider other)
        {
            foreach (var script in self.gameObject.components.OfType<MonoBehaviour>())
                if (self.isTrigger || other.isTrigger) Call(script, "OnTriggerEnter", other);
                else Call(script, "OnCollisionEnter", new Collision(other));
        }

        // Found by name, as Unity does: the scripts' messages are private.
        static void Call(MonoBehaviour script, string message, params object[] args)
        {
            var method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null) Run(() => method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, args, null));
        }

        // An exception from a script is logged and the loop goes on, as in Unity.
        static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError(e.GetType().Name + ": " + e.Message); }
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime => fixedDeltaTime * timeScale;
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        internal static string key;

        public static bool GetKey(string name) => key == name;
        public static bool GetKeyDown(KeyCode code) => key == code.ToString().ToLowerInvariant();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static void Quit() => Engine.quit = true;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        // Takes effect at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) => Engine.sceneToLoad = sceneBuildIndex;
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };
    }
}
