// Stand-in for the Unity engine, which cannot be had here: the members the add-on calls, with Unity's
// null rule, hierarchy, Instantiate and a plain life cycle. EngineLoop.RunFrame is the stand-in's loop.
// Objects under an inactive parent (the game's prefabs, bundle assets, Jotunn's clones) do not run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private int id = ++nextId;
        internal bool destroyed;
        private string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => id;
        internal void NewIdentity() => id = ++nextId;

        // Unity's null rule: a destroyed object equals null and is false.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a ? a : null, b ? b : null);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => id;
        public override string ToString() => name;

        public static GameObject Instantiate(GameObject original, Transform parent = null, bool instantiateInWorldSpace = false)
        {
            GameObject copy = GameObject.Copy(original, parent);
            copy.name = original.name + "(Clone)";
            if (instantiateInWorldSpace) copy.transform.position = original.transform.position;
            copy.Wake();
            return copy;
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject gameObject && gameObject)
            {
                gameObject.transform.Attach(null);
                gameObject.Destroy();
            }
            else if (obj is Component component && component)
            {
                component.gameObject.components.Remove(component);
                component.Destroy();
            }
        }

        /// <summary>
        /// Only scripts that have been awoken are listed here, so engine components such as Light
        /// or Renderer are never found, and a script whose object was deactivated later still is;
        /// Unity returns every loaded active object of the type.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.Live.OfType<T>().Where(o => o).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Here only the first activation awakes scripts: deactivating sends no OnDisable, and
        /// reactivating sends no second OnEnable, unlike Unity, which sends both each time.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(gameObject => gameObject.components.OfType<T>()).ToArray();

        private IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children)
                foreach (GameObject descendant in child.gameObject.Tree(includeInactive)) yield return descendant;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            Wake();
            return component;
        }

        /// <summary>Awakes the scripts of an active hierarchy that have not run yet.</summary>
        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToArray()) script.Begin();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Wake();
        }

        internal void Destroy()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Destroy();
            foreach (Component component in components.ToArray()) component.Destroy();
            transform.destroyed = destroyed = true;
        }

        /// <summary>
        /// Copies a hierarchy as Instantiate does: engine component state and scripts' public fields are
        /// copied, scripts' private fields start fresh.
        /// </summary>
        internal static GameObject Copy(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { layer = original.layer, activeSelf = original.activeSelf };
            Transform from = original.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            to.Attach(parent);
            foreach (Component component in original.components) copy.components.Add(component.CloneFor(copy));
            foreach (Transform child in from.children) Copy(child.gameObject, to);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal virtual Component CloneFor(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.NewIdentity();
            copy.gameObject = owner;
            return copy;
        }

        internal virtual void Destroy() => destroyed = true;
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent ? parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localRotation * Vector3.Scale(point, localScale) + localPosition;
            return parent ? parent.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(localRotation) * ((parent ? parent.InverseTransformPoint(point) : point) - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        /// <summary>Finds a direct child by name, or a descendant by a path such as "a/b".</summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found.children.FirstOrDefault(child => child.name == part);
                if (!found) return null;
            }
            return found;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            Attach(newParent);
            if (worldPositionStays) position = world;
            gameObject.Wake();
        }

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public int GetSiblingIndex() => parent ? parent.children.IndexOf(this) : 0;

        public void SetSiblingIndex(int index)
        {
            if (!parent) return;
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here: changing it sends neither OnEnable nor OnDisable, which Unity sends.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        private bool started;
        private readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        /// <summary>Runs the routine to its first yield now, then one step a frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) coroutines.Add(routine);
        }

        internal void StepCoroutines()
        {
            foreach (IEnumerator routine in coroutines.ToArray())
                if (!routine.MoveNext()) coroutines.Remove(routine);
        }

        /// <summary>
        /// Start is never sent here, though Unity sends it before a script's first Update.
        /// </summary>
        internal void Begin()
        {
            if (started) return;
            started = true;
            EngineLoop.Live.Add(this);
            Send("Awake");
            if (enabled) Send("OnEnable");
        }

        /// <summary>Calls one of Unity's messages (Awake, Update, ...) where the script has it.</summary>
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);

        /// <summary>
        /// Only public fields are copied, by reference, so a public List or array is shared between
        /// original and copy; Unity serializes and deep-copies such fields, copies private
        /// SerializeField ones too, and skips fields it cannot serialize.
        /// </summary>
        internal override Component CloneFor(GameObject owner)
        {
            var copy = (MonoBehaviour)Activator.CreateInstance(GetType());
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) field.SetValue(copy, field.GetValue(this));
            copy.enabled = enabled;
            copy.gameObject = owner;
            return copy;
        }

        internal override void Destroy()
        {
            if (started && !destroyed) Send("OnDestroy");
            base.Destroy();
        }
    }

    /// <summary>
    /// The stand-in's loop: each call of RunFrame is one frame. Update, then one step of each coroutine,
    /// then LateUpdate, on every running script.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        public static void RunFrame()
        {
            Live.RemoveAll(script => !script);
            MonoBehaviour[] running = Live.ToArray();
            foreach (MonoBehaviour script in running) if (script && script.isActiveAndEnabled) script.Send("Update");
            // Coroutines pause while the script is disabled or its object inactive, and resume
            // afterwards; in Unity they keep running when only the script is disabled and stop for
            // good when the object is deactivated.
            foreach (MonoBehaviour script in running) if (script && script.isActiveAndEnabled) script.StepCoroutines();
            foreach (MonoBehaviour script in running) if (script && script.isActiveAndEnabled) script.Send("LateUpdate");
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed here, so every frame advances 0.02 seconds, where Unity's value changes from frame
        /// to frame.
        /// </summary>
        public static float deltaTime => 0.02f;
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

        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:F3}, {y:F3}, {z:F3})";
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

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            Vector3 twice = Vector3.Cross(axis, v) * 2f;
            return v + twice * q.w + Vector3.Cross(axis, twice);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, LinuxPlayer }

    public static class Application
    {
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
    }

    public sealed class Light : Behaviour
    {
        public float intensity = 1f, range = 10f;
    }

    public sealed class ParticleSystem : Component
    {
        private float startSize = 1f, rateOverTime = 10f, rateOverDistance;
        private bool shapeEnabled = true;

        public int particleCount { get; private set; }
        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>
        /// No particles are simulated here: the count only grows through Emit and only Clear resets
        /// it, whereas Unity's particles expire and its systems emit on their own.
        /// </summary>
        public void Emit(int count) => particleCount += count;

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) system.particleCount = 0;
        }

        // The modules are structs that write through to their system, as Unity's are.
        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) => this.system = system;
            public float startSizeMultiplier { get => system.startSize; set => system.startSize = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) => this.system = system;
            public bool enabled { get => system.shapeEnabled; set => system.shapeEnabled = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) => this.system = system;
            public float rateOverTimeMultiplier { get => system.rateOverTime; set => system.rateOverTime = value; }
            public float rateOverDistanceMultiplier { get => system.rateOverDistance; set => system.rateOverDistance = value; }
        }
    }

    public class Renderer : Component
    {
        // Replaced, never changed in place, so copies of a renderer may share it.
        private Material[] materials = new Material[0];
        public bool enabled = true, forceRenderingOff;

        public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); }
        public Material sharedMaterial { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class Material : Object
    {
        public Shader shader;

        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
        }

        public bool HasProperty(string propertyName) => shader && shader.properties.Contains(propertyName);
    }

    public sealed class Shader : Object
    {
        internal readonly string[] properties;

        public Shader(string name, params string[] properties)
        {
            this.name = name;
            this.properties = properties;
        }
    }

    public sealed class Mesh : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class Rigidbody : Component { }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        /// <summary>The point of the box nearest to position, in world space; position itself when inside.</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position) - center, half = size * 0.5f;
            local = new Vector3(Clamp(local.x, half.x), Clamp(local.y, half.y), Clamp(local.z, half.z));
            return transform.TransformPoint(local + center);
        }

        private static float Clamp(float value, float half) => Math.Max(-half, Math.Min(half, value));
    }

    /// <summary>
    /// Reads the placeholder bundle format: UTF-8 text, one object a line, its path from the prefab root,
    /// then the names of its component types. Its prefabs sit under an inactive object, so they do not run.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private readonly GameObject assets = new GameObject("AssetBundle");

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle();
            bundle.assets.SetActive(false);
            foreach (string line in Encoding.UTF8.GetString(binary).Split('\n'))
            {
                string[] words = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                int slash = words[0].LastIndexOf('/');
                var asset = new GameObject(words[0].Substring(slash + 1));
                asset.transform.SetParent(slash < 0 ? bundle.assets.transform : bundle.assets.transform.Find(words[0].Substring(0, slash)), false);
                foreach (string typeName in words.Skip(1))
                    asset.AddComponent(typeof(AssetBundle).Assembly.GetType(typeName) ?? typeof(AssetBundle).Assembly.GetType("UnityEngine." + typeName));
            }
            return bundle.assets.transform.children.Count > 0 ? bundle : null;
        }

        public T LoadAsset<T>(string name) where T : Object =>
            assets.transform.children.FirstOrDefault(asset => asset.name == name)?.gameObject as T;
    }
}
