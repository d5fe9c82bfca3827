// Stand-in for the Unity engine, not the engine: a plain stand-in that lets the plug-in's code run.
// It keeps objects, components and transforms, runs frames, and holds blend shape weights, material
// colours and the names of the assets in a bundle. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only a null reference gives false here; in Unity a destroyed object also tests false.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);

        /// <summary>
        /// Searches only the live behaviours, so a plain Component or GameObject type finds nothing
        /// here, while Unity's search covers any loaded active object of the type, such as a
        /// Transform.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => MonoBehaviour.live.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // As in Unity, a MonoBehaviour's Awake runs at once.
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) behaviour.Added();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // This object's components and those of all its descendants.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            // includeInactive is ignored because nothing here is ever inactive; in Unity, false
            // skips inactive children.
            var found = new List<T>();
            void Walk(Transform t)
            {
                found.AddRange(t.gameObject.components.OfType<T>());
                foreach (Transform child in t.children) Walk(child);
            }
            Walk(transform);
            return found.ToArray();
        }
    }

    // Rotation and position only; there is no scale.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        // Keeps the local position and rotation.
        public void SetParent(Transform newParent)
        {
            // Unity's SetParent(Transform) keeps the world position by default instead, so a child
            // moved here keeps its local offset from the new parent.
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
        public Vector3 position => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        private bool started;

        internal void Added()
        {
            live.Add(this);
            Call("Awake");
        }

        private void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

        /// <summary>
        /// Runs one frame of deltaTime seconds: Time advances, then Start (once), Update and
        /// LateUpdate each reach every behaviour there was when the frame began.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.time += deltaTime;
            Time.deltaTime = deltaTime;
            MonoBehaviour[] frame = live.ToArray();
            foreach (MonoBehaviour b in frame) if (!b.started) { b.started = true; b.Call("Start"); }
            foreach (MonoBehaviour b in frame) b.Call("Update");
            foreach (MonoBehaviour b in frame) b.Call("LateUpdate");
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public Vector3 normalized => sqrMagnitude > 1e-10f ? this * (1f / (float)Math.Sqrt(sqrMagnitude)) : new Vector3();

        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
        public static Vector3 operator -(Vector3 a) => a * -1f;
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        private Quaternion(N.Quaternion q) { x = q.X; y = q.Y; z = q.Z; w = q.W; }

        private N.Quaternion Numerics => new N.Quaternion(x, y, z, w);

        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        public static Quaternion AngleAxis(float angle, Vector3 axis) =>
            new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(new N.Vector3(axis.x, axis.y, axis.z)), angle * (float)Math.PI / 180f));

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(N.Quaternion.Inverse(rotation.Numerics));

        // Degrees between the two rotations.
        public static float Angle(Quaternion a, Quaternion b) =>
            (float)(Math.Acos(Math.Min(1f, Math.Abs(N.Quaternion.Dot(a.Numerics, b.Numerics)))) * 360.0 / Math.PI);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.Numerics * b.Numerics);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            N.Vector3 r = N.Vector3.Transform(new N.Vector3(point.x, point.y, point.z), rotation.Numerics);
            return new Vector3(r.X, r.Y, r.Z);
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float Max(float a, float b) => Math.Max(a, b);
        /// <summary>
        /// The floor of 1e-6 here is much larger than Unity's, which is eight times float.Epsilon,
        /// so tiny values count as equal here more readily.
        /// </summary>
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), 1e-6f);

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static float value => (float)random.NextDouble();
        /// <summary>
        /// NextDouble stays below 1, so maxInclusive is never returned, unlike Unity's float Range,
        /// which can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + value * (maxInclusive - minInclusive);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
    }

    // Blend shapes by name only: there are no vertices to move.
    public class Mesh : Object
    {
        private readonly List<string> blendShapes = new List<string>();

        public int blendShapeCount => blendShapes.Count;
        public int GetBlendShapeIndex(string blendShapeName) => blendShapes.IndexOf(blendShapeName);

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!blendShapes.Contains(shapeName)) blendShapes.Add(shapeName);
        }
    }

    public class SkinnedMeshRenderer : Component
    {
        private readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// The getter gives back the stored array and the same Material objects; Unity's gives this
        /// renderer its own copies of the materials.
        /// </summary>
        public Material[] materials { get; set; } = new Material[0];

        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out float value) ? value : 0f;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string propertyName, Color value) => colors[propertyName] = value;
        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out Color value) ? value : default;
    }

    // The placeholder bundle is text: the names of the assets it holds, one a line.
    public class AssetBundle : Object
    {
        private string[] assetNames;

        public static AssetBundle LoadFromStream(Stream stream)
        {
            using (var reader = new StreamReader(stream))
                return new AssetBundle { assetNames = reader.ReadToEnd().Split('\n').Select(line => line.Trim()).ToArray() };
        }

        // A model is a new empty GameObject of its name; a name the bundle lacks gives null.
        public T LoadAsset<T>(string name) where T : Object => assetNames.Contains(name) ? new GameObject(name) as T : null;
    }
}
