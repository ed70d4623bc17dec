using System.Collections.Generic;

using UnityEngine;

namespace VALRINIA.BlockTower
{
    // Attach the script into an empty gameobject
    public class PoolManager : MonoBehaviour
    {
        [Header("Cache")]
        public int PreSpawnAmount;                                  // Amount of object to pool beforehand
        public Transform[] PrespawnObject;                          // Object that will be pool
        public static PoolManager instance;

        /// <summary>
        /// Keyed by prefab Transform; each list holds every instance made from that prefab, active
        /// or not.
        /// </summary>
        private Dictionary<Transform, List<Transform>> objectPool = new Dictionary<Transform, List<Transform>>();       // Key and list of objects

        private void Awake()
        {
            instance = this;

            for (int i = 0; i < PrespawnObject.Length; i++)
            {
                objectPool.Add(PrespawnObject[i], new List<Transform>());

                // Prespawn all the objects that will be use before the game starts
                for (int j = 0; j < PreSpawnAmount; j++)
                {
                    Transform preSpawnObject = Instantiate(PrespawnObject[i]);          // Spawn an object
                    preSpawnObject.gameObject.SetActive(false);                                  // Set false so that it wont get instantiate right away
                    preSpawnObject.parent = transform;                                           // Store as a child for organizing
                    objectPool[PrespawnObject[i]].Add(preSpawnObject);                                   // Store as pool object
                }
            }
        }

        public Transform Spawn(Transform obj, Vector3 pos, Quaternion rot)
        {
            // Passing the prefab itself as parent tells the full overload to leave the parent
            // unchanged.
            return Spawn(obj, pos, rot, obj.transform, 0f);
        }

        public Transform Spawn(Transform obj, Vector3 pos, Quaternion rot, Transform parent)
        {
            return Spawn(obj, pos, rot, parent, 0f);
        }

        public Transform Spawn(Transform obj, Vector3 pos, Quaternion rot, Transform parent, float lifetime)
        {
            // First check if object will be null or not
            if (obj == null)
                return null;

            Transform spawnObj = null;      // Keep temporary variable to spawn

            // Check if the object key is exist or not
            if (!objectPool.ContainsKey(obj))
            {
                objectPool.Add(obj, new List<Transform>());           // Create a brand new list if dont have any key for that object
            }

            objectPool[obj].RemoveAll(pooled => pooled == null);          // Drop instances destroyed along with a parent

            // The loop does not break, so the last inactive instance in the list is reused.
            for (int i = 0; i < objectPool[obj].Count; i++)
            {
                if (!objectPool[obj][i].gameObject.activeSelf)           // Search for dormant objects
                {
                    spawnObj = objectPool[obj][i];                      // Store them in temporary variable until a new instance is made
                }
            }

            if (spawnObj == null)           // If no dormant object found then create a new instance
            {
                spawnObj = Instantiate(obj);
                objectPool[obj].Add(spawnObj);        // Add to the pool
            }

            spawnObj.position = pos;        // Set desired position
            spawnObj.rotation = rot;        // Set desired rotation
         
            // Child object that return false when equals null in hierarchy
            if (parent != obj.transform)
                spawnObj.parent = parent;   // Set desired parent
            
            spawnObj.gameObject.SetActive(true);        // Set it active to appear in the game

            // Lifespan for a certain duration
            if (lifetime > 0f)
            {
                // A lifetime above zero adds a Despawn component or reuses an existing one, which
                // then handles removing the object.
                Despawn despawnScript = spawnObj.gameObject.GetComponent<Despawn>();
                if (despawnScript == null)
                    despawnScript = spawnObj.gameObject.AddComponent<Despawn>();

                despawnScript.Initialize(lifetime);
            }

            return spawnObj;
        }

        public void Despawn(Transform spawnObj)
        {
            Despawn(spawnObj, true);
        }

        /// <summary>
        /// Objects are only deactivated, never destroyed, and stay in their pool list for reuse.
        /// The default overload also parents them back under the pool object.
        /// </summary>
        public void Despawn(Transform spawnObj, bool reParent)
        {
            // Get parent object as a pool
            if (reParent)
                spawnObj.parent = transform;

            // These object are not destroy but turn off and save it for future use
            spawnObj.gameObject.SetActive(false);
        }
    }
}
