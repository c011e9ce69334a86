/*
 * Keeps deactivated copies of one prefab for reuse. GetObject takes the most recently returned
 * copy or instantiates a new one, and AddObject deactivates a copy and parks it under the pool's
 * own GameObject, which GetPool creates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pool
{
    public class ObjectPool : MonoBehaviour
    {
        private readonly List<PooledObject> availableObjects = new List<PooledObject>();

        private PooledObject prefab;

        public static ObjectPool GetPool(PooledObject prefab)
        {
            GameObject obj = new GameObject(prefab.name + " Pool");
            ObjectPool pool = obj.AddComponent<ObjectPool>();
            pool.prefab = prefab;
            return pool;
        }

        /// <summary>
        /// Takes from the end of the list so removal is cheap; with three copies waiting, index 2
        /// is reused and two remain.
        /// </summary>
        public PooledObject GetObject(Transform parent)
        {
            PooledObject instance;
            int lastAvailableIndex = availableObjects.Count - 1;
            if (lastAvailableIndex >= 0)
            {
                instance = availableObjects[lastAvailableIndex];
                availableObjects.RemoveAt(lastAvailableIndex);
                // A reused copy keeps whatever transform it had when returned, so its local
                // position, rotation and scale are reset to the prefab's.
                instance.transform.SetParent(parent, false);
                instance.transform.localPosition = prefab.transform.localPosition;
                instance.transform.localRotation = prefab.transform.localRotation;
                instance.transform.localScale = prefab.transform.localScale;
                instance.gameObject.SetActive(true);
            }
            else
            {
                instance = Instantiate(prefab, parent, false);
                // Only new instances need this back-reference; reused ones received it when they
                // were first created here.
                instance.Pool = this;
            }
            return instance;
        }

        public void AddObject(PooledObject obj)
        {
            obj.gameObject.SetActive(false);
            obj.transform.SetParent(transform);
            availableObjects.Add(obj);
        }
    }
}
