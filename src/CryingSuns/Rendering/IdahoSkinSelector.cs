/*
 * Applies a skin through the SkinMaterialSelector, preferring a non-empty overrideSkin over the
 * GameOptions setting. It checks every frame and calls the selector again only when that choice
 * changes.
 */
using UnityEngine;

namespace CryingSuns.Rendering {
	public class IdahoSkinSelector : MonoBehaviour {

		private string SkinToApply {
			get {
				if (!string.IsNullOrEmpty (overrideSkin)) {
					return overrideSkin;
				} else {
					return GameOptions.IdahoSkin;
				}
			}
		}
		private string skinId;
		[SerializeField]
		private SkinMaterialSelector skinMaterialSelector;

		[SerializeField]
		private string overrideSkin;

		private void Start () {
			RefreshSkin ();
		}

		private void Update () {
			if (skinId != SkinToApply) {
				RefreshSkin();
			}
		}

		private void RefreshSkin () {
			skinId = SkinToApply;
			skinMaterialSelector.SetSkin (skinId);
		}
	}
}
