/*
 * Moves and resizes a square UI image inside its parent's rect, shrinking it step by step around a
 * given point with DOTween animations. Init must run before Reduce, because Reduce draws from the
 * distributor and randomizer that Init stores. SetDefaultRadar seeds currentSize, the width Reduce
 * subtracts from. Each Reduce picks a jittered centre near the point, clamps it against the
 * parent's half-extents and hands off to MoveTo, which replaces any running sequence with a move
 * followed by a resize. ShowRadar and HideRadar toggle the image, its four side lines and the
 * central square together.
 */
using System;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace CryingSuns.Expedition
{
    [RequireComponent(typeof(Image))]
    public class Radar : MonoBehaviour
    {
        [SerializeField]
        private Vector2 defaultSize = new Vector2(100f, 100f);

        [SerializeField]
        public RectTransform mapTransform;

        public const float SEARCH_ZONE_MIN_SIZE_FACTOR = 0.1f;
        public const float SEARCH_ZONE_PADDING = 20f;

        /// <summary>
        /// The parent's rect is the frame the radar's centre is clamped against in Reduce.
        /// </summary>
        public RectTransform SafeFrameTransform => transform.parent.transform as RectTransform;

        private RectTransform RadarRectTransform => transform as RectTransform;
        /// <summary>
        /// Looks up the Image component on first access and caches it in radarImage.
        /// </summary>
        private Image RadarImage
        {
            get
            {
                if (radarImage == null)
                {
                    radarImage = GetComponent<Image>();
                }

                return radarImage;
            }
        }

        private float SafeFrameHalfWidth => SafeFrameTransform.rect.width / 2;
        private float SafeFrameHalfHeigth => SafeFrameTransform.rect.height / 2;
        private float RadarHalfWidth => RadarRectTransform.rect.width / 2;
        private float RadarHalfHeigth => RadarRectTransform.rect.height / 2;
        private float MaxHorizontalDistanceToCenter => SafeFrameHalfWidth - RadarHalfWidth;
        private float MaxVerticalDistanceToCenter => SafeFrameHalfHeigth - RadarHalfHeigth;

        /// <summary>
        /// Holds the target size of the last MoveTo or SetDefaultRadar, not the size mid-tween, so
        /// chained reductions build on the target.
        /// </summary>
        private Vector2 currentSize;
        private Vector2 lastKnownPosition;

        private Image radarImage;

        [SerializeField]
        private Image[] radarSideLines;

        [SerializeField]
        private Image radarCentralSquare;

        private RandomDistributor sizeReductionDistributor;
        private SeededRandomizer randomizer;
        private Sequence movingSequence;

        private void Start()
        {
            // SetRadarVisibility toggles every entry in radarSideLines, so the inspector must link
            // exactly four.
            Assert.IsTrue(radarSideLines.Length == 4, "The Radar should be linked to 4 lines");
        }

        public void Init(int _numberOfReductions, SeededRandomizer _randomizer)
        {
            // The amount handed to the distributor is the default width minus this random offset;
            // for example a default width of 100 and a draw of 40 gives 60.
            float derivateOfTheFirstReduction = _randomizer.Range(30, 100);
            randomizer = _randomizer;
            sizeReductionDistributor = RandomDistributor.Request(
                _numberOfReductions,
                defaultSize.x - derivateOfTheFirstReduction,
                20d,
                20000d,
                randomizer.IntValue);
        }

        public Sequence Reduce(Vector3 _point)
        {
            float reduction = sizeReductionDistributor.Generate();
            // Only the x component is used and reused for both axes, so the radar stays square
            // even if currentSize is not.
            float radarWidth = currentSize.x - reduction;
            float radarHalfWidth = radarWidth / 2f;

            Vector2 newRadarSize = new Vector2(radarWidth, radarWidth);

            // Despite its name, this is the jitter range for the new centre: radarWidth minus 20
            // on each side. If Value lies in 0..1, the offset is symmetric around the point; for
            // example a width of 60 gives a range of 20, so an offset between -10 and +10.
            float paddingBetweenRadarAndSafehzoneBorders = radarWidth - SEARCH_ZONE_PADDING * 2f;
            Vector2 newPositionForRadar = new Vector2(
                _point.x + randomizer.Value * paddingBetweenRadarAndSafehzoneBorders - paddingBetweenRadarAndSafehzoneBorders / 2f,
                _point.y + randomizer.Value * paddingBetweenRadarAndSafehzoneBorders - paddingBetweenRadarAndSafehzoneBorders / 2f);

            // Each check pulls the centre back so that edge meets the frame edge. For example,
            // with a frame half-width of 200, a radar half-width of 30 and x = -190, the left edge
            // is -220, so x becomes -170. The vertical checks reuse the half-width because the
            // radar is square. If the radar is wider than the frame, the right-hand check runs
            // last and wins.
            if (newPositionForRadar.x - radarHalfWidth < -SafeFrameHalfWidth)
                newPositionForRadar.x = -SafeFrameHalfWidth + radarHalfWidth;

            if (newPositionForRadar.x + radarHalfWidth > SafeFrameHalfWidth)
                newPositionForRadar.x = SafeFrameHalfWidth - radarHalfWidth;

            if (newPositionForRadar.y - radarHalfWidth < -SafeFrameHalfHeigth)
                newPositionForRadar.y = -SafeFrameHalfHeigth + radarHalfWidth;

            if (newPositionForRadar.y + radarHalfWidth > SafeFrameHalfHeigth)
                newPositionForRadar.y = SafeFrameHalfHeigth - radarHalfWidth;

            return MoveTo(newPositionForRadar, newRadarSize);
        }

        [ContextMenu("Show Radar")]
        public void ShowRadar()
        {
            SetRadarVisibility(true);
        }

        [ContextMenu("Hide Radar")]
        public void HideRadar()
        {
            SetRadarVisibility(false);
        }

        [ContextMenu("Set Default Radar Size")]
        public void SetDefaultRadar()
        {
            // Applies the size at once, without a tween; currentSize starts at zero, so Reduce
            // needs this or a MoveTo first to have a width to reduce.
            currentSize = defaultSize;
            RadarRectTransform.sizeDelta = defaultSize;
        }

        public Sequence MoveTo(Vector2 _newPosition, Vector2 _newRadarSize)
        {
            // Kills the previous sequence so two tweens don't fight over the same anchored
            // position and size.
            if (movingSequence != null)
                movingSequence.Kill();

            movingSequence = DOTween.Sequence();

            // The targets are stored before anything animates, so a Reduce issued during the tween
            // starts from where this one ends.
            lastKnownPosition = _newPosition;
            currentSize = _newRadarSize;

            // The order is: movement sound, a 0.7 s move with snapping, zoom sound, then a 0.7 s
            // resize. The stop sound is on OnComplete, which a sequence killed by a later MoveTo
            // or by OnDestroy does not reach.
            movingSequence.AppendCallback(() => WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStartRadarMovement));
            movingSequence.Append(RadarRectTransform.DOAnchorPos(lastKnownPosition, 0.7f, true));
            movingSequence.AppendCallback(() => WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStartRadarZoom));
            movingSequence.Append(RadarRectTransform.DOSizeDelta(_newRadarSize, 0.7f, true));
            movingSequence.OnComplete(() => WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStopRadarMovement));

            return movingSequence;
        }

        /// <summary>
        /// Only the Image components are enabled or disabled; the GameObjects stay active, so
        /// tweens keep running while the radar is hidden.
        /// </summary>
        private void SetRadarVisibility(bool _isRadarVisible)
        {
            RadarImage.enabled = _isRadarVisible;
            foreach (Image image in radarSideLines)
            {
                image.enabled = _isRadarVisible;
            }

            radarCentralSquare.enabled = _isRadarVisible;
        }

        private void OnDestroy()
        {
            // Kills the running sequence so it does not keep animating a RectTransform that is
            // being destroyed.
            if (movingSequence != null)
                movingSequence.Kill();
        }
    }

}
