/*
 * Wobbles the object around a base orientation. Each frame an angle grows by rotationFactor times
 * elapsed time; X and Y swing by sine and cosine of that angle, and Z stays offset by a fixed
 * amount. Freeze saves the speed and turns on a 0.99 per-frame decay; Restart restores the saved
 * speed and turns the decay off.
 */
using UnityEngine;

namespace CryingSuns
{

    public class GraphRotation : MonoBehaviour
    {
        #region Fields

        [SerializeField] private Vector3 angleQuantity = new Vector3(20f, 20f, 20f);
        [SerializeField] private Vector3 initialAngleQuantity = new Vector3(20f, 20f, 20f);

        [SerializeField] private float rotationFactor = 1f;
        private float deceleration = 1f;

        private float angle = 0;

        private float tempRotationFactor;

        #endregion

        #region CallbacksSteering

        void Update()
        {
            angle += Time.deltaTime * rotationFactor;

            if (rotationFactor > 0)
            {
                // The clamp keeps the speed in 0..1, so inspector values above 1 drop to 1 on the
                // first frame. Under Freeze, a speed of 1 falls to about 0.37 after 100 frames.
                rotationFactor *= deceleration;
                rotationFactor = Mathf.Clamp01(rotationFactor);
            }

            float y = Mathf.Cos(angle);
            float x = Mathf.Sin(angle);

            transform.rotation = Quaternion.Euler(initialAngleQuantity.x - x * angleQuantity.x, initialAngleQuantity.y + y * angleQuantity.y,
                initialAngleQuantity.z + angleQuantity.z);
        }

        #endregion
        #region PublicMethods

        public void Freeze(Vector3 poiPosition)
        {
            // Restart brings back the speed saved by the most recent Freeze call.
            tempRotationFactor = rotationFactor;
            deceleration = .99f;
        }

        public void Restart()
        {
            rotationFactor = tempRotationFactor;
            deceleration = 1f;
        }

        #endregion
    }
}
