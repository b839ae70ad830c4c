// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Events,
// UnityEngine.SceneManagement): a plain stand-in, not a rebuild, with only the members that the
// scripts and the host example call. Positions are screen pixels. EngineHost is the engine's
// player loop, for the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Clones the object with its components (field values copied) and children, at the root.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            // MemberwiseClone copies every field of each component, private ones too, while
            // Unity's Instantiate copies only serialized fields.
            GameObject clone = original.Clone(null);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// <summary>
        /// Marks a GameObject; the player loop removes it and its children at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            ((GameObject)obj).destroyed = true;
        }

        public static T FindObjectOfType<T>()
        {
            return EngineHost.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        internal bool destroyed;
        internal List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, where a new GameObject in Unity gets a
            // plain Transform.
            transform = AddComponent<RectTransform>();
            EngineHost.Objects.Add(this);
        }

        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes: unlike Unity, no OnEnable or OnDisable is called.
            _active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // Unlike Unity, no Awake or OnEnable runs when a component is added; only EngineHost
            // calls Start and Update.
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            T component = GetComponent<T>();
            for (int i = 0; component == null && i < transform.childCount; i++)
            {
                component = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            }
            return component;
        }

        /// <summary>
        /// The first active GameObject of that name, or null.
        /// </summary>
        public static GameObject Find(string name)
        {
            // Matches the whole name only, where Unity also reads a name containing '/' as a path
            // through the hierarchy.
            return EngineHost.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject clone = (GameObject)MemberwiseClone();
            clone.components = components.Select(c => c.Copy(clone)).ToList();
            clone.transform = clone.GetComponent<Transform>();
            clone.transform.SetParent(parent);
            EngineHost.Objects.Add(clone);
            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone(clone.transform);
            }
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        internal virtual Component Copy(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    /// <summary>
    /// Has no enabled flag, unlike Unity's Behaviour, so a behaviour is turned off only with its
    /// GameObject.
    /// </summary>
    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// There is no clip: once played, the source counts as playing.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }

    /// <summary>
    /// A child's position is its parent's transform applied to its local position, scale and
    /// rotation.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion localRotation = Quaternion.identity;
        internal List<Transform> children = new List<Transform>();
        private Transform _parent;

        public Transform parent => _parent;
        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            // A root object gives 0 here; in Unity it gives its place among the scene's root
            // objects.
            return _parent == null ? 0 : _parent.children.IndexOf(this);
        }

        /// <summary>
        /// Keeps the local position, scale and rotation.
        /// </summary>
        public void SetParent(Transform parent)
        {
            // Nothing is recomputed, so the object moves with its new parent, unlike Unity, whose
            // SetParent(parent) keeps the world position by default.
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
        }

        internal override Component Copy(GameObject owner)
        {
            Transform copy = (Transform)base.Copy(owner);
            copy.children = new List<Transform>();
            copy._parent = null;
            return copy;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(localRotation) * ((_parent == null ? position : _parent.InverseTransformPoint(position)) - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        /// <summary>
        /// Centred on the pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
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

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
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

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>
        /// Rotates around z, then x, then y, in degrees.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            return AxisAngle(0, 1, 0, y) * AxisAngle(1, 0, 0, x) * AxisAngle(0, 0, 1, z);
        }

        private static Quaternion AxisAngle(float x, float y, float z, float degrees)
        {
            double half = degrees * Math.PI / 360;
            float sin = (float)Math.Sin(half);
            return new Quaternion(x * sin, y * sin, z * sin, (float)Math.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion rotated = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(rotated.x, rotated.y, rotated.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class ColorUtility
    {
        /// <summary>
        /// Reads #RRGGBB and #RRGGBBAA; anything else gives false.
        /// </summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            uint value;
            // Unity also reads #RGB, #RGBA and colour names such as "red"; here those give false.
            if (htmlString == null || htmlString[0] != '#' || (htmlString.Length != 7 && htmlString.Length != 9)
                || !uint.TryParse(htmlString.Substring(1), NumberStyles.AllowHexSpecifier, null, out value))
            {
                return false;
            }
            if (htmlString.Length == 7)
            {
                value = value << 8 | 0xFF;
            }
            color = new Color((value >> 24) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            return string.Concat(new[] { color.r, color.g, color.b, color.a }.Select(c => ((int)Math.Round(c * 255)).ToString("X2")));
        }
    }

    public class Sprite : Object
    {
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920 by 1080, where Unity reports the actual screen or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return _random.Next(minInclusive, maxExclusive);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + _random.Next(int.MaxValue) / (float)(int.MaxValue - 1) * (maxInclusive - minInclusive);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Always one sixtieth of a second, where Unity measures each frame's real duration.
        /// </summary>
        public static float deltaTime => 1f / 60;
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these two keys exist, with the same numbers as in Unity's KeyCode.
        /// </summary>
        Escape = 27,
        Space = 32
    }

    public static class Input
    {
        internal static KeyCode[] keysDown = new KeyCode[0];

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Values are kept as text; GetInt reads 0 and GetString "" where there is none.
    /// </summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Held in memory only: unlike Unity, nothing is written to disk, so values last for one
        /// run.
        /// </summary>
        private static readonly Dictionary<string, string> _prefs = new Dictionary<string, string>();

        public static int GetInt(string key)
        {
            int value;
            return _prefs.TryGetValue(key, out string text) && int.TryParse(text, out value) ? value : 0;
        }

        public static string GetString(string key)
        {
            return _prefs.TryGetValue(key, out string text) ? text : "";
        }

        public static void SetString(string key, string value)
        {
            _prefs[key] = value;
        }

        public static void DeleteAll()
        {
            _prefs.Clear();
        }
    }

    /// <summary>
    /// The engine's player loop, driven by the host.
    /// </summary>
    public static class EngineHost
    {
        public static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly HashSet<MonoBehaviour> _started = new HashSet<MonoBehaviour>();

        /// <summary>
        /// Runs one frame with these keys pressed: Start once before a behaviour's first Update,
        /// then Update on every behaviour whose GameObject is active in the hierarchy.
        /// </summary>
        public static void RunFrame(params KeyCode[] keys)
        {
            Time.time += Time.deltaTime;
            Input.keysDown = keys;
            List<MonoBehaviour> starting;
            while ((starting = ActiveBehaviours().Where(b => !_started.Contains(b)).ToList()).Count > 0)
            {
                foreach (MonoBehaviour behaviour in starting)
                {
                    _started.Add(behaviour);
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in ActiveBehaviours().ToList())
            {
                Call(behaviour, "Update");
            }
            foreach (GameObject destroyed in Objects.Where(IsDestroyed).ToList())
            {
                destroyed.transform.SetParent(null);
                Objects.Remove(destroyed);
            }
            Input.keysDown = new KeyCode[0];
        }

        /// <summary>
        /// Clears the objects, time and the scene asked for, for a new scene.
        /// </summary>
        public static void Clear()
        {
            Objects.Clear();
            _started.Clear();
            Time.time = 0;
            SceneManager.requestedScene = null;
        }

        private static IEnumerable<MonoBehaviour> ActiveBehaviours()
        {
            return Objects.Where(o => o.activeInHierarchy && !o.destroyed).SelectMany(o => o.components.OfType<MonoBehaviour>());
        }

        private static bool IsDestroyed(GameObject gameObject)
        {
            return gameObject.destroyed || (gameObject.transform.parent != null && IsDestroyed(gameObject.transform.parent.gameObject));
        }

        private static void Call(MonoBehaviour behaviour, string method)
        {
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction _calls;

        public void AddListener(UnityAction call)
        {
            _calls += call;
        }

        public void Invoke()
        {
            _calls?.Invoke();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Image : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1);
        public Sprite sprite;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();

        /// <summary>
        /// Listeners added at run time are not copied to a clone.
        /// </summary>
        internal override Component Copy(GameObject owner)
        {
            Button copy = (Button)base.Copy(owner);
            copy.onClick = new UnityEvent();
            return copy;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// The scene last asked for; the host ends the scene when it is set.
        /// </summary>
        public static string requestedScene { get; internal set; }

        public static void LoadScene(string sceneName)
        {
            // Only records the name, where Unity replaces the current scene with the named one.
            requestedScene = sceneName;
        }
    }
}
