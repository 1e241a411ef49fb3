/*
 * Pillarboxes wide screens. At Start, a camera wider than targetAspectRatio is narrowed to that
 * ratio and centred; otherwise it keeps the full viewport.
 */
using UnityEngine;

namespace CryingSuns.Rendering
{
    [RequireComponent(typeof(Camera))]
    public class WideScreenPillarBars : MonoBehaviour
    {
        [SerializeField]
        float targetAspectRatio = 16f / 9f;

        void Start()
        {
            Camera camera = GetComponent<Camera>();
            
            if (camera.aspect - targetAspectRatio < Mathf.Epsilon) {
                camera.rect = new Rect(0f, 0f, 1f, 1f);
            }
            else {
                // At 21:9 (about 2.333) against 16:9, ratio ≈ 0.762 and offset ≈ 0.238, so the
                // viewport starts at x ≈ 0.119 with width ≈ 0.762.
                float ratio = targetAspectRatio / camera.aspect;
                float offset = 1f - ratio;
                camera.rect = new Rect(offset / 2, 0, 1f - offset, 1);
            }
        }
    }

}
