/*
 * Builds a screen-space silhouette texture of a set of RimLights objects and gives it to their
 * renderers as _RimLightTex. Each LateUpdate with rims enabled, the shared hidden camera copies
 * the reference camera and the objects are moved onto an isolation layer only that camera sees.
 * They are rendered through CameraTools.NoCanvasRenderWithShader with the silhouette shader and
 * returned to their layers, and a compute kernel writes its result back into the texture. With
 * rims disabled, a black texture is assigned instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Rendering
{
    public class RimGenerator : MonoBehaviour
    {
        private const int ISOLATION_LAYER = 31;

        private const string ALPHACUTOFF_PROPERTY_NAME = "_AlphaCutoff";

        /// <summary>
        /// Static, so all instances share one camera; each instance reconfigures it and points it
        /// at its own texture before rendering.
        /// </summary>
        private static Camera silhouetteCamera;

        [Header("Shader")]
        [SerializeField]
        private Shader silhouetteShader;

        [SerializeField]
        private ComputeShader directionMapShader;

        [Header("Camera")]
        [SerializeField]
        private Camera referenceCamera;

        [SerializeField]
        private int generationIterations = 3;

        [SerializeField]
        private List<RimLights> rimLightsObjects = new List<RimLights>();
        public IEnumerable<RimLights> RimLightsObjects { get { return this.rimLightsObjects; } }

        private RenderTexture silhouetteTexture;

        public Camera ReferenceCamera
        {
            get
            {
                if (null == this.referenceCamera) return Camera.main;
                else return this.referenceCamera;
            }
        }

        /// <summary>
        /// Holds each object's layer only between the isolation step and the restore step of one
        /// LateUpdate, and is cleared afterwards.
        /// </summary>
        private Dictionary<GameObject, int> previousLayerMap = new Dictionary<GameObject, int>();

        private void Start()
        {
            // An empty list falls back to a RimLights on this same object, if there is one.
            if(this.rimLightsObjects.Count == 0)
            {
                RimLights selfLightsObject = this.GetComponent<RimLights>();
                if(selfLightsObject != null)
                {
                    this.rimLightsObjects.Add(selfLightsObject);
                }
            }
        }

        public void AddLightsObject(RimLights _lightsObject)
        {
            if (!this.rimLightsObjects.Contains(_lightsObject))
            {
                this.rimLightsObjects.Add(_lightsObject);
            }
        }

        public void RemoveLightsObject(RimLights _lightsObject)
        {
            // List.Remove drops the first match and does nothing when the object is absent.
            this.rimLightsObjects.Remove(_lightsObject);
        }

        public void InitSilhouetteCamera()
        {
            if(null == RimGenerator.silhouetteCamera)
            {
                RimGenerator.silhouetteCamera = new GameObject("[Rim - Silhouette Cam]").AddComponent<Camera>();
            }
            RimGenerator.silhouetteCamera.CopyFrom(this.ReferenceCamera);
            // Disabled so it renders only when called explicitly below.
            RimGenerator.silhouetteCamera.enabled = false;
            RimGenerator.silhouetteCamera.clearFlags = CameraClearFlags.SolidColor;
            RimGenerator.silhouetteCamera.backgroundColor = Color.clear;
            // int.MinValue has only bit 31 set, so the camera culls everything except layer 31,
            // the isolation layer.
            RimGenerator.silhouetteCamera.cullingMask = int.MinValue;

            // The texture is reallocated only when missing or when the camera's pixel size has
            // changed; random write is enabled for the compute kernel.
            if (this.silhouetteTexture == null || this.silhouetteTexture.width != RimGenerator.silhouetteCamera.pixelWidth || this.silhouetteTexture.height != RimGenerator.silhouetteCamera.pixelHeight)
            {
                this.silhouetteTexture = new RenderTexture(RimGenerator.silhouetteCamera.pixelWidth, RimGenerator.silhouetteCamera.pixelHeight, 0, RenderTextureFormat.ARGB32);
                this.silhouetteTexture.filterMode = FilterMode.Point;
                this.silhouetteTexture.enableRandomWrite = true;
            }
            RimGenerator.silhouetteCamera.rect = new Rect(0, 0, 1, 1);
            RimGenerator.silhouetteCamera.targetTexture = this.silhouetteTexture;
        }
        private void LateUpdate()
        {
            if (GameOptions.RimEnabled)
            {
                this.InitSilhouetteCamera();

                //get only renderer over isolation layer, render, reset layer.
                foreach (RimLights rimLightsObject in this.rimLightsObjects)
                {
                    GameObject actualObject = rimLightsObject.gameObject;
                    // The previous layer is saved before switching, so the restore loop below can
                    // put it back.
                    this.previousLayerMap[actualObject] = actualObject.layer;
                    actualObject.layer = ISOLATION_LAYER;
                }

                float previousCutoff = Shader.GetGlobalFloat(ALPHACUTOFF_PROPERTY_NAME);
                // The cutoff is changed only around the silhouette render, and the earlier global
                // value is restored right after.
                Shader.SetGlobalFloat(ALPHACUTOFF_PROPERTY_NAME, 0.2f);
                CameraTools.NoCanvasRenderWithShader(RimGenerator.silhouetteCamera, this.silhouetteShader, "");
                Shader.SetGlobalFloat(ALPHACUTOFF_PROPERTY_NAME, previousCutoff);

                //compute
                RenderTexture tempOutput = RenderTexture.GetTemporary(this.silhouetteTexture.width, this.silhouetteTexture.height, 0, RenderTextureFormat.ARGB32);
                // The copy is bound as InputTexture while silhouetteTexture is bound as Result, so
                // the kernel's input and output are different textures.
                Graphics.Blit(this.silhouetteTexture, tempOutput);

                int kernel = this.directionMapShader.FindKernel("CSMain");

                this.directionMapShader.SetTexture(kernel, "Result", this.silhouetteTexture);
                this.directionMapShader.SetTexture(kernel, "InputTexture", tempOutput);
                this.directionMapShader.SetInt("textureWidth", this.silhouetteTexture.width);
                this.directionMapShader.SetInt("textureHeight", this.silhouetteTexture.height);
                this.directionMapShader.SetInt("maxIteration", this.generationIterations);

                uint threadsX, threadsY, threadsZ;
                this.directionMapShader.GetKernelThreadGroupSizes(kernel, out threadsX, out threadsY, out threadsZ);
                // Group counts round up so the groups cover the whole texture: 1920 wide with 8
                // threads per group gives 240, and 1080 high gives 135. The Z group count is the
                // kernel's Z thread size.
                int groupsX = Mathf.CeilToInt(this.silhouetteTexture.width / (float)threadsX);
                int groupsY = Mathf.CeilToInt(this.silhouetteTexture.height / (float)threadsY);
                int groupsZ = (int)threadsZ;
                this.directionMapShader.Dispatch(kernel, groupsX, groupsY, groupsZ);

                RenderTexture.ReleaseTemporary(tempOutput);

                // Restoring the layer and assigning the texture happen together for every object
                // isolated this frame.
                foreach (KeyValuePair<GameObject, int> pair in this.previousLayerMap)
                {
                    pair.Key.layer = pair.Value;
                    Renderer renderer = pair.Key.GetComponent<Renderer>();
                    MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
                    renderer.GetPropertyBlock(propertyBlock);
                    propertyBlock.SetTexture("_RimLightTex", this.silhouetteTexture);
                    renderer.SetPropertyBlock(propertyBlock);
                }
                this.previousLayerMap.Clear();
            }
            else
            {
                foreach (RimLights rimLightsObject in this.rimLightsObjects)
                {
                    Renderer renderer = rimLightsObject.GetComponent<Renderer>();
                    MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
                    renderer.GetPropertyBlock(propertyBlock);
                    // The black texture replaces any silhouette set while rims were enabled.
                    propertyBlock.SetTexture("_RimLightTex", Texture2D.blackTexture);
                    renderer.SetPropertyBlock(propertyBlock);
                }
            }
        }
    }
}
