/*
 * Shows a generic officer portrait by activating either a female or male Spine skeleton and giving
 * it a material picked at random from that gender's list. RandomizeContent hides both skeletons,
 * picks and applies the material, activates the chosen skeleton and records it in
 * SelectedSkeleton. The on-demand path also picks the gender from a random bool and reuses the
 * stored Randomizer across activations once one exists.
 */
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;
using Spine.Unity;

namespace CryingSuns
{
    public class GenericOfficerRandomizer : MonoBehaviour
    {
        [SerializeField] private bool randomizeOnActivation;

        [Header("Female")]
        [SerializeField] private GameObject femaleSkeleton;
        [SerializeField] private Material[] femaleMaterials;

        [Header("Male")]
        [SerializeField] private GameObject maleSkeleton;
        [SerializeField] private Material[] maleMaterials;

        public GameObject SelectedSkeleton { get; private set; }
        public SeededRandomizer Randomizer { get; private set; }

        [ContextMenu("Randomize")]
        private void RandomizeContentOnDemand()
        {
            if(Randomizer == null)
                Randomizer = new SeededRandomizer();
            // The random bool becomes enum value 1 or 0, so which gender each maps to depends on
            // PersonGender's numbering.
            PersonGender gender = (PersonGender)(Randomizer.BoolValue ? 1 : 0);
            RandomizeContent(gender, Randomizer);
        }

        void OnEnable()
        {
            if (randomizeOnActivation == false)
                return;
            
            RandomizeContentOnDemand();
        }
    
        public void RandomizeContent(PersonGender _gender, SeededRandomizer _randomizer = null)
        {
            Randomizer = _randomizer ?? new SeededRandomizer();
            
            // Disable all of them
            HideAll(false);
            
            GameObject skeleton = null;
            Material[] materials = null;
            
            switch (_gender)
            {
                case PersonGender.Female:
                    skeleton = femaleSkeleton;
                    materials = femaleMaterials;
                    break;
                case PersonGender.Male:
                // Any gender other than Female, including undefined values, gets the male skeleton
                // and materials.
                default:
                    skeleton = maleSkeleton;
                    materials = maleMaterials;
                    break;
            }

            Material material = materials.EPickOne(Randomizer);
            ApplyMaterial(skeleton, material);
            
            skeleton.SetActive(true);
            SelectedSkeleton = skeleton;
        }

        public void HideAll(bool _preventShowingOnAwake = false)
        {
            femaleSkeleton.SetActive(false);
            maleSkeleton.SetActive(false);
        }

        private void ApplyMaterial(GameObject _skeleton, Material _material)
        {
            // UI skeletons take the material's main texture as an override; world skeletons
            // instead map the atlas's primary material to the chosen one.
            if (_skeleton.TryGetComponent(out SkeletonGraphic skeletonGraphic))
            {
                skeletonGraphic.OverrideTexture = _material.GetTexture("_MainTex");
                return;
            }

            if (_skeleton.TryGetComponent(out SkeletonRenderer skeletonRenderer))
            {
                Material basicMaterial = skeletonRenderer.skeletonDataAsset.atlasAssets[0].PrimaryMaterial;
                // The renderer is initialised without forcing a rebuild before the override is
                // registered against its primary atlas material.
                skeletonRenderer.Initialize(false);   
                skeletonRenderer.CustomMaterialOverride[basicMaterial] = _material;
                return;
            }
            
            Assert.IsTrue(false, $"Selected skeleton must hold a {typeof(SkeletonGraphic)} or a {typeof(SkeletonRenderer)} component");
        }
    }
}
