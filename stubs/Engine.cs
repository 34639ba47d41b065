// Stand-in for the game engine: a small scene graph (objects, components, transforms), text, meshes,
// a plain orthographic camera and the math types that the plug-in calls. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable 660, 661
namespace UnityEngine
{
    public class Object
    {
        private string objectName = string.Empty;
        private bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        // A destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object target) => Alive(target);

        // There are no frames here, so Destroy takes effect at once, as DestroyImmediate does.
        public static void Destroy(Object target) => DestroyImmediate(target);

        public static void DestroyImmediate(Object target)
        {
            if (Alive(target))
            {
                target.Detach();
            }
        }

        // There is one scene, so nothing is unloaded.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // Deep-copies a GameObject's hierarchy with its components; local values are kept.
        public static T Instantiate<T>(T original, Transform parent = null, bool worldPositionStays = false)
            where T : Object => (T)(Object)((GameObject)(Object)original).Clone(parent);

        internal virtual void Detach() => destroyed = true;

        private static bool Alive(Object target) => !ReferenceEquals(target, null) && !target.destroyed;
    }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> Live = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            Attach(new Transform());
            Live.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;
        private bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public static GameObject Find(string name) => Live.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        /// <summary>
        /// Only sets the flag; Unity would also call OnEnable or OnDisable on the object's
        /// components.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        // Calls the new component's Awake and Start where it has them.
        public T AddComponent<T>() where T : Component, new()
        {
            // Here Awake runs even on an inactive object and Start runs at once; Unity holds Awake
            // until the object is active and runs Start before the next frame.
            T component = Attach(new T());
            foreach (string message in new[] { "Awake", "Start" })
            {
                component.GetType()
                    .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(component, null);
            }

            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        internal void Remove(Component component) => components.Remove(component);

        internal override void Detach()
        {
            base.Detach();
            Live.Remove(this);
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Detach();
            }

            transform.SetParent(null, false);
            foreach (Component component in components.ToArray())
            {
                component.Detach();
            }
        }

        /// <summary>
        /// The copy made by Instantiate keeps the original's name, where Unity appends (Clone).
        /// Copied components get no Awake, which Unity would call. Their fields still point at the
        /// original's objects, where Unity remaps them to the copies.
        /// </summary>
        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(name) { activeSelf = activeSelf };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Skip(1))
            {
                copy.Attach(component.Copy());
            }

            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone(copy.transform);
            }

            return copy;
        }

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeSelf)
            {
                return;
            }

            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public Component GetComponent(string type) => gameObject.GetComponent(type);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component =>
            gameObject.GetComponentsInChildren<T>(includeInactive);

        internal Component Copy() => (Component)MemberwiseClone();

        internal override void Detach()
        {
            base.Detach();
            gameObject.Remove(this);
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent { get; private set; }

        // Local values are kept whatever worldPositionStays says.
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Matches one direct child by exact name; a path with slashes finds nothing here, unlike
        /// in Unity.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? local : parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(localRotation)
                * ((parent == null ? point : parent.InverseTransformPoint(point)) - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            Vector3 turned = localRotation * direction;
            return parent == null ? turned : parent.TransformDirection(turned);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
        public float characterSize = 1f;
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
    }

    public enum FontStyle
    {
        Normal
    }

    public struct CharacterInfo
    {
        public int advance;
    }

    // A monospaced font that knows only the characters requested into its texture.
    public sealed class Font : Object
    {
        private readonly HashSet<char> texture = new HashSet<char>();
        public int advance = 6;

        public void RequestCharactersInTexture(string characters, int size, FontStyle style) =>
            texture.UnionWith(characters);

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            info = new CharacterInfo { advance = advance };
            return texture.Contains(ch);
        }
    }

    public sealed class Material : Object
    {
        private readonly string[] properties;
        /// <summary>
        /// A plain field whatever properties were given, where Unity's color reads the material's
        /// _Color property.
        /// </summary>
        public Color color = Color.white;

        public Material(params string[] properties) => this.properties = properties;

        public Material(Material source)
        {
            properties = source.properties;
            color = source.color;
        }

        public bool HasProperty(string property) => Array.IndexOf(properties, property) >= 0;
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds;
    }

    public sealed class MeshRenderer : Component
    {
        public Material sharedMaterial;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class Collider : Component
    {
    }

    // Looks along its forward axis and shows orthographicSize units above and below its centre.
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 1f;
        public int pixelWidth = 1600;
        public int pixelHeight = 900;

        /// <summary>
        /// The first camera whose Awake ran, with no tag needed, where Unity returns the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get; private set; }
        public Rect pixelRect => new Rect(0f, 0f, pixelWidth, pixelHeight);
        private float HalfWidth => orthographicSize * pixelWidth / pixelHeight;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = transform.InverseTransformPoint(position);
            return new Vector3((view.x / HalfWidth + 1f) * pixelWidth / 2f,
                (view.y / orthographicSize + 1f) * pixelHeight / 2f, view.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 view = new Vector3((position.x * 2f / pixelWidth - 1f) * HalfWidth,
                (position.y * 2f / pixelHeight - 1f) * orthographicSize, 0f);
            return new Ray(transform.TransformPoint(view), transform.TransformDirection(Vector3.forward));
        }

        private void Awake()
        {
            if (main == null)
            {
                main = this;
            }
        }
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

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float this[int index]
        {
            // Any index other than 0 or 1 reads and writes z, where Unity throws for indices
            // outside 0 to 2.
            get => index == 0 ? x : index == 1 ? y : z;
            set
            {
                if (index == 0) x = value;
                else if (index == 1) y = value;
                else z = value;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        internal static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 twice = Vector3.Cross(axis, v) * 2f;
            return v + twice * q.w + Vector3.Cross(axis, twice);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);

        /// <summary>
        /// Prints at most two decimals, as in RGBA(1, 0, 0, 1), where Unity prints a fixed number
        /// of decimals.
        /// </summary>
        public override string ToString() => $"RGBA({r:0.##}, {g:0.##}, {b:0.##}, {a:0.##})";
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size => extents * 2f;
        public Vector3 max => center + extents;

        public void Encapsulate(Vector3 point)
        {
            Vector3 low = center - extents;
            Vector3 high = max;
            for (int i = 0; i < 3; i++)
            {
                low[i] = Math.Min(low[i], point[i]);
                high[i] = Math.Max(high[i], point[i]);
            }

            center = (low + high) * 0.5f;
            extents = (high - low) * 0.5f;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin => x;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        private readonly Vector3 normal;
        private readonly float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            // The normal is kept as given, where Unity normalizes it; Raycast's enter is
            // unchanged, because the normal's length cancels in its quotient.
            normal = inNormal;
            distance = -Vector3.Dot(inNormal, inPoint);
        }

        // False when the ray runs parallel to the plane or meets it behind its origin.
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            enter = along == 0f ? 0f : (-Vector3.Dot(ray.origin, normal) - distance) / along;
            return along != 0f && enter > 0f;
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to the console instead of Unity's log; LogWarning differs only by its Warning:
        /// prefix.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }
}
