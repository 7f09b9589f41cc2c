// Stand-in for the Unity engine: the members the plugin and the example call, and the part that
// starts and ends components (Awake when added or activated, OnDestroy on Destroy).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // Destroys a whole GameObject: each of its awake components gets OnDestroy.
        public static void Destroy(Object obj)
        {
            GameObject go = (GameObject)obj;
            foreach (Component c in go.m_components.Where(c => c.m_awake).ToArray())
                c.Send("OnDestroy");
            go.m_components.Clear();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new();
        private bool m_active = true;

        public GameObject(string name) => this.name = name;

        public Transform transform { get; } = new();

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            m_components.Add(c);
            if (m_active) c.Wake();
            return c;
        }

        public T GetComponent<T>() where T : Component => m_components.OfType<T>().FirstOrDefault();

        // Activating wakes the components that are not awake yet, so fields can be set first.
        public void SetActive(bool value)
        {
            m_active = value;
            foreach (Component c in value ? m_components.ToArray() : new Component[0])
                c.Wake();
        }
    }

    public class Component : Object
    {
        internal bool m_awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal void Wake()
        {
            if (!m_awake) Send("Awake");
            m_awake = true;
        }

        // Unity finds these messages by name, private or not.
        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform
    {
        public Vector3 position;
    }

    public struct Vector3
    {
        public float x, y, z;

        public static float Distance(Vector3 a, Vector3 b) => new System.Numerics.Vector3(a.x - b.x, a.y - b.y, a.z - b.z).Length();
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => System.Math.Max(a, b);
    }
}
