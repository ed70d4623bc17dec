using System.Collections;
using UnityEngine;

namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Settings for scrolling props, with a spawn height window, side, spacing and speed.
    /// </summary>
    public class Prop : MonoBehaviour
    {
        [Header("Horizontal Option")]
        public float FromHeight;                        // Spawn when reach this amount
        public float ToHeight = 20f;                    // Despawn when higher than this amount

        [Header("Vertical Option")]
        public PropSpawnSide propSpawnSide;             // Determine which side to spawn, randomly if None selected
        public float PropMinDistance = 5f;              // Minimum space distance
        public float PropMaxDistance = 10f;             // Maximum space distance
        public float MaxOffsetRange = 5f;               // Maximum height distance from screen
        public float MinOffsetRange;                    // Minimum height distance from screen

        [Header("Direction")]
        public bool RandomDirection;                    // Decide which direction to move
        public float FowardMoveSpeed;                   // Speed to move

        [Header("Settings")]
        public int MaxOccurrence = 10;                  // Total spawn amount

        public IEnumerator MoveProp(float spawnOffset)
        {
            // Move foward when below under spawn offset
            while (this != null && gameObject.activeSelf)     // Signal to stop
            {
                // Moves along its local forward axis only while below spawnOffset. The loop stops
                // once the object is deactivated by despawning.
                if (transform.position.y < spawnOffset)
                    transform.Translate(Vector3.forward * FowardMoveSpeed * Time.deltaTime);                               // Move foward for the illusion position when containe with parent

                yield return null;
            }
        }
    }
}
