/*
 * Presents one point of interest as a clickable planet in a system view. Refresh sets its status
 * icons, planet material and orbit-ellipse colour from the POI model and the player's current
 * location, then refreshes the paired SystemPOIButton. Hovering grows a halo and slides the
 * visible quest and threat icons into a column under the planet; leaving reverses both. Fade
 * tweens the planet, its visible icons and the ellipse to a given opacity. Clicks, enters and
 * exits are reported through the public UnityAction fields. Highlighting and fading each keep one
 * DOTween sequence, which is killed before a replacement is built and on destroy.
 */
using CryingSuns.Exploration;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace CryingSuns.Navigation
{
    public class PlanetViz : MonoBehaviour , IPointerClickHandler , IPointerEnterHandler , IPointerExitHandler 
    {
        public POI PoiModel
        {
            get { return this.poi; }
        }

        /// <summary>
        /// Invoked with the POI model, and only for left clicks. The enter and exit actions pass
        /// this component instead.
        /// </summary>
        public UnityAction<POI> OnPoiClicked;

        public UnityAction<PlanetViz> OnPoiEntered;
        public UnityAction<PlanetViz> OnPoiExited;

        [SerializeField] private GameObject threatIcon;
        [SerializeField] private GameObject expeditionIcon;
        [SerializeField] private GameObject stationIcon;
        [SerializeField] private GameObject lockedIcon;
        [SerializeField] private GameObject questIcon;
        [SerializeField] private GameObject fuelIcon;
        [SerializeField] private GameObject haloHover;
        [SerializeField] private GameObject here;


        /// <summary>
        /// Indexed 0 for an ordinary POI, 1 for the player's current POI, and 3 for visited or
        /// tutorial-locked ones, so it needs at least four entries.
        /// </summary>
        [SerializeField] private Material[] statusMaterial;

        private List<GameObject> iconList = new List<GameObject>();
        private List<Vector3> iconPositionList = new List<Vector3>();

        private Sequence highlightTween;
        private Sequence fadeTween;

        private POI poi;
        private SystemPOIButton poiButton;
        private LineRenderer ellipsis;

        public void Init(POI _poi , SystemPOIButton _systemPoiButton , LineRenderer _ellipsis = null)
        {
            this.poi = _poi;
            this.poiButton = _systemPoiButton;
            this.ellipsis = _ellipsis;

            // Refresh runs before the icon lists are filled, and it does not read them.
            this.Refresh();


            // Only the quest and threat icons move on hover. Their local positions here become the
            // rest positions that the hover tweens start from and return to.
            this.iconList.Clear();
            this.iconList.Add(this.questIcon);
            this.iconList.Add(this.threatIcon);

            this.iconPositionList.Clear();
            this.iconPositionList.Add(this.questIcon.transform.localPosition);
            this.iconPositionList.Add(this.threatIcon.transform.localPosition);

            // The collapsed halo scale, which is the same target UnHighlight shrinks back to.
            this.haloHover.transform.localScale = new Vector3(0.2f, 0.1f, 1f);
            this.haloHover.SetActive(false);
        }

        public void Refresh()
        {

            // CurrentPOI is compared only once it is initialized. Before the player has a current
            // POI, no planet is marked as here.
            var isRunPoi = GameState.PlayerState.CurrentPOIInitialized && GameState.PlayerState.CurrentPOI == this.poi;

            this.threatIcon.SetActive(this.poi.HasVisibleThreat);
            // A tutorial lock hides the expedition, station, quest and fuel icons and shows the
            // lock icon, but the threat icon ignores the lock. The fuel icon also requires that
            // fuel has not been generated yet.
            this.expeditionIcon.SetActive(this.poi.HasExpedition && !this.poi.lockedForTuto);
            this.stationIcon.SetActive(this.poi.hasShop && !this.poi.lockedForTuto);
            this.lockedIcon.SetActive(this.poi.lockedForTuto);
            this.questIcon.SetActive(this.poi.IncludeQuest && !this.poi.lockedForTuto);
            this.fuelIcon.SetActive(this.poi.CanGenerateFuel && !this.poi.HasGeneratedFuel && !this.poi.lockedForTuto);

            this.here.SetActive(isRunPoi);

            if (isRunPoi)
            {
                this.gameObject.GetComponent<MeshRenderer>().material = this.statusMaterial[1];
                this.SetEllipsisColorAndAlpha(Color.white, 0.75f);
            }
            else
            {
                if (this.poi.visited)
                {
                    this.gameObject.GetComponent<MeshRenderer>().material = this.statusMaterial[3];
                    this.SetEllipsisColorAndAlpha(Color.gray, 0.5f);
                }
                else if (this.poi.lockedForTuto)
                {
                    this.gameObject.GetComponent<MeshRenderer>().material = this.statusMaterial[3];
                    this.SetEllipsisColorAndAlpha(Color.gray, 0.5f);
                }
                else
                {
                    this.gameObject.GetComponent<MeshRenderer>().material = this.statusMaterial[0];
                    this.SetEllipsisColorAndAlpha(GameConfig.Configuration.ColorsConfiguration.PrimaryColor, 0.5f);

                }
            }

            this.poiButton.Refresh();
        }


        #region Event Handlers

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                if (this.OnPoiClicked != null)
                {
                    this.OnPoiClicked(this.poi);
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Pointer events highlight the paired button as well. Calling Highlight or UnHighlight
            // directly affects only the planet.
            this.poiButton.Highlight();
            this.Highlight();
        }

        public void Highlight()
        {
            if (this.OnPoiEntered != null)
            {
                this.OnPoiEntered(this);
            }

            // Killing the previous sequence stops an unfinished UnHighlight from running alongside
            // this one.
            this.CleanHighlightTween();
            this.highlightTween = DOTween.Sequence();

            this.haloHover.SetActive(true);
            this.highlightTween.Insert(0,
                 this.haloHover.transform.DOScale(Vector3.one * 1.3f, 0.25f));

            // A 0-to-1 driver over 0.25 s moves each active icon from its rest position to a slot
            // under the planet. Slots are handed out in list order to active icons only. With both
            // icons active, the quest icon goes to y -1.5 and the threat icon to -2.5; if the
            // quest icon is hidden, the threat icon takes -1.5.
            this.highlightTween.Insert(0, DOTween.To(() => 0f,
                x =>
                {

                    var spaceOffset = 0.5f;
                    for (int i = 0; i < this.iconList.Count; i++)
                    {
                        var icon = this.iconList[i];
                        if (icon.activeSelf)
                        {
                            spaceOffset += 1;
                            icon.transform.localPosition = Vector3.Slerp(this.iconPositionList[i], new Vector3(0, -spaceOffset, 0), x);
                        }
                    }

                },
                1f, 0.25f));
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.poiButton.UnHighlight();
            this.UnHighlight();
        }

        public void UnHighlight()
        {
            if (this.OnPoiExited != null)
            {
                this.OnPoiExited(this);
            }

            this.CleanHighlightTween();
            this.highlightTween = DOTween.Sequence();

            this.highlightTween.Insert(0,
                this.haloHover.transform.DOScale(new Vector3(0.2f, 0.1f, 1f), 0.25f).OnComplete(() =>
                {
                    // The halo is hidden only after the shrink completes. A later Highlight kills
                    // the sequence first, and DOTween does not run OnComplete on a kill, so this
                    // callback cannot hide a new hover halo.
                    this.haloHover.SetActive(false);
                }));

            // The same slot walk runs from the stacked slots back to the rest positions. Its slot
            // order must match Highlight's, or icons would start from a different spot than they
            // ended at.
            this.highlightTween.Insert(0, DOTween.To(() => 0f,
                x =>
                {
                    var spaceOffset = 0.5f;
                    for (int i = 0; i < this.iconList.Count; i++)
                    {
                        var icon = this.iconList[i];
                        if (icon.activeSelf)
                        {
                            spaceOffset += 1;
                            icon.transform.localPosition = Vector3.Slerp(new Vector3(0, -spaceOffset, 0), this.iconPositionList[i], x);
                        }
                    }
                },
            1f, 0.25f));
        }

        private void SetEllipsisColorAndAlpha(Color _color, float _alpha)
        {
            if(this.ellipsis != null)
            {
                // Writes the _Color and _Alpha shader properties, which the ellipse material must
                // define. Renderer.material gives this renderer its own material instance, so
                // other ellipses keep their colours.
                this.ellipsis.material.SetColor("_Color", _color);
                this.ellipsis.material.SetFloat("_Alpha", _alpha);
            }
        }

        #endregion Event Handlers

        /// <summary>
        /// Only icons active at the time of the call are faded, so an icon shown later keeps its
        /// previous alpha. The planet and the ellipse, when present, are always faded, all in
        /// parallel over 0.25 s.
        /// </summary>
        public void Fade(float _alpha)
        {
            this.CleanFadeTween();
            this.fadeTween = DOTween.Sequence();

            if (this.expeditionIcon.activeSelf)
            {
                this.fadeTween.Insert(0, this.expeditionIcon.GetComponent<SpriteRenderer>().DOFade(_alpha, 0.25f));
            }

            if (this.fuelIcon.activeSelf)
            {
                this.fadeTween.Insert(0, this.fuelIcon.GetComponent<SpriteRenderer>().DOFade(_alpha, 0.25f));
            }

            if (this.lockedIcon.activeSelf)
            {
                this.fadeTween.Insert(0, this.lockedIcon.GetComponent<SpriteRenderer>().DOFade(_alpha, 0.25f));
            }

            if (this.questIcon.activeSelf)
            {
                this.fadeTween.Insert(0, this.questIcon.GetComponent<SpriteRenderer>().DOFade(_alpha, 0.25f));
            }

            if (this.stationIcon.activeSelf)
            {
                this.fadeTween.Insert(0, this.stationIcon.GetComponent<SpriteRenderer>().DOFade(_alpha, 0.25f));
            }

            if (this.threatIcon.activeSelf)
            {
                this.fadeTween.Insert(0, this.threatIcon.GetComponent<SpriteRenderer>().DOFade(_alpha, 0.25f));
            }

            this.fadeTween.Insert(0, this.GetComponent<MeshRenderer>().material.DOFade(_alpha, 0.25f));

            if (this.ellipsis != null)
            {
                this.fadeTween.Insert(0, this.ellipsis.material.DOFade(_alpha, 0.25f));
            }
        }

        private void CleanHighlightTween()
        {
            if (this.highlightTween != null && this.highlightTween.IsActive())
            {
                this.highlightTween.Kill();
            }

            this.highlightTween = null;
        }

        private void CleanFadeTween()
        {
            if (this.fadeTween != null && this.fadeTween.IsActive())
            {
                this.fadeTween.Kill();
            }

            this.fadeTween = null;
        }

        #region Base Methods

        private void OnDestroy()
        {
            this.CleanHighlightTween();
            this.CleanFadeTween();
        }

        #endregion Base Methods
    }
}
