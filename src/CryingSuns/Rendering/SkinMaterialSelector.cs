/*
 * Applies a named skin to a Spine SkeletonMecanim character found among its children. The skin's
 * material replaces the skeleton's default atlas material through the skeleton's material override
 * table. The skin's replacement colour becomes the MaxColor of a SpriteColorReplacement in the
 * children. Both components are looked up once, inactive objects included, and then cached.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Spine.Unity;

namespace CryingSuns.Rendering
{
public class SkinMaterialSelector : MonoBehaviour
{
    [System.Serializable]
    public struct Skin {
        public string id;
        public Material material;
        public Color replacementColor;
    }

    [SerializeField]
    Skin[] skins;

    SkeletonMecanim skinSkeletonMecanim;
    SpriteColorReplacement skinSpriteColorReplacement;

    SkeletonMecanim SkinSkeletonMecanin
    {
        get {
            if (skinSkeletonMecanim == null) {
                skinSkeletonMecanim = GetComponentInChildren<SkeletonMecanim>(true);
            }
            return skinSkeletonMecanim;
        }
    }
    SpriteColorReplacement SkinSpriteColorReplacement
    {
        get {
            if (skinSpriteColorReplacement == null) {
                skinSpriteColorReplacement = GetComponentInChildren<SpriteColorReplacement>(true);
            }
            return skinSpriteColorReplacement;
        }
    }
    /// <summary>
    /// The primary material of the first atlas asset is treated as the default that overrides are
    /// keyed on.
    /// </summary>
    Material DefaultMaterial => SkinSkeletonMecanin.SkeletonDataAsset.atlasAssets[0].PrimaryMaterial;

    //=============================================================
    //	SETTER METHODS
    //=============================================================

    public void SetSkin(string _id) {
        bool foundSkin = false;

        foreach (Skin skin in skins) {
            // The first skin with a matching id is applied and the search stops.
            if (skin.id == _id) {
                if (SkinSkeletonMecanin != null) {
                    // Replace the main material: skin.material basically
                    if (DefaultMaterial != skin.material) {
                        skinSkeletonMecanim.CustomMaterialOverride[DefaultMaterial] = skin.material;
                    } else {
                        skinSkeletonMecanim.CustomMaterialOverride.Remove(DefaultMaterial);
                    }
                }

                if (SkinSpriteColorReplacement != null) {
                    skinSpriteColorReplacement.MaxColor = skin.replacementColor;
                }

                foundSkin = true;
                break;
            }
        }

        // An unknown id only triggers an assertion; nothing else is changed.
        if (!foundSkin) {
            Assert.IsTrue(foundSkin, "Skin " + _id + " doesn't exist for character " + gameObject.name);
        }
    }
}
}
