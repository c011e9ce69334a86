/*
 * Lets a prefab hand out pooled copies of itself. The first request creates an ObjectPool for that
 * prefab, and each copy later returns itself to its pool, or is destroyed when it has none.
 */
using System;
using UnityEngine;

namespace Pool
{
    public class PooledObject : MonoBehaviour
    {
#pragma warning disable CS0649
        [NonSerialized]
        ObjectPool poolInstanceForPrefab;
#pragma warning restore CS0649

        public T GetPooledInstance<T>(Transform parent) where T : PooledObject
        {
            if (!poolInstanceForPrefab)
            {
                poolInstanceForPrefab = ObjectPool.GetPool(this);
            }
            return (T)poolInstanceForPrefab.GetObject(parent);
        }

        public ObjectPool Pool { get; set; }

        public void ReturnToPool()
        {
            if (Pool)
            {
                Pool.AddObject(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
