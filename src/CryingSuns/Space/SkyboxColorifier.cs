/*
 * Each frame, writes the inspector tint into the skybox material cached at Start whenever the
 * current skybox's tint differs from it.
 */
using UnityEngine;

namespace CryingSuns.Space
{
	public class SkyboxColorifier : MonoBehaviour
	{
		[SerializeField]
		Color skyboxTint;

		Material skyboxMaterial = null;
		MaterialPropertyBlock materialPropertyBlock;

		void Start()
		{
			skyboxMaterial = RenderSettings.skybox;
		}

		void Update()
		{
			if (skyboxTint != RenderSettings.skybox.GetColor("_Tint"))
			{
				skyboxMaterial.SetColor("_Tint", skyboxTint);
			}
		}
	}
}
