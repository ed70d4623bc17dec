using System.Collections;

using UnityEngine;

namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Added by PoolManager.Spawn to return the object to the pool after its lifetime.
    /// </summary>
    public class Despawn : MonoBehaviour
    {
        public void Initialize(float lifetime)
        {
            StartCoroutine(DespawnAfter(lifetime));
        }

        private IEnumerator DespawnAfter(float lifetime)
        {
            yield return new WaitForSeconds(lifetime);

            PoolManager.instance.Despawn(transform);
        }
    }
}
