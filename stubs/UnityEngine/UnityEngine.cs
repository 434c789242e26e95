// A stand-in for the Unity engine, not Unity itself: just the members that the game's scripts call, run headless
// (no rendering, no sound, no physics but trigger circles), plus Engine, which the start uses to drive its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        /// <summary>
        /// identity here is the all-zero default, unlike Unity's (0, 0, 0, 1); Instantiate in this
        /// stub ignores the rotation, while Unity applies it.
        /// </summary>
        public static Quaternion identity;
    }

    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b) => (this.r, this.g, this.b) = (r, g, b);

        public static Color black => new Color(0, 0, 0);
    }

    public enum KeyCode
    {
        A, D, S, W
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.keys.Contains(key);
    }

    public static class Time
    {
        /// <summary>
        /// Every frame here lasts a fixed 0.02 s, unlike Unity, where deltaTime is the measured
        /// length of the last frame.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }

    public class WaitForSeconds
    {
        internal readonly float until;

        public WaitForSeconds(float seconds)
        {
            until = Engine.time + seconds;
        }
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    // A destroyed object compares equal to null, as in Unity.
#pragma warning disable CS0660, CS0661
    public class Object
    {
        internal bool destroyed;

        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        // A copy of a template (a GameObject, or the GameObject of a component) at position, live from now on.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            GameObject copy = new GameObject { tag = source.tag };
            copy.transform.position = position;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components)
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (Component clone in copy.components)
            {
                foreach (FieldInfo field in clone.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object value = field.GetValue(clone);
                    if (value is Component c && c.gameObject == source)
                    {
                        field.SetValue(clone, copy.components[source.components.IndexOf(c)]);
                    }
                    else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        field.SetValue(clone, value == null ? Activator.CreateInstance(field.FieldType) : Activator.CreateInstance(field.FieldType, value));
                    }
                }
            }
            Engine.live.Add(copy);
            foreach (MonoBehaviour behaviour in copy.components.OfType<MonoBehaviour>())
            {
                Engine.Call(behaviour, "Awake");
            }
            return original is GameObject ? (T)(object)copy : (T)(object)copy.components[source.components.IndexOf((Component)(object)original)];
        }

        // Takes effect at the end of the frame.
        public static void Destroy(GameObject obj)
        {
            Engine.doomed.Add(obj);
        }
    }

    // new GameObject() is an inert template, like a prefab asset; Instantiate makes live copies.
    public class GameObject : Object
    {
        public string tag;
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;
        internal readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            transform = new Transform { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // An inactive object is left out of the frames and the trigger circles.
        public void SetActive(bool value) => activeSelf = value;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// localPosition is the same as position here, since nothing has a parent; in Unity it is
        /// relative to the parent transform.
        /// </summary>
        public Vector3 localPosition { get => position; set => position = value; }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Begin(this, routine);
        }
    }

    public class Camera : Component
    {
        public float orthographicSize;
    }

    public class SpriteRenderer : Component
    {
        public Color color;
    }

    public class AudioSource : Component
    {
        // No sound: it records how often it played.
        public int plays;

        public void Play()
        {
            plays++;
        }
    }

    public class Collider2D : Component
    {
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    // Drives the frames: the part of the engine that the start plays.
    public static class Engine
    {
        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
        }

        public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static string loadedScene;
        public static int frame;
        public static float time => frame * Time.deltaTime;
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly HashSet<(CircleCollider2D, CircleCollider2D)> touching = new HashSet<(CircleCollider2D, CircleCollider2D)>();

        public static List<T> Live<T>() => live.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>().ToList();

        // Ends the scene that runs, if any, and starts an empty one at time 0 with no key held.
        public static void NewScene()
        {
            doomed.AddRange(live);
            EndFrame();
            keys.Clear();
            loadedScene = null;
            frame = 0;
        }

        // One frame: Start where due, FixedUpdate, triggers, Update, coroutines, then the destroyed objects go.
        public static void Step()
        {
            frame++;
            List<MonoBehaviour> behaviours = Live<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            // FixedUpdate runs exactly once per frame here, while Unity runs it on its own fixed
            // clock, zero or more times per frame.
            behaviours.ForEach(b => Call(b, "FixedUpdate"));
            Triggers();
            behaviours.ForEach(b => Call(b, "Update"));
            foreach (Routine routine in routines.ToList())
            {
                bool due = routine.body.Current switch
                {
                    WaitForSeconds wait => time >= wait.until,
                    WaitUntil wait => wait.predicate(),
                    _ => routine.frame < frame
                };
                if (due && !Advance(routine))
                {
                    routines.Remove(routine);
                }
            }
            if (loadedScene != null)
            {
                doomed.AddRange(live);
            }
            EndFrame();
        }

        private static void EndFrame()
        {
            foreach (GameObject obj in doomed.Distinct().ToList())
            {
                obj.destroyed = true;
                obj.components.ForEach(c => c.destroyed = true);
                live.Remove(obj);
            }
            doomed.Clear();
            foreach ((CircleCollider2D a, CircleCollider2D b) pair in touching.Where(p => p.Item1.destroyed || p.Item2.destroyed).ToList())
            {
                Part(pair);
            }
            routines.RemoveAll(r => r.owner.destroyed);
        }

        // Circles that begin to overlap are sent OnTriggerEnter2D, and OnTriggerExit2D when they part.
        private static void Triggers()
        {
            // Every pair of live circles gets trigger messages here; Unity sends them only when a
            // collider is a trigger and a Rigidbody2D is involved.
            List<CircleCollider2D> circles = Live<CircleCollider2D>();
            for (int i = 0; i < circles.Count; i++)
            {
                for (int j = i + 1; j < circles.Count; j++)
                {
                    (CircleCollider2D a, CircleCollider2D b) pair = (circles[i], circles[j]);
                    bool overlap = Vector3.Distance(pair.a.transform.position, pair.b.transform.position) < Reach(pair.a) + Reach(pair.b);
                    if (overlap && touching.Add(pair))
                    {
                        Send(pair.a, "OnTriggerEnter2D", pair.b);
                        Send(pair.b, "OnTriggerEnter2D", pair.a);
                    }
                    else if (!overlap && touching.Contains(pair))
                    {
                        Part(pair);
                    }
                }
            }
        }

        private static float Reach(CircleCollider2D circle) => circle.radius * MathF.Max(MathF.Abs(circle.transform.localScale.x), MathF.Abs(circle.transform.localScale.y));

        private static void Part((CircleCollider2D a, CircleCollider2D b) pair)
        {
            touching.Remove(pair);
            Send(pair.a, "OnTriggerExit2D", pair.b);
            Send(pair.b, "OnTriggerExit2D", pair.a);
        }

        private static void Send(Component to, string message, Collider2D other)
        {
            to.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(b => Call(b, message, other));
        }

        // Calls a script's lifecycle method by name, as Unity does; what it throws is logged and the frame goes on.
        internal static void Call(MonoBehaviour behaviour, string method, params object[] args)
        {
            try
            {
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        internal static void Begin(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, body = body };
            if (Advance(routine))
            {
                routines.Add(routine);
            }
        }

        private static bool Advance(Routine routine)
        {
            routine.frame = frame;
            try
            {
                return routine.body.MoveNext();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return false;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scene ends at the end of the frame; its name is kept for the start to read.
        public static void LoadScene(string sceneName)
        {
            Engine.loadedScene = sceneName;
        }
    }
}
