// Stand-in for Unity's engine (UnityEngine): objects holding components, the game clock and the
// bits of vector maths the plug-in calls. No rendering and no frame loop.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object { }

    public class Transform { public Vector3 position; }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        public readonly Transform transform = new Transform();

        /// <summary>
        /// Like Unity, calls the component's Awake as soon as it is added.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            _components.Add(c);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }

        public Component GetComponent(Type t) => _components.Find(t.IsInstanceOfType);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => (T)gameObject.GetComponent(typeof(T));
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
    }

    public class MonoBehaviour : Component { }

    public static class Time
    {
        /// <summary>
        /// The game clock in seconds, set by the host.
        /// </summary>
        public static float time;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Quaternion { public static Quaternion identity => new Quaternion(); }

    public static class Mathf
    {
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
    }
}
