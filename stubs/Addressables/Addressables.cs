// Stand-in for Unity Addressables: key registry, asset loading and instantiation (synchronous).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public partial class InvalidKeyException : Exception
    {
        public object Key { get; private set; }
        public Type Type { get; private set; }

        public InvalidKeyException(object key) : this(key, typeof(object)) { }

        public InvalidKeyException(object key, Type type) : base("No Location found for Key=" + key + ", Type=" + type)
        {
            Key = key;
            Type = type;
        }
    }

    public interface IKeyEvaluator
    {
        object RuntimeKey { get; }
        bool RuntimeKeyIsValid();
    }

    public static partial class Addressables
    {
        public enum MergeMode
        {
            None = 0,
            UseFirst = 0,
            Union = 1,
            Intersection = 2
        }

        private static readonly Dictionary<object, Object> s_Registry = new Dictionary<object, Object>();
        private static readonly HashSet<GameObject> s_Instances = new HashSet<GameObject>();
        private static readonly Dictionary<GameObject, AsyncOperationHandle<GameObject>> s_InstanceHandles = new Dictionary<GameObject, AsyncOperationHandle<GameObject>>();
        private static readonly ResourceManager s_ResourceManager = new ResourceManager();
        private static readonly StandInResourceLocator s_Locator = new StandInResourceLocator();

        public static ResourceManager ResourceManager => s_ResourceManager;
        public static IEnumerable<IResourceLocator> ResourceLocators => new IResourceLocator[] { s_Locator };
        public static string RuntimePath => "Library/com.unity.addressables/aa";

        public static void StandInRegister(object key, Object asset)
        {
            s_Registry[NormalizeKey(key)] = asset;
        }

        public static void StandInUnregister(object key)
        {
            s_Registry.Remove(NormalizeKey(key));
        }

        public static void StandInClear()
        {
            s_Registry.Clear();
            s_Instances.Clear();
            s_InstanceHandles.Clear();
        }

        private static object NormalizeKey(object key)
        {
            if (key is IKeyEvaluator evaluator)
            {
                return evaluator.RuntimeKey;
            }
            return key;
        }

        private static bool TryFind(object key, out Object asset)
        {
            asset = null;
            return key != null && s_Registry.TryGetValue(NormalizeKey(key), out asset);
        }

        private static AsyncOperationHandle<T> Completed<T>(T result, Exception exception, string debugName)
        {
            AsyncOperationBase<T> op = new AsyncOperationBase<T>();
            op.m_DebugName = debugName ?? string.Empty;
            op.Complete(result, exception == null, exception);
            if (exception != null)
            {
                Debug.LogError(exception.Message);
            }
            return new AsyncOperationHandle<T>(op);
        }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() => Completed<IResourceLocator>(s_Locator, null, "InitializationOperation");

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync(bool autoReleaseHandle) => InitializeAsync();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (TryFind(key, out Object asset) && asset is TObject typed)
            {
                return Completed(typed, null, "LoadAssetAsync " + key);
            }
            return Completed<TObject>(default, new InvalidKeyException(NormalizeKey(key), typeof(TObject)), "LoadAssetAsync " + key);
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            return LoadAssetsAsync(new[] { key }, callback, MergeMode.Union);
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback, bool releaseDependenciesOnFailure)
        {
            return LoadAssetsAsync(key, callback);
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IEnumerable keys, Action<TObject> callback, MergeMode mode, bool releaseDependenciesOnFailure = true)
        {
            List<TObject> results = new List<TObject>();
            List<object> missing = new List<object>();
            foreach (object key in keys)
            {
                if (TryFind(key, out Object asset) && asset is TObject typed)
                {
                    if (!results.Contains(typed))
                    {
                        results.Add(typed);
                    }
                }
                else
                {
                    missing.Add(key);
                }
            }
            bool failed = results.Count == 0 || (mode == MergeMode.Intersection && missing.Count > 0);
            if (failed)
            {
                object failedKey = missing.Count > 0 ? missing[0] : null;
                return Completed<IList<TObject>>(null, new InvalidKeyException(failedKey, typeof(TObject)), "LoadAssetsAsync");
            }
            if (callback != null)
            {
                foreach (TObject result in results)
                {
                    callback(result);
                }
            }
            return Completed<IList<TObject>>(results, null, "LoadAssetsAsync");
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            if (!TryFind(key, out Object asset) || !(asset is GameObject prefab))
            {
                return Completed<GameObject>(null, new InvalidKeyException(NormalizeKey(key), typeof(GameObject)), "InstantiateAsync " + key);
            }
            GameObject instance = Object.Instantiate(prefab, parent, instantiateInWorldSpace);
            return TrackInstance(instance, key);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true)
        {
            if (!TryFind(key, out Object asset) || !(asset is GameObject prefab))
            {
                return Completed<GameObject>(null, new InvalidKeyException(NormalizeKey(key), typeof(GameObject)), "InstantiateAsync " + key);
            }
            GameObject instance = Object.Instantiate(prefab, position, rotation, parent);
            return TrackInstance(instance, key);
        }

        private static AsyncOperationHandle<GameObject> TrackInstance(GameObject instance, object key)
        {
            AsyncOperationHandle<GameObject> handle = Completed(instance, null, "InstantiateAsync " + key);
            s_Instances.Add(instance);
            s_InstanceHandles[instance] = handle;
            return handle;
        }

        public static void Release<TObject>(TObject obj)
        {
            if (obj is GameObject go && s_Instances.Contains(go))
            {
                ReleaseInstance(go);
            }
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            ((AsyncOperationHandle)handle).ReleaseOperation();
        }

        public static void Release(AsyncOperationHandle handle)
        {
            handle.ReleaseOperation();
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            if (ReferenceEquals(instance, null) || !s_Instances.Remove(instance))
            {
                return false;
            }
            if (s_InstanceHandles.TryGetValue(instance, out AsyncOperationHandle<GameObject> handle))
            {
                s_InstanceHandles.Remove(instance);
                ((AsyncOperationHandle)handle).ReleaseOperation();
            }
            if (instance != null)
            {
                Object.Destroy(instance);
            }
            return true;
        }

        public static bool ReleaseInstance(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
            {
                return false;
            }
            GameObject instance = handle.Result as GameObject;
            if (!ReferenceEquals(instance, null) && s_Instances.Contains(instance))
            {
                return ReleaseInstance(instance);
            }
            handle.ReleaseOperation();
            return true;
        }

        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle) => ReleaseInstance((AsyncOperationHandle)handle);

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            List<IResourceLocation> locations = new List<IResourceLocation>();
            if (s_Locator.Locate(key, type, out IList<IResourceLocation> found))
            {
                locations.AddRange(found);
            }
            return Completed<IList<IResourceLocation>>(locations, null, "LoadResourceLocationsAsync");
        }

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) => Completed(0L, null, "GetDownloadSizeAsync");

        internal static IEnumerable<object> RegisteredKeys => s_Registry.Keys;

        internal static Object RegisteredAsset(object key) => TryFind(key, out Object asset) ? asset : null;

        private sealed partial class StandInResourceLocator : IResourceLocator
        {
            public string LocatorId => "AddressablesMainContentCatalog";
            public IEnumerable<object> Keys => RegisteredKeys;

            public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
            {
                locations = null;
                Object asset = RegisteredAsset(key);
                if (asset == null || (type != null && !type.IsInstanceOfType(asset)))
                {
                    return false;
                }
                locations = new List<IResourceLocation> { new StandInResourceLocation(NormalizeKey(key).ToString(), asset.GetType()) };
                return true;
            }
        }

        private sealed partial class StandInResourceLocation : IResourceLocation
        {
            public StandInResourceLocation(string key, Type type)
            {
                PrimaryKey = key;
                InternalId = key;
                ResourceType = type;
            }

            public string InternalId { get; }
            public string PrimaryKey { get; }
            public string ProviderId => "StandIn";
            public Type ResourceType { get; }
            public object Data => null;
            public bool HasDependencies => false;
            public IList<IResourceLocation> Dependencies => new List<IResourceLocation>();
            public int DependencyHashCode => 0;
            public int Hash(Type resultType) => PrimaryKey.GetHashCode() * 31 + (resultType == null ? 0 : resultType.GetHashCode());
        }
    }

    [Serializable]
    public partial class AssetReference : IKeyEvaluator
    {
        [SerializeField]
        private string m_AssetGUID = string.Empty;
        [SerializeField]
        private string m_SubObjectName;
        private AsyncOperationHandle m_Operation;

        public AssetReference() { }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public virtual object RuntimeKey => string.IsNullOrEmpty(m_SubObjectName) ? m_AssetGUID : m_AssetGUID + "[" + m_SubObjectName + "]";
        public virtual string AssetGUID => m_AssetGUID;
        public virtual string SubObjectName { get => m_SubObjectName; set => m_SubObjectName = value; }
        public AsyncOperationHandle OperationHandle => m_Operation;
        public virtual Object Asset => m_Operation.IsValid() ? m_Operation.Result as Object : null;
        public bool IsDone => m_Operation.IsDone;

        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);
        public bool IsValid() => m_Operation.IsValid();

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (m_Operation.IsValid())
            {
                throw new Exception("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
            }
            AsyncOperationHandle<TObject> handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            m_Operation = handle;
            return handle;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace, true);
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            return Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent, true);
        }

        public virtual void ReleaseAsset()
        {
            if (m_Operation.IsValid())
            {
                Addressables.Release(m_Operation);
            }
            m_Operation = default;
        }

        public virtual void ReleaseInstance(GameObject obj) => Addressables.ReleaseInstance(obj);

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public partial class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
    }

    [Serializable]
    public partial class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    using UnityEngine.ResourceManagement.ResourceLocations;

    public interface IResourceLocator
    {
        string LocatorId { get; }
        IEnumerable<object> Keys { get; }
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        string ProviderId { get; }
        IList<IResourceLocation> Dependencies { get; }
        int Hash(Type resultType);
        int DependencyHashCode { get; }
        bool HasDependencies { get; }
        object Data { get; }
        string PrimaryKey { get; }
        Type ResourceType { get; }
    }
}
