// Stand-in for the Unity engine, not Unity itself: objects, components, the frame loop, coroutines, time, input and
// logging, with only the members that the game's scripts call and that a host needs to build and play a scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
            Engine.objects.Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        // Copies the object with its children and components into the active scene; references into the original
        // are pointed into the copy, and the copy wakes at once.
        public static T Instantiate<T>(T original) where T : Object
        {
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Copy(original as GameObject ?? ((Component)(object)original).gameObject, null, copies);
            foreach (var component in copies.Values.OfType<Component>())
                for (var type = component.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(component) is Object target && copies.TryGetValue(target, out var copy))
                            field.SetValue(component, copy);
            Engine.Wake();
            return (T)copies[original];
        }

        static void Copy(GameObject original, Transform parent, Dictionary<object, object> copies)
        {
            // The copy keeps the original's name, whereas Unity appends "(Clone)" to it.
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.activeSelf = original.activeSelf;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            copy.transform.position = original.transform.position;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.parent = parent;
            foreach (var component in original.components.Where(c => c is not Transform))
            {
                // This is a shallow copy, so list and array fields stay shared with the original,
                // whereas Unity gives the copy its own serialized values.
                var clone = (Component)component.MemberwiseClone();
                clone.awoken = clone.started = false;
                copy.components.Add(clone);
                copies[component] = clone;
            }
            foreach (var child in original.transform.children)
                Copy(child.gameObject, copy.transform, copies);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public Scene scene { get; }
        public Transform transform { get; }

        // Joins the active scene; made while no scene is loaded, it is kept outside any scene, as a prefab is.
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene = SceneManager.GetActiveScene();
            if (scene.IsValid())
                Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && scene.IsValid() && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is ever sent, either here or when a behaviour's enabled
            // field changes, whereas Unity sends both.
            activeSelf = value;
            if (value)
                Engine.Wake();
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component, new()
        {
            // Awake waits for the next wake-up pass, at the next frame at the latest, whereas
            // Unity calls it during AddComponent on an active object.
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var found in t.gameObject.components.OfType<T>())
                    return found;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        /// <summary>
        /// Only the getter is overridden, so setting a component's name stores it apart and leaves
        /// the object's name unchanged; in Unity it renames the object.
        /// </summary>
        public override string name => gameObject.name;
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    // Positions are world positions: a child does not move with its parent here.
    public class Transform : Component
    {
        Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get => m_parent;
            set
            {
                m_parent?.children.RemoveAll(c => c == this);
                m_parent = value;
                value?.children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    public static class Time
    {
        internal static int frameCount;
        public static float fixedDeltaTime => 0.02f;
        /// <summary>
        /// Each frame counts as exactly one fixed step, whereas in Unity deltaTime is the measured
        /// frame time.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float fixedTime => frameCount * fixedDeltaTime;
    }

    public static class Input
    {
        // Set by the host: the axes' values and the buttons held from this frame on.
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static readonly HashSet<string> buttons = new HashSet<string>();
        static HashSet<string> heldBefore = new HashSet<string>();

        /// <summary>
        /// An axis or button the host has not set reads as 0 or not held, whereas Unity throws for
        /// a name missing from its input settings.
        /// </summary>
        public static float GetAxisRaw(string axis) => axes.GetValueOrDefault(axis);
        public static bool GetButton(string button) => buttons.Contains(button);
        public static bool GetButtonDown(string button) => buttons.Contains(button) && !heldBefore.Contains(button);
        public static bool GetButtonUp(string button) => !buttons.Contains(button) && heldBefore.Contains(button);
        internal static void EndFrame() => heldBefore = new HashSet<string>(buttons);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    // The host's side of the engine: the game's load and its frames.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        // Runs the [RuntimeInitializeOnLoadMethod] methods of the game's scripts, as Unity does when the game loads.
        public static void Load(Assembly scripts)
        {
            foreach (var method in scripts.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                    method.Invoke(null, null);
        }

        public static void Frame()
        {
            Time.frameCount++;
            SceneManager.LoadPending();
            Wake();
            foreach (var behaviour in Live().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            // FixedUpdate runs exactly once per frame, whereas Unity runs it zero or more times
            // depending on elapsed time.
            foreach (var behaviour in Live())
                Send(behaviour, "FixedUpdate");
            Physics2D.Step();
            foreach (var behaviour in Live())
                Send(behaviour, "Update");
            foreach (var coroutine in coroutines.ToList())
            {
                if (!coroutine.owner.gameObject.activeInHierarchy)
                    coroutines.Remove(coroutine);
                else if (Time.fixedTime >= coroutine.resumeAt - 0.0001f)
                    Step(coroutine);
            }
            foreach (var behaviour in Live())
                Send(behaviour, "LateUpdate");
            Input.EndFrame();
        }

        static IEnumerable<Behaviour> Live() =>
            objects.ToList().SelectMany(g => g.components.ToList()).OfType<Behaviour>().Where(b => b.isActiveAndEnabled);

        // Awake, once, for every component whose object is active.
        internal static void Wake()
        {
            foreach (var component in objects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToList()))
                if (!component.awoken)
                {
                    component.awoken = true;
                    Send(component, "Awake");
                }
        }

        internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            // Only WaitForSeconds waits for time; anything else yielded, a nested coroutine
            // included, waits one frame, whereas Unity waits for a nested coroutine to end.
            if (coroutine.routine.MoveNext())
                coroutine.resumeAt = Time.fixedTime + (coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : Time.deltaTime);
            else
                coroutines.Remove(coroutine);
        }

        // A message goes to the method of that name, private or not, as Unity's do.
        internal static void Send(Component target, string message, params object[] args) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public bool IsValid() => handle != 0;
    }

    public static class SceneManager
    {
        // The host's builders: loading a scene runs the builder of its name, as Unity reads a scene file.
        public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static Scene active;
        static string pending;

        public static Scene GetActiveScene() => active;

        // As in Unity, the scene changes at the start of the next frame.
        public static void LoadScene(string sceneName) => pending = sceneName;

        internal static void LoadPending()
        {
            if (pending == null)
                return;
            Engine.objects.Clear();
            Engine.coroutines.Clear();
            Physics2D.Reset();
            active = new Scene { handle = active.handle + 1, name = pending };
            pending = null;
            builders[active.name]();
            Engine.Wake();
        }
    }
}
