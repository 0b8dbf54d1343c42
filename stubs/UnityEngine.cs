// Stand-in for the Unity engine: only the members the plug-in, the other stand-ins, the example
// and the tests call. Objects live until the process ends; nothing is rendered.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None
    }

    public class Object
    {
        private static readonly List<Object> live = new List<Object>();

        public Object()
        {
            live.Add(this);
        }

        public virtual string name { get; set; }

        /// <summary>
        /// Only a null check; in Unity a destroyed object also tests false.
        /// </summary>
        public static implicit operator bool(Object o)
        {
            return (object)o != null;
        }

        /// <summary>
        /// Returns every object made so far, inactive ones included, unlike Unity, which by default
        /// leaves inactive objects out.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return live.OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        public readonly Transform transform = new Transform();
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            if (active) c.Wake();
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            active = value;
            if (active)
                foreach (Component c in components.ToArray()) c.Wake();
        }
    }

    public class Component : Object
    {
        private bool awake;

        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        // As the engine does: Awake, then Start, once, the first time the object is active.
        internal void Wake()
        {
            if (awake) return;
            awake = true;
            // Start runs straight after Awake here, unlike Unity, which calls Start later, just
            // before the component's first frame update.
            foreach (string message in new[] { "Awake", "Start" })
            {
                MethodInfo m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null) m.Invoke(this, null);
            }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform
    {
        public Vector3 position;
        /// <summary>
        /// Fixed whatever the rotation, unlike Unity, where forward follows the transform's
        /// rotation.
        /// </summary>
        public Vector3 forward = new Vector3(0f, 0f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up
        {
            get { return new Vector3(0f, 1f, 0f); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude
        {
            get { return (float)System.Math.Sqrt(x * x + y * y); }
        }
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion();
    }
}
