/*
 * Resizes the orthographic camera on this object each LateUpdate so that at least minWidth by
 * minHeight world units stay visible.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Rendering
{
    [RequireComponent(typeof(Camera))]
    public class OrthographicCameraFieldMaintainer : MonoBehaviour
    {
        [SerializeField]
        private float referenceSize = 5.4f;

        [SerializeField]
        private float minWidth = 19.2f;

        [SerializeField]
        private float minHeight = 10.8f;

        private Camera referenceCamera;
        private Camera ReferenceCamera
        {
            get
            {
                if (this.referenceCamera == null)
                {
                    this.referenceCamera = this.GetComponent<Camera>();
                }
                return this.referenceCamera;
            }
        }

        private void LateUpdate()
        {
            Camera referenceCamera = this.ReferenceCamera;
            Assert.IsTrue(referenceCamera.orthographic, "Camera " + referenceCamera.name + " should be set as orthographic");
            // With defaults at 16:9, 5.4*2*1.778 = 19.2, dividing back gives 10.8 and size 5.4; at
            // 4:3, 14.4 is below 19.2, so the height is 19.2/1.333 = 14.4 and the size 7.2.
            float height = Mathf.Max(Mathf.Max(this.referenceSize * 2 * referenceCamera.aspect, this.minWidth) / referenceCamera.aspect, this.minHeight);
            referenceCamera.orthographicSize = height / 2;
        }
    }
}
