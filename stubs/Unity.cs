// Stand-in for Unity, the engine that hosts the game and the plug-in: a plain stand-in with the members that
// the plug-in, the example and the other stand-ins call. It draws nothing; its objects are all active.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // Unity calls an object's Awake, public or not, as the object comes to life.
        internal void RunAwake()
        {
            GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType);
            component.name = name;
            component.gameObject = this;
            components.Add(component);
            component.RunAwake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // This object's components first, then each child's, depth first, as Unity orders them.
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T));
            instance.RunAwake();
            return instance;
        }
    }

    public class Renderer : Component
    {
    }

    public class Mesh : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader of that name, unlike Unity, which gives null for a shader it
        /// can't find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    // An asset bundle here is a zip archive of the assets' files under their paths.
    public class AssetBundle : Object
    {
        private readonly HashSet<string> assetPaths;

        private AssetBundle(IEnumerable<string> assetPaths)
        {
            this.assetPaths = new HashSet<string>(assetPaths, StringComparer.OrdinalIgnoreCase);
        }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                return new AssetBundle(archive.Entries.Select(entry => entry.FullName));
            }
        }

        // As Unity, takes the asset's path in any case and with either slash, and answers null when the bundle lacks it.
        public T LoadAsset<T>(string name) where T : Object
        {
            string path = name.Replace('\\', '/');
            if (!assetPaths.Contains(path))
            {
                return null;
            }
            T asset = (T)Activator.CreateInstance(typeof(T));
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }
    }

    /// <summary>
    /// Empty in this stub; Unity's Debug has Log, LogWarning and LogError.
    /// </summary>
    public static class Debug
    {
    }
}
