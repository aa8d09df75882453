// Stand-in for the Unity engine: game objects and components, a frame loop that calls Awake, Update,
// OnDestroy and coroutines, keys pressed for one frame, and the math and animator parts the mod reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Destroys at once and accepts only a GameObject; Unity defers destruction to the end of
        /// the frame and also destroys components.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject gameObject = (GameObject)obj;
            gameObject.m_components.ForEach(component => Engine.Call(component, "OnDestroy"));
            gameObject.m_components.Clear();
            Engine.Objects.Remove(gameObject);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        internal bool m_active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            Engine.Objects.Add(this);
        }

        public Transform transform { get; }

        /// <summary>Components added while the object is inactive wake when it is activated, as a prefab's do.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            if (m_active)
            {
                Engine.Call(component, "Awake");
            }

            return component;
        }

        public void SetActive(bool value)
        {
            if (value && !m_active)
            {
                m_components.ForEach(component => Engine.Call(component, "Awake"));
            }

            m_active = value;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            m_components.Add(component);

            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Looks only at the object itself, since objects here have no children; Unity also
        /// searches child objects.
        /// </summary>
        public T GetComponentInChildren<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// The first part of the coroutine runs only at the end of the next Step, and nothing is
        /// returned; Unity runs it up to its first yield immediately and returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Coroutines.Add(routine);
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    /// <summary>The engine's player loop: one Step is one frame.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();
        internal static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        public static void Press(KeyCode key) => Pressed.Add(key);

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (Component component in Objects.Where(o => o.m_active).ToList().SelectMany(o => o.m_components.ToList()))
            {
                Call(component, "Update");
            }

            Coroutines.RemoveAll(routine => !routine.MoveNext());
            Pressed.Clear();
        }

        /// <summary>Destroys every object, as loading a new scene does.</summary>
        public static void Clear()
        {
            Objects.ToList().ForEach(Object.Destroy);
            Coroutines.Clear();
        }

        internal static void Call(Component component, string message)
        {
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Input
    {
        /// <summary>
        /// A pressed key counts as held only until the end of the next Step, whereas Unity reports
        /// a key as held for as long as it is physically down.
        /// </summary>
        public static bool GetKey(KeyCode key) => Engine.Pressed.Contains(key);
    }

    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, LeftShift, LeftControl, LeftAlt
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Cos(float f) => (float)Math.Cos(f);

        public static float Sin(float f) => (float)Math.Sin(f);

        public static int CeilToInt(float value) => (int)Math.Ceiling(value);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 toTarget = target - current;

            return toTarget.magnitude <= maxDistanceDelta ? target : current + toTarget * (maxDistanceDelta / toTarget.magnitude);
        }

        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public class Animator : Behaviour
    {
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        public RuntimeAnimatorController runtimeAnimatorController;
    }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public enum AnimatorControllerParameterType
    {
        Float, Int, Bool, Trigger
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class AnimationClip : Object
    {
    }
}
