using UnityEngine;

namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Plays the block sounds where they happen.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        [Header("Block Placement")]
        public AudioClip GroundBlockPlacement;      // First block on the ground
        public AudioClip NormalBlockPlacement;      // Every block placed on the tower
        public AudioClip GoodBlockPlacement;        // Within the good offset
        public AudioClip PerfectBlockPlacement;     // Within the perfect offset
        public AudioClip BadBlockPlacement;         // Misplaced block, round lost

        private AudioSource soundSource;

        public static AudioManager instance;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Makes the source that the sounds play through
        /// </summary>
        public void Initialize()
        {
            soundSource = new GameObject("3D Sound").AddComponent<AudioSource>();
            soundSource.transform.SetParent(transform);
        }

        /// <summary>
        /// Play clip at world position
        /// </summary>
        public void Play3DSoundFX(AudioClip clip, Vector3 position)
        {
            soundSource.transform.position = position;
            soundSource.PlayOneShot(clip);
        }
    }
}
