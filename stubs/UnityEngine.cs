// Stand-in for the Unity engine: objects, components and the lifecycle messages it sends them.
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static implicit operator bool(Object obj) => obj != null;

        // The engine sends OnDestroy to a component before it goes.
        public static void Destroy(Object obj) => Send(obj, "OnDestroy");

        internal static void Send(Object obj, string message) =>
            obj.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(obj, null);
    }

    public class MonoBehaviour : Object
    {
    }

    public class GameObject : Object
    {
        public GameObject(string name) => this.name = name;

        // The engine sends Awake to a new component.
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T { name = name };
            Send(component, "Awake");
            return component;
        }
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => Source.Next(minInclusive, maxExclusive);
    }
}
