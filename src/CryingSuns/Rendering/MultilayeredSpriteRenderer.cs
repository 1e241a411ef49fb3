/*
 * Keeps the child layers of a container aligned and spread in depth every frame. Update copies one
 * rotation to every layer, taken from a reference transform or from this object, then places each
 * layer along z by its distance from a chosen middle layer. Reset finds or builds the two helper
 * children the component expects, so layersContainer must be set before Update runs.
 */
using System;
using UnityEngine;

namespace CryingSuns.Rendering
{
    [SelectionBase]
    public class MultilayeredSpriteRenderer : MonoBehaviour
    {
        private const string ROTATION_REF_OBJ_NAME = "RotationReference";

        private const string LAYERS_OBJ_NAME = "Layers";

        private const float OFFSET_FACTOR_INCREASE = 1.1f;

        [SerializeField]
        private bool skipAutoRotation;

        [SerializeField]
        private Transform layersContainer;

        [SerializeField]
        private Transform referenceForRotation;

        [SerializeField]
        [Range(0.0f, 0.1f)]
        private float zOffset;

        [SerializeField]
        private int middleLayerIndex;

        [SerializeField]
        private int initialLayerOrder;

        /// <summary>
        /// Falls back to this object's rotation when no reference transform is set.
        /// </summary>
        private Quaternion Rotation
        {
            get
            {
                if(this.referenceForRotation == null)
                {
                    return this.transform.rotation;
                }
                return this.referenceForRotation.rotation;
            }
        }

        private Vector2 GetBaseOffsetFromScreenCenter()
        {
            Camera camera = Camera.main;
            if(camera == null && Camera.allCamerasCount > 0)
            {
                camera = Camera.allCameras[0];
            }
            Vector3 screenPosition = camera.WorldToScreenPoint(this.transform.position);
            float maxOffset = 0.02f;
            float xOffset = Mathf.Lerp(-maxOffset, maxOffset, screenPosition.x / Screen.width);
            float yOffset = Mathf.Lerp(-maxOffset, maxOffset, screenPosition.y / Screen.height);
            return new Vector2(xOffset, yOffset);
        }

        private Vector2 GetBaseOffsetFromMouse()
        {
            float maxOffset = 0.002f;
            float xOffset = Mathf.Lerp(-maxOffset, maxOffset, Input.mousePosition.x / Screen.width);
            float yOffset = Mathf.Lerp(-maxOffset, maxOffset, Input.mousePosition.y / Screen.height);
            return new Vector2(xOffset, yOffset);
        }
        
        private void UpdateOffsetsFromBaseOffset()
        {
            Vector3 layerOffset = new Vector3();
            // The middle index is clamped into the child range: with 5 children and a stored value
            // of 9 it becomes 4; with no children Min gives -1, Max lifts it to 0, and the loop
            // below does nothing.
            int middleLayerIndex = Mathf.Max(Mathf.Min(this.middleLayerIndex, this.layersContainer.childCount-1), 0);
            for(var i = 0; i < this.layersContainer.childCount; i++)
            {
                // Layers before the middle move toward negative z and those after toward positive
                // z: with zOffset 0.01, middle 2 and 5 layers, layer 0 sits at z -0.02, layer 2 at
                // 0 and layer 4 at 0.02. Each layer's whole local position is replaced, x and y
                // included.
                layerOffset = Vector3.back * this.zOffset * (middleLayerIndex - i);
                this.layersContainer.GetChild(i).localPosition = layerOffset;
            }
        }

        private void Update()
        {
            if (!this.skipAutoRotation)
            {
                // World rotation is assigned, so layers match the reference regardless of the
                // container's own rotation.
                foreach (Transform layer in this.layersContainer)
                {
                    layer.rotation = this.Rotation;
                }
            }
            this.UpdateOffsetsFromBaseOffset();
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset; children named by
        /// the two constants are reused if found, otherwise created under this object with identity
        /// local transforms.
        /// </summary>
        private void Reset()
        {
            this.referenceForRotation = this.transform.Find(ROTATION_REF_OBJ_NAME);
            if (this.referenceForRotation == null)
            {
                var refObject = new GameObject(ROTATION_REF_OBJ_NAME);
                refObject.transform.SetParent(this.transform);
                refObject.transform.localPosition = Vector3.zero;
                refObject.transform.localRotation = Quaternion.identity;
                refObject.transform.localScale = Vector3.one;
                this.referenceForRotation = refObject.transform;
            }
            this.layersContainer = this.transform.Find(LAYERS_OBJ_NAME);
            if (this.layersContainer == null)
            {
                var containerObject = new GameObject(LAYERS_OBJ_NAME);
                containerObject.transform.SetParent(this.transform);
                containerObject.transform.localPosition = Vector3.zero;
                containerObject.transform.localRotation = Quaternion.identity;
                containerObject.transform.localScale = Vector3.one;
                this.layersContainer = containerObject.transform;
            }
        }

        /// <summary>
        /// Reset all layers' positions (but not the rotation).
        /// </summary>
        public void ResetLayersPosition()
        {
            // These zeroed positions last only until the next Update, which recomputes every
            // layer's depth offset.
            foreach (Transform layer in this.layersContainer)
            {
                layer.localPosition = Vector3.zero;
            }
        }
    }
}
