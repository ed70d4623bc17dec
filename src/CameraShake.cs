using System.Collections;

using UnityEngine;

namespace VALRINIA.BlockTower
{
    // Put this script on the camera
    public class CameraShake : MonoBehaviour
    {
        [Header("Settings")]
        public float ShakeDuration = 0.2f;          // Time the camera shakes
        public float ShakeAmount = 0.1f;            // Largest offset from the camera's position

        private Vector3 restPosition;               // Where the camera goes back to

        public static CameraShake instance;

        void Awake()
        {
            instance = this;

            restPosition = transform.localPosition;
        }

        public IEnumerator ShakeCamera()
        {
            float time = 0;
            while (time < ShakeDuration)
            {
                time += Time.deltaTime;
                transform.localPosition = restPosition + new Vector3(Random.Range(-ShakeAmount, ShakeAmount), Random.Range(-ShakeAmount, ShakeAmount), 0);

                yield return null;
            }

            transform.localPosition = restPosition;
        }
    }
}
