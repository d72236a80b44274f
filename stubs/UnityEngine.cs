// Stand-in for the Unity engine (UnityEngine and the Addressables package): only the members that
// the plugin and the host example call, with no rendering behind them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // Unity's truth test: false for a missing object.
        public static implicit operator bool(Object obj) => !(obj is null);
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Every object is active here, so includeInactive changes nothing.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndBelow(transform).SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();

        private static IEnumerable<Transform> SelfAndBelow(Transform transform) =>
            new[] { transform }.Concat(transform.children.SelectMany(SelfAndBelow));

        // Calls the named method, whatever its access, on each component that has it.
        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
            {
                component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
            }
        }
    }

    public class MonoBehaviour : Component { }

    public class Renderer : Component { }

    public class Light : Component { }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Mesh : Object { }

    public class Sprite : Object { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    // Stands in for a built asset bundle: the text placeholder lists the asset paths, one a line,
    // after comment lines starting with '#'. Each listed asset is a blank one of the type asked for.
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0 && !line.StartsWith("#"))
                    {
                        bundle.assets.Add(line.Trim(), null);
                    }
                }
            }
            return bundle;
        }

        // The same asset comes back on every call for a path; a path the bundle does not list gives null.
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assets.TryGetValue(name, out Object asset))
            {
                return null;
            }
            if (asset == null)
            {
                asset = Activator.CreateInstance<T>();
                asset.name = Path.GetFileNameWithoutExtension(name.Replace('\\', '/'));
                assets[name] = asset;
            }
            return asset as T;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        private readonly TObject result;

        internal AsyncOperationHandle(TObject result)
        {
            this.result = result;
        }

        // Game assets are registered in memory, so the load is already complete.
        public TObject WaitForCompletion() => result;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<object, object> assetsByKey = new Dictionary<object, object>();

        // For the host: makes a game asset loadable under its key.
        public static void Register(object key, object asset) => assetsByKey[key] = asset;

        // An unknown key gives the default, null for an asset.
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>(assetsByKey.TryGetValue(key, out object asset) ? (TObject)asset : default);
    }
}
