// Stand-in for Unity Addressables: key registry, asset loading and instantiation (synchronous).
using System;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public partial class InvalidKeyException : Exception
    {
        public object Key { get; private set; }
        public Type Type { get; private set; }

        public InvalidKeyException(object key, Type type) : base("No Location found for Key=" + key + ", Type=" + type)
        {
            Key = key;
            Type = type;
        }
    }

    public interface IKeyEvaluator
    {
        object RuntimeKey { get; }
    }

    public static partial class Addressables
    {
        private static readonly Dictionary<object, Object> s_Registry = new Dictionary<object, Object>();
        private static readonly HashSet<GameObject> s_Instances = new HashSet<GameObject>();
        private static readonly Dictionary<GameObject, AsyncOperationHandle<GameObject>> s_InstanceHandles = new Dictionary<GameObject, AsyncOperationHandle<GameObject>>();
        private static readonly ResourceManager s_ResourceManager = new ResourceManager();
        private static readonly StandInResourceLocator s_Locator = new StandInResourceLocator();

        public static void StandInRegister(object key, Object asset)
        {
            s_Registry[NormalizeKey(key)] = asset;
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

        /// <summary>
        /// Loading finishes before this returns, so the handle is already done, unlike
        /// Addressables, whose loads complete asynchronously.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (TryFind(key, out Object asset) && asset is TObject typed)
            {
                return Completed(typed, null, "LoadAssetAsync " + key);
            }
            return Completed<TObject>(default, new InvalidKeyException(NormalizeKey(key), typeof(TObject)), "LoadAssetAsync " + key);
        }

        /// <summary>
        /// The instance is created before this returns. trackHandle is ignored and every instance
        /// is tracked for ReleaseInstance, unlike Addressables, where false leaves the instance
        /// untracked.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            if (!TryFind(key, out Object asset) || !(asset is GameObject prefab))
            {
                return Completed<GameObject>(null, new InvalidKeyException(NormalizeKey(key), typeof(GameObject)), "InstantiateAsync " + key);
            }
            GameObject instance = Object.Instantiate(prefab, parent, instantiateInWorldSpace);
            return TrackInstance(instance, key);
        }

        private static AsyncOperationHandle<GameObject> TrackInstance(GameObject instance, object key)
        {
            AsyncOperationHandle<GameObject> handle = Completed(instance, null, "InstantiateAsync " + key);
            s_Instances.Add(instance);
            s_InstanceHandles[instance] = handle;
            return handle;
        }

        /// <summary>
        /// This only invalidates the handles to the operation and unloads nothing, unlike
        /// Addressables, which lowers the asset's reference count and unloads it at zero.
        /// </summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            ((AsyncOperationHandle)handle).ReleaseOperation();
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

        private sealed partial class StandInResourceLocator : IResourceLocator
        {
        }
    }

    [Serializable]
    public partial class AssetReference : IKeyEvaluator
    {
        [SerializeField]
        private string m_AssetGUID = string.Empty;
        [SerializeField]
        private string m_SubObjectName;

        public AssetReference() { }

        public virtual object RuntimeKey => string.IsNullOrEmpty(m_SubObjectName) ? m_AssetGUID : m_AssetGUID + "[" + m_SubObjectName + "]";

        public override string ToString() => "[" + m_AssetGUID + "]";
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
    }
}
