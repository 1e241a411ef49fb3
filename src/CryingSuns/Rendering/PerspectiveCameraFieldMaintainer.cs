/*
 * Sets the perspective camera's vertical field of view each LateUpdate so that at least minWidth
 * by minHeight pixels, at pixelsPerUnit, fit at targetDistance from the camera. Assigning
 * FieldOfView turns the requested angle into a new targetDistance and recomputes. With
 * useAnimatedCameraFOV, any outside change to the camera's angle is fed back the same way.
 * Disabling restores targetFOV.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Rendering
{
    [RequireComponent(typeof(Camera))]
    public class PerspectiveCameraFieldMaintainer : MonoBehaviour
    {
        public const float REFERENCE_DISTANCE = 9.353f;

        public const float REFERENCE_PIXELS_PER_UNIT = 100f;

        private const int DEFAULT_MIN_WIDTH = 1920;

        private const int DEFAULT_MIN_HEIGHT = 1080;

        [SerializeField]
        private float pixelsPerUnit = 100f;

        [SerializeField]
        private int minWidth = 1920;

        [SerializeField]
        private int minHeight = 1080;

        [SerializeField]
        private float targetDistance = REFERENCE_DISTANCE;

        [SerializeField]
        private float targetFOV = 60f;

        [SerializeField]
        private bool useAnimatedCameraFOV;

        private Camera referenceCamera;
        /// <summary>
        /// Starts at -1, so with animated FOV on, the first LateUpdate treats the camera's current
        /// angle as a request.
        /// </summary>
        private float lastComputedFOV = -1f;
        public Camera ReferenceCamera
        {
            get
            {
                if (this.referenceCamera == null)
                {
                    this.referenceCamera = this.GetComponent<Camera>();
                }
                Assert.IsFalse(this.referenceCamera.orthographic, "Camera " + this.referenceCamera.name + " should not be set as orthographic");
                return this.referenceCamera;
            }
        }

        public float OriginalTargetFOV
        {
            get
            {
                return this.targetFOV;
            }
        }

        public float FieldOfView
        {
            get
            {
                return this.ReferenceCamera.fieldOfView;
            }
            set
            {
                // The angle finally set equals the requested one only when minHeight decides the
                // height, that is when aspect is at least minWidth/minHeight.
                this.targetDistance = this.ComputeTargetDistance(value);
                this.UpdateReferenceCameraFOV();
            }
        }

        private float ComputeTargetDistance(float _fov)
        {
            // With defaults, the half height is 1080/100/2 = 5.4 units, and a 60 degree angle
            // gives 5.4/tan(30°) = 9.353, the REFERENCE_DISTANCE value.
            float halfFrustumHeight = this.minHeight / this.pixelsPerUnit / 2f;
            float fieldOfViewDegreesToRadians = _fov * 0.5f * Mathf.Deg2Rad;
            return halfFrustumHeight / Mathf.Tan(fieldOfViewDegreesToRadians);
        }

        private void UpdateReferenceCameraFOV()
        {
            Camera referenceCamera = this.ReferenceCamera;
            // The visible height is the larger of minWidth over aspect and minHeight. At 16:9 that
            // is 1080 px, a 5.4 unit half height, atan(5.4/9.353) = 30° and 60° overall. At 4:3 it
            // is 1440 px, about 37.6° and 75.2° overall. 57.29578 converts radians to degrees.
            float halfFrustumHeight = Mathf.Atan(Mathf.Max(this.minWidth / referenceCamera.aspect, this.minHeight) / this.pixelsPerUnit / 2f / this.targetDistance) * 57.29578f;
            float fieldOfView = halfFrustumHeight * 2f;
            referenceCamera.fieldOfView = fieldOfView;
            this.lastComputedFOV = referenceCamera.fieldOfView;
        }

        private void Reset()
        {
            this.pixelsPerUnit = REFERENCE_PIXELS_PER_UNIT;
            this.targetFOV = this.ReferenceCamera.fieldOfView;
            this.minWidth = DEFAULT_MIN_WIDTH;
            this.minHeight = DEFAULT_MIN_HEIGHT;
            this.targetDistance = this.ComputeTargetDistance(this.targetFOV);
        }

        private void LateUpdate()
        {
            if (this.useAnimatedCameraFOV && !Mathf.Approximately(this.ReferenceCamera.fieldOfView, this.lastComputedFOV))
            {
                this.FieldOfView = this.ReferenceCamera.fieldOfView;
            } else
            {
                this.UpdateReferenceCameraFOV();
            }
        }

        private void OnDisable()
        {
            this.ReferenceCamera.fieldOfView = this.targetFOV;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;

            // Translate gizmos to camera position.
            Gizmos.matrix = this.transform.localToWorldMatrix;

            Gizmos.DrawFrustum(Vector3.zero, this.ReferenceCamera.fieldOfView, this.targetDistance, 0, this.ReferenceCamera.aspect);
            Gizmos.DrawWireCube(Vector3.forward * this.targetDistance, Vector3.one * 0.1f);
        }
    }
}
