/*
 * Stand-in for UnityEngine and Il2CppInterop's wrappers, which no registry serves: only the members
 * the mod calls. Objects get instance ids and compare equal to null once destroyed (a component
 * with its GameObject, a child with its parent); positions are world positions; the navmesh is the
 * flat ground at y = 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppReferenceArray<T> where T : Il2CppObjectBase
    {
        private readonly T[] _items;
        public Il2CppReferenceArray(long size) { _items = new T[size]; }
        public int Length => _items.Length;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
    }
}

namespace UnityEngine
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private bool _destroyed;
        public virtual string name { get; set; }
        public int GetInstanceID() => _id;
        /// <summary>
        /// The object is marked destroyed at once and compares equal to null on the very next line,
        /// whereas Unity's Destroy takes effect only after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj) { if (obj is not null) obj._destroyed = true; }
        internal virtual bool IsDestroyed => _destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.IsDestroyed, bNull = b is null || b.IsDestroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsDestroyed;
        public override int GetHashCode() => _id;
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        public GameObject(string name = null)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            _components.Add(transform);
        }
        public Transform transform { get; }
        internal override bool IsDestroyed => base.IsDestroyed || (transform.parent is not null && transform.parent.gameObject.IsDestroyed);

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.Attach(this);
            _components.Add(c);
            c.Awake();
            return c;
        }
        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool IsDestroyed => base.IsDestroyed || gameObject.IsDestroyed;
        internal void Attach(GameObject owner) => gameObject = owner;
        // Unity's message on AddComponent; the game's stand-ins set themselves up here.
        protected internal virtual void Awake() { }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t is not null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return null;
        }
    }

    public sealed class Transform : Component
    {
        public Vector3 position { get; set; }
        public Transform parent { get; private set; }
        /// <summary>
        /// worldPositionStays is ignored and position stays a world position, whereas Unity with
        /// false keeps the local position and so moves the object.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays) => parent = newParent;
    }

    public sealed class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float dist = (float)Math.Sqrt(d.sqrMagnitude);
            return dist <= maxDistanceDelta ? target : current + d * (maxDistanceDelta / dist);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Sin(float f) => (float)Math.Sin(f);
    }

    // The engine sets these each frame; here the stand-in world (StandIn.World.Frame) does.
    public static class Time
    {
        public static float deltaTime { get; set; }
        public static float time { get; set; }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        // The walkable ground is the plane y = 0: a point within maxDistance of it snaps onto it.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            // The areaMask argument is ignored here, whereas Unity samples only the areas the mask
            // selects.
            return Math.Abs(sourcePosition.y) <= maxDistance;
        }
    }
}
