/*
 * Previews a point of interest under this transform. It first destroys the current children. If
 * the POI has a prefab, it instantiates it on this object's layer with its first child at the
 * world origin; otherwise it shows the separate sphere with the POI's material and scale. A null
 * POI hides the sphere and shows nothing.
 */
using CryingSuns.Navigation;
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns
{
	public class PoiPreviewer: MonoBehaviour
	{
		#region PUBLIC METHODS

		public void SetModel(POI _poi)
		{
			transform.DestroyChildren();

			if (_poi == null)
			{
				sphere.SetActive(false);
				return;
			}

			if (_poi.MiddleObjectPrefabDef != null)
			{
				GameObject poiModel = Instantiate(_poi.MiddleObjectPrefabDef.Prefab, transform);
				poiModel.ESetLayer(gameObject.layer);
				// The prefab must have at least one child.
				poiModel.transform.GetChild(0).position = Vector3.zero;
				poiModel.transform.localScale = Vector3.one;
				poiModel.transform.GetChild(0).localScale = Vector3.one;
				sphere.SetActive(false);
			}
			else
			{
				sphere.GetComponent<MeshRenderer>().material = _poi.StellarObjectAmbianceDefinition.StellarObjectMaterial;
				sphere.transform.localScale = Vector3.one * _poi.StellarObjectAmbianceDefinition.StellarObjectLocalScale;
				sphere.SetActive(true);
			}
		}

		#endregion
		
		[SerializeField] GameObject sphere;
	}
} // End of namespace CryingSuns
