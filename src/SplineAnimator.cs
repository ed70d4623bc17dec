using System.Collections.Generic;

using UnityEngine;

namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Leans the tower by the running average offset. The bottom block stands straight and each block
    /// above turns a larger share of the lean about its pivot, so the tower bends toward the top.
    /// </summary>
    public class SplineAnimator : MonoBehaviour
    {
        [Header("Settings")]
        public float MaxTiltAngle = 10f;            // Lean of the top block at 100% average offset
        public float TiltSpeed = 2f;                // Speed to ease into a new lean

        private List<Block> blocks = new List<Block>();
        private float blockHeight;                  // Height of the bottom block, which stands straight
        private float towerHeight;
        private float currentTilt;
        private float targetTilt;

        public static SplineAnimator instance;

        void Awake()
        {
            instance = this;
        }

        public void Initialize(float startingHeight)
        {
            blockHeight = startingHeight;
            towerHeight = 0;
            blocks.Clear();
            currentTilt = targetTilt = 0;
        }

        /// <summary>
        /// Adds the placed block on top, or drops the top block when null
        /// </summary>
        public void SetBlock(Block block)
        {
            if (block != null)
            {
                blocks.Add(block);
                towerHeight += block.meshHeight;
            }
            else if (blocks.Count > 0)
            {
                towerHeight -= blocks[blocks.Count - 1].meshHeight;
                blocks.RemoveAt(blocks.Count - 1);
            }
        }

        /// <summary>
        /// Lean toward direction by the average offset percent
        /// </summary>
        public void RecalculateTiltAmount(float offset, Vector3 direction)
        {
            // Turning about z leans a positive angle to the left
            targetTilt = MaxTiltAngle * offset / 100f * (direction == Vector3.right ? -1 : 1);
        }

        void Update()
        {
            currentTilt = Mathf.Lerp(currentTilt, targetTilt, Time.deltaTime * TiltSpeed);

            float span = towerHeight - blockHeight;
            float height = 0;

            for (int i = 0; i < blocks.Count; i++)
            {
                height += blocks[i].meshHeight;
                float share = span > 0 ? (height - blockHeight) / span : 0;

                blocks[i].mainPivot.localRotation = Quaternion.Euler(0, 0, currentTilt * share);
            }
        }
    }
}
