/*
 * Applies a stellar object ambiance definition to the first Renderer found on this object or its
 * children, which is looked up lazily and cached. It sets that renderer's shared material, world
 * rotation and uniform local scale. Assigning sharedMaterial assigns the asset itself rather than
 * a per-renderer instance.
 */
using CryingSuns.Tools;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Space
{
	public class StellarObjectViz : MonoBehaviour
	{

		Renderer stellarObjectRenderer = null;
		public Renderer StellarObjectRenderer
		{
			get
			{
				if (stellarObjectRenderer == null)
				{
					stellarObjectRenderer = GetComponentInChildren<Renderer>();
				}
				return stellarObjectRenderer;
			}
		}


		public void ApplyAmbianceDefinition(StellarObjectAmbianceDefinition _ambianceDefinition)
		{
			//Apply the stellar object definition
			Assert.IsNotNull(_ambianceDefinition, "No ambiance definition found.");

			if (_ambianceDefinition != null)
			{
				StellarObjectRenderer.sharedMaterial = _ambianceDefinition.StellarObjectMaterial;
				StellarObjectRenderer.transform.eulerAngles = _ambianceDefinition.StellarObjectRotation;
				float localScale = _ambianceDefinition.StellarObjectLocalScale;
				StellarObjectRenderer.transform.localScale = localScale * Vector3.one;			
			}

		}

	}

}
