// Plain stand-in of the Unity engine, which can't be had here: data holders that do the obvious and
// draw nothing. Only the members that the plug-in calls, plus Frames, which plays the engine's frame
// loop for the host's part (the example and the tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Here the object is marked and unhooked at once; Unity only queues it and destroys it at
        /// the end of the frame, so code later in the same frame still sees it live there.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj.destroyed = true;
            if (obj is GameObject go) go.Destroyed();
            else if (obj is Component component) component.gameObject.components.Remove(component);
        }

        // There is one scene here and it is never unloaded.
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Unlike Unity, no Awake runs on the copy's components, and fields that point into the
        /// original hierarchy keep pointing there instead of being remapped to the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = original.Clone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in GameObject.Live)
                if (go.activeInHierarchy)
                    foreach (Component component in go.components)
                        if (component is T found) return found;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Live.Add(this);
        }

        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable and, on first
        /// activation, Awake.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Awake runs here even when the object is inactive, while Unity waits for it to become
            // active; OnEnable and Start are never called.
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            // The engine calls Awake as soon as the component is added.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
                if (component is T found) return found;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component component in components)
                if (component is T match) found.Add(match);
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        // Only the quad is made: a 1x1 square facing -Z.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Unlike Unity's quad, this one has no UVs, normals, material or collider.
            var go = new GameObject(type.ToString());
            var mesh = new Mesh();
            mesh.SetVertices(new List<Vector3> { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) });
            mesh.SetTriangles(new List<int> { 0, 3, 1, 3, 0, 2 }, 0);
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            return go;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal void Destroyed()
        {
            Live.Remove(this);
            foreach (Component component in components) component.destroyed = true;
            foreach (Transform child in transform.children.ToArray()) Destroy(child.gameObject);
            transform.SetParent(null, false);
        }

        // A copy with copies of its components and children, as Instantiate makes.
        internal GameObject Clone()
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components)
                if (!(component is Transform)) copy.Attach(component.Copy());
            foreach (Transform child in transform.children) child.gameObject.Clone().transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set
            {
                if (parent == null) { localPosition = value; return; }
                Vector3 local = Quaternion.Inverse(parent.rotation) * (value - parent.position);
                Vector3 scale = parent.lossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) { position = worldPosition; rotation = worldRotation; }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed here; in Unity it is the measured length of the last frame and so varies.
        /// </summary>
        public static float deltaTime { get; } = 1f / 30f;
        public static float unscaledTime { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>The engine's frame loop, which the host plays: one frame at a time, or a coroutine to its end.</summary>
    public static class Frames
    {
        private static readonly Dictionary<Type, MethodInfo> LateUpdates = new Dictionary<Type, MethodInfo>();

        /// <summary>One frame: time moves on and every live, enabled behaviour gets its LateUpdate.</summary>
        public static void Step()
        {
            // Only LateUpdate is called; Unity's frame also calls Start, Update and the other
            // event methods, so behaviours that rely on them do nothing here.
            Time.unscaledTime += Time.deltaTime;
            foreach (GameObject go in GameObject.Live.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component component in go.components.ToArray())
                {
                    if (!(component is Behaviour behaviour) || !behaviour.enabled || behaviour.destroyed) continue;
                    Type type = behaviour.GetType();
                    if (!LateUpdates.TryGetValue(type, out MethodInfo lateUpdate))
                        LateUpdates[type] = lateUpdate = type.GetMethod("LateUpdate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    lateUpdate?.Invoke(behaviour, null);
                }
            }
        }

        /// <summary>Runs a coroutine to its end: a nested IEnumerator runs in place, null waits a frame,
        /// WaitForSeconds waits frames until that time has passed.</summary>
        public static void Run(IEnumerator routine)
        {
            // Unity resumes each coroutine once a frame alongside all others and measures
            // WaitForSeconds in scaled time; here one routine runs alone and blocks until it ends.
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) stack.Push(nested);
                else if (top.Current is WaitForSeconds wait)
                    for (float waited = 0f; waited < wait.seconds; waited += Time.deltaTime) Step();
                else Step();
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        /// <summary>
        /// A zero vector gives NaN here, while Unity returns zero for very short vectors.
        /// </summary>
        public Vector3 normalized => this / (float)Math.Sqrt(sqrMagnitude);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2f;
            return v + t * q.w + Vector3.Cross(axis, t);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        /// <summary>Degrees about Z, then X, then Y, as the engine turns them.</summary>
        public static Quaternion Euler(float x, float y, float z) => Axis(0f, 1f, 0f, y) * Axis(1f, 0f, 0f, x) * Axis(0f, 0f, 1f, z);

        private static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            float half = degrees * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f).normalized, u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = (float)Math.Sqrt(1f + r.x - u.y - f.z) * 2f;
                return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = (float)Math.Sqrt(1f + u.y - r.x - f.z) * 2f;
                return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float t = (float)Math.Sqrt(1f + f.z - r.x - u.y) * 2f;
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, 0.25f * t, (r.y - u.x) / t);
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;

        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds bounds) { Encapsulate(bounds.min); Encapsulate(bounds.max); }
        private void SetMinMax(Vector3 lo, Vector3 hi) { center = (lo + hi) * 0.5f; size = hi - lo; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>The first live camera.</summary>
        public static Camera main => FindObjectOfType<Camera>();
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float aspect { get; set; } = 16f / 9f;
        public int pixelHeight { get; set; } = 1080;

        /// <summary>Pixels from the bottom left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            float halfHeight = orthographic ? orthographicSize : local.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            return new Vector3((local.x / halfWidth + 1f) * 0.5f * pixelHeight * aspect, (local.y / halfHeight + 1f) * 0.5f * pixelHeight, local.z);
        }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public static class ImageConversion
    {
        /// <summary>True for PNG or JPEG bytes. A PNG resizes the texture to the size in its header.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data.Length >= 24 && data.AsSpan(0, 8).SequenceEqual(png))
            {
                tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return true;
            }
            // JPEG data leaves the texture's size as it was here, and no pixels are decoded; Unity
            // decodes either format and resizes the texture to the image.
            return data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Always a new shader here; Unity returns null for a name it can't find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        private readonly HashSet<string> keywords = new HashSet<string>();
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = new Color(1f, 1f, 1f);

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void SetTexture(string property, Texture value) => properties[property] = value;
        public void SetColor(string property, Color value) => properties[property] = value;
        public void SetFloat(string property, float value) => properties[property] = value;
    }

    public sealed class Mesh : Object
    {
        private readonly List<List<int>> subMeshes = new List<List<int>> { new List<int>() };

        public Rendering.IndexFormat indexFormat { get; set; }
        public Vector3[] vertices { get; private set; } = new Vector3[0];
        public Vector3[] normals { get; private set; } = new Vector3[0];
        public Vector2[] uv { get; private set; } = new Vector2[0];
        public Bounds bounds { get; private set; }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new List<int>());
                if (subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        /// <summary>
        /// The channel is ignored and every call replaces uv; Unity keeps separate UV sets per
        /// channel.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) => uv = uvs.ToArray();
        /// <summary>
        /// Bounds are not recomputed and indices are not checked here; Unity's SetTriangles
        /// recalculates bounds by default and rejects indices out of range.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) => subMeshes[submesh] = new List<int>(triangles);
        public int[] GetTriangles(int submesh) => subMeshes[submesh].ToArray();

        /// <summary>Each vertex takes the sum of the normals of the faces that hold it.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertices.Length];
            foreach (List<int> tris in subMeshes)
                for (int i = 0; i + 2 < tris.Count; i += 3)
                {
                    Vector3 a = vertices[tris[i]], b = vertices[tris[i + 1]], c = vertices[tris[i + 2]];
                    Vector3 n = Vector3.Cross(b - a, c - a);
                    for (int k = 0; k < 3; k++) sums[tris[i + k]] = sums[tris[i + k]] + n;
                }
            normals = Array.ConvertAll(sums, n => n.sqrMagnitude > 0f ? n.normalized : n);
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        /// <summary>The world box around the mesh on the same object, or an empty box at the object's place.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : default;
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                Vector3 e = local.size * 0.5f;
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return world;
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer { }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; }
        public float intensity { get; set; }
        public float range { get; set; }
    }

    public enum LightType { Spot, Directional, Point }
    public enum PrimitiveType { Quad }
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}
