/*
 * Each frame, enables this object's LensFlare only when the post-processing depth at its screen
 * position exceeds threshold. Off-screen positions sample as 1.
 */
using UnityEngine;

namespace CryingSuns.Space
{
    public class LensFlareObfuscator : MonoBehaviour
    {
        [SerializeField] private float threshold = 0.9f;
        [SerializeField] private Camera referenceCamera;

        void Update()
        {
            Vector3 worldPosition = this.transform.position;
            Vector2 screenPosition = referenceCamera.WorldToScreenPoint(worldPosition);

            bool visiblity = AmbiancePostProcessing.Instance.GetScreenPointDepth((int)screenPosition.x, (int)screenPosition.y) > threshold;
            this.GetComponent<LensFlare>().enabled = visiblity;
        }
    }
}
