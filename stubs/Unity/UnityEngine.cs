// Заглушка движка Unity (UnityEngine): только то, что вызывают скрипты из src/, без физики и отрисовки.
// Класс Engine — часть хоста: загрузка сцены, кадры, касания и кнопки, которые подаёт example/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class SerializeFieldAttribute : Attribute { }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion { public static Quaternion identity => new Quaternion(); }

    public class Object
    {
        public string name;
        /// <summary>
        /// Unity calls Awake on the clone's scripts at once; this stub never sends Awake or Start
        /// to a clone.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clone = new GameObject(original.name + "(Clone)") { tag = original.tag };
            foreach (var c in original.components.Where(c => !(c is Transform)))
                clone.Add(c.CloneFor(clone));
            clone.transform.position = position;
            return clone;
        }
        /// <summary>
        /// Removes the object at once; Unity destroys it only after the current frame's updates.
        /// </summary>
        public static void Destroy(Object obj) => Engine.live.Remove(obj as GameObject);
        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public GameObject(string name)
        {
            this.name = name;
            transform = Add(new Transform());
            Engine.live.Add(this);
        }
        internal T Add<T>(T c) where T : Component { c.gameObject = this; components.Add(c); return c; }
        public Component AddComponent(Type type) => Add((Component)Activator.CreateInstance(type));
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
        public void SetActive(bool value) => activeSelf = value;
        /// <summary>
        /// A tag that is not defined gives an empty array here; Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.live.Where(g => g.activeSelf && g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        internal Component CloneFor(GameObject owner) { var c = (Component)MemberwiseClone(); c.gameObject = owner; return c; }
    }

    public class Transform : Component
    {
        public Vector3 position;
        /// <summary>
        /// Always points along y here; in Unity it follows the rotation.
        /// </summary>
        public Vector3 up => new Vector3(0, 1, 0);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Unity stops a coroutine when its object is deactivated; here only a destroyed owner
        /// stops it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Step(this, routine);
    }

    public class Camera : Behaviour { public float orthographicSize = 5f; }

    public class Collider2D : Behaviour { }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        // Физики нет: импульс только прибавляется к скорости, которую читает хост.
        public Vector3 velocity;
        /// <summary>
        /// The mode is ignored, whereas Unity scales Force by mass and time step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode2D mode) => velocity = velocity + force;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Each collider is treated as the single point at its transform; Unity tests the
        /// collider's shape.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector3 point, float radius) =>
            Engine.live.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<Collider2D>())
                .Where(c => Math.Pow(c.transform.position.x - point.x, 2) + Math.Pow(c.transform.position.y - point.y, 2) <= radius * radius)
                .ToArray();
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        internal static float time;
    }

    public static class Input
    {
        internal static HashSet<string> pressed = new HashSet<string>(), down = new HashSet<string>();
        public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);
        public static void Press(string buttonName) => pressed.Add(buttonName);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool quit { get; internal set; }
        public static readonly List<string> openedUrls = new List<string>();
        public static void Quit() { Console.WriteLine("Application.Quit"); quit = true; }
        public static void OpenURL(string url) { Console.WriteLine("Application.OpenURL " + url); openedUrls.Add(url); }
    }

    public static class PlayerPrefs
    {
        // Хранятся в файле в рабочей папке, чтобы рекорд пережил перезапуск.
        const string file = "player.prefs";
        static Dictionary<string, string> prefs;
        static Dictionary<string, string> Prefs => prefs ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();
        static void Save() => File.WriteAllLines(file, Prefs.Select(p => p.Key + "\t" + p.Value));
        /// <summary>
        /// Every set writes the file at once; Unity writes prefs on Save or when the application
        /// quits.
        /// </summary>
        static void Set(string key, string value) { Prefs[key] = value; Save(); }
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) ? v : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) =>
            Prefs.TryGetValue(key, out var v) ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value.ToString());
        public static void SetFloat(string key, float value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }
    }

    // Хост: вызывает сообщения компонентов по имени, как Unity.
    public static class Engine
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, float at)> coroutines = new List<(MonoBehaviour, IEnumerator, float)>();

        static IEnumerable<MonoBehaviour> Behaviours() =>
            live.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        public static void Send(Component target, string message, params object[] args)
        {
            var method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try { method?.Invoke(target, args); }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
        }

        // Объект вне сцены: префаб, с которого Instantiate делает копии.
        public static GameObject Prefab(string name, string tag)
        {
            var prefab = new GameObject(name) { tag = tag };
            live.Remove(prefab);
            return prefab;
        }

        // Awake всех новых компонентов, затем их Start.
        public static void Load()
        {
            var fresh = Behaviours().Where(awoken.Add).ToList();
            fresh.ForEach(b => Send(b, "Awake"));
            fresh.ForEach(b => Send(b, "Start"));
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.down = Input.pressed;
            Input.pressed = new HashSet<string>();
            foreach (var b in Behaviours()) Send(b, "FixedUpdate");
            foreach (var b in Behaviours()) Send(b, "Update");
            foreach (var c in coroutines.Where(c => c.at <= Time.time).ToList())
            {
                coroutines.Remove(c);
                if (live.Contains(c.owner.gameObject)) Step(c.owner, c.routine);
            }
        }

        internal static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            try
            {
                if (routine.MoveNext())
                    coroutines.Add((owner, routine, Time.time + (routine.Current is WaitForSeconds w ? w.seconds : 0)));
            }
            catch (Exception e) { Console.WriteLine(e); }
        }

        // Хост сообщает о касании: OnTriggerEnter2D у всех скриптов объекта.
        public static void Contact(GameObject target, Collider2D other)
        {
            foreach (var b in target.components.OfType<MonoBehaviour>().ToList()) Send(b, "OnTriggerEnter2D", other);
        }

        // Пустой мир для новой сцены.
        public static void Clear()
        {
            live.Clear(); awoken.Clear(); coroutines.Clear();
            Time.time = 0; Input.pressed.Clear(); Input.down.Clear();
            Application.quit = false; Application.openedUrls.Clear();
            Advertisements.Advertisement.Reset();
        }
    }
}
