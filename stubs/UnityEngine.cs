// Stand-in for the Unity engine, which these machines lack: not the engine, only the members that
// the game's scripts in src/ and the example host call, with the player loop that the host drives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The player loop: the host sets how a scene is built and runs the frames.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Builds the named scene's objects, as the engine reads them from the scene's file.
        /// </summary>
        public static Action<string> BuildScene;

        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            var behaviours = GameObject.scene.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            // Only Start and Update are called, unlike Unity, which also runs Awake, OnEnable,
            // LateUpdate and the other messages.
            foreach (var behaviour in behaviours.Where(b => !b.started && b.gameObject.activeInHierarchy))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (var behaviour in behaviours.Where(b => b.started && b.gameObject.activeInHierarchy))
                behaviour.Call("Update");

            var load = SceneManager.pending;
            if (load == null) return;
            SceneManager.pending = null;
            foreach (var gone in GameObject.scene.Where(o => !o.keepOnLoad).ToList())
                MonoBehaviour.DestroyImmediate(gone);
            BuildScene(load);
        }
    }

    public class GameObject
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad, destroyed;
        public readonly string name;
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Components on inactive objects are returned too, unlike Unity's FindObjectsOfType, which
        /// skips inactive objects by default.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Component => scene.SelectMany(o => o.components).OfType<T>().ToArray();

        public void SendMessage(string methodName, object value)
        {
            // A message with no receiver is dropped silently here, whereas Unity's default option
            // logs an error for it.
            foreach (var behaviour in components.OfType<MonoBehaviour>())
                behaviour.GetType().GetMethod(methodName, MonoBehaviour.AnyMethod)?.Invoke(behaviour, new[] { value });
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Transform : Component
    {
        /// <summary>
        /// These are plain fields that never update one another, unlike Unity, where setting
        /// position changes localPosition and parenting keeps them in step.
        /// </summary>
        public Transform parent;
        public Vector3 position, localPosition;
        public Quaternion rotation = new Quaternion(0, 0, 0, 1), localRotation = new Quaternion(0, 0, 0, 1);
    }

    public class MonoBehaviour : Component
    {
        internal const BindingFlags AnyMethod = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal bool started;

        internal void Call(string method) => GetType().GetMethod(method, AnyMethod, Type.EmptyTypes)?.Invoke(this, null);

        public static void DestroyImmediate(GameObject target)
        {
            // Only the target is removed and its children stay in the scene, unlike Unity, which
            // destroys the whole hierarchy.
            target.destroyed = true;
            GameObject.scene.Remove(target);
        }

        public static void DontDestroyOnLoad(GameObject target) => target.keepOnLoad = true;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class Material
    {
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;

        public Vector2 GetTextureOffset(string name) => offsets.GetValueOrDefault(name);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString() => $"({x:0.000}, {y:0.000})";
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

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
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

        /// <summary>
        /// Turns along the shorter arc; near-equal rotations are blended linearly.
        /// </summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w, sign = dot < 0 ? -1 : 1;
            float wa = 1 - t, wb = t * sign;
            if (Math.Abs(dot) < 0.9995f)
            {
                float angle = MathF.Acos(Math.Abs(dot)), sin = MathF.Sin(angle);
                wa = MathF.Sin((1 - t) * angle) / sin;
                wb = MathF.Sin(t * angle) / sin * sign;
            }
            var q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
            float length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }
    }

    public static class Mathf
    {
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Log10(float f) => MathF.Log10(f);
    }

    public static class Time
    {
        /// <summary>
        /// The length of the frame being run, in seconds.
        /// </summary>
        public static float deltaTime { get; internal set; }
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        /// <summary>
        /// An int from min up to, but not including, max.
        /// </summary>
        public static int Range(int min, int max) => generator.Next(min, max);
    }

    /// <summary>
    /// Ints by key, read from a file in the data folder at their first use there and written back
    /// by Save.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints;
        static string readFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, int> Ints
        {
            get
            {
                if (readFrom != FilePath)
                {
                    readFrom = FilePath;
                    ints = File.Exists(readFrom)
                        ? File.ReadAllLines(readFrom).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
                        : new Dictionary<string, int>();
                }
                return ints;
            }
        }

        public static bool HasKey(string key) => Ints.ContainsKey(key);

        public static int GetInt(string key) => Ints.GetValueOrDefault(key);

        public static void SetInt(string key, int value) => Ints[key] = value;

        public static void Save() => File.WriteAllLines(FilePath, Ints.Select(pair => pair.Key + "=" + pair.Value));
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "soul-ferry");

        /// <summary>
        /// The game's data folder, made if missing. Tests point it at a temporary folder.
        /// </summary>
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(dataPath).FullName;
            set => dataPath = value;
        }

        /// <summary>
        /// Set by Quit, so that the host ends the game.
        /// </summary>
        public static bool hasQuit { get; private set; }

        /// <summary>
        /// Only a flag is set here, while Unity's Quit closes the player.
        /// </summary>
        public static void Quit() => hasQuit = true;
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }
}
