/*
 * Rebuilds the system background from an ambiance definition. It destroys the existing children,
 * sets the scene ambient light, and creates one layer prefab per background layer, which then
 * moves itself with the mouse.
 */
using UnityEngine;
using UnityEngine.UI;
using CryingSuns.Tools;

namespace CryingSuns.Space
{
    public class AmbianceBackgroundViz : MonoBehaviour
    {
        [SerializeField] private AmbianceBackgroundLayerViz backgroundLayerVizPrefab;

        public void Init(SystemAmbianceDefinition _ambianceDefinition)
        {
            HierarchyTools.DestroyChildren(this.transform);
            RenderSettings.ambientLight = _ambianceDefinition.AmbianceLightColor;

            foreach (AmbianceBackgroundLayer layer in _ambianceDefinition.BackgroundLayers)
            {
                AmbianceBackgroundLayerViz instance = Instantiate(backgroundLayerVizPrefab, this.transform);
                RectTransform rectTransform = instance.GetComponent<RectTransform>();
                // Size is set only here. The position set here is replaced by the parallax
                // position inside Init, and Init writes color and material again.
                rectTransform.anchoredPosition = layer.StartPosition;
                rectTransform.sizeDelta = layer.Size;
                rectTransform.eulerAngles = new Vector3(0, 0, layer.Rotation);

                Image image = instance.GetComponent<Image>();
                image.color = layer.LayerColor;
                image.material = layer.LayerMaterial;

                instance.Init(layer);
            }
        }
    }
}
