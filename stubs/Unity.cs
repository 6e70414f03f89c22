// Stand-in for the game's host (the Unity engine): only what the plugin and the example call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // A shallow copy, as the engine's copy of an asset.
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)original.MemberwiseClone();
        }
    }

    public class ScriptableObject : Object { }

    public class Sprite : Object { }

    public class GameObject : Object
    {
        public Transform transform;
        List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        // Adds a component and calls its Awake, as the engine does.
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            MethodInfo awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Only Awake is run; Unity would also run OnEnable at once and Start before the first
            // frame, and neither ever happens here.
            if (awake != null) awake.Invoke(c, null);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            T[] all = GetComponents<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponents<T>() where T : class
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
                if (c is T t) found.Add(t);
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this * (1f / m) : new Vector3(); } }

        public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

        public override string ToString()
        {
            // Trailing zeros are dropped, as in (15, 0, 20), unlike Unity, which prints a fixed
            // number of decimals per component.
            return FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
        }
    }

    public struct Quaternion
    {
        public float w;
        public static Quaternion identity { get { return new Quaternion { w = 1f }; } }
    }
}

namespace UnityEngine.Networking
{
    // The game's networked components derive from this.
    public class NetworkBehaviour : MonoBehaviour { }
}
