/*
 * Fills a gauge image between two fractions, either as a radial fill or as a horizontal bar, and
 * can print the upper fraction as a whole percent. Inputs in 0..1 are first mapped into the
 * image's usable span, so art with dead space at its ends still reads correctly. SetPercent fills
 * from zero to a value; RefreshPercent also allows a band that starts above zero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace CryingSuns.Expedition
{
    public class GaugeFiller : MonoBehaviour
    {
        #region properties
        [SerializeField] private TMP_Text percentText = null;
        [SerializeField] private Image gaugeImage = null;
        [SerializeField] [Range(0, 1)] private float percentStart = 0;
        [SerializeField] [Range(0, 1)] private float percentEnd = 0.8f;
        /// <summary>
        /// Bounds of the image's usable span; gauge fractions are lerped into this range before
        /// drawing.
        /// </summary>
        [SerializeField] [Range(0, 1)] private float startingImagePercent = 0;
        [SerializeField] [Range(0, 1)] private float endingImagePercent = 1;
        [SerializeField] private bool isRadial = false;
        /// <summary>
        /// When set, the linear mode only sets fillAmount to the upper bound and ignores the lower.
        /// </summary>
        [SerializeField] private bool isFillPercent = false;
        [SerializeField] private bool withPercentCharacter = false;
        #endregion properties

        #region gaugeHandling
        /// <summary>
        /// Re-anchors the image to the parent's left edge, puts its left side at the lower fraction
        /// of the parent width, and sizes it up to the upper fraction. A 200 px bar with 0.25 and
        /// 0.75 gives left 50 and width 100.
        /// </summary>
        public void RefreshImageLinear(float _minPercent, float _maxPercent)
        {
            if (isFillPercent)
            {
                gaugeImage.fillAmount = _maxPercent;
                return;
            }
            RectTransform rectTransform = gaugeImage.transform as RectTransform;
            float barSize = (rectTransform.parent as RectTransform).rect.width;
            
            rectTransform.pivot = new Vector2(0, rectTransform.pivot.y);
            rectTransform.anchorMin = new Vector2(0, rectTransform.anchorMin.y);
            rectTransform.anchorMax = new Vector2(0, rectTransform.anchorMax.y);

            float leftX = barSize * _minPercent;
            rectTransform.anchoredPosition = new Vector2(leftX, rectTransform.anchoredPosition.y);

            float sizeX = barSize * _maxPercent - leftX;
            rectTransform.sizeDelta = new Vector2(sizeX, rectTransform.sizeDelta.y);
        }

        public void RefreshImageRadial(float _minPercent, float _maxPercent)
        {
            // Rotates the image so its fill starts at the lower bound, with the sign set by fill
            // direction, then fills the band's width. From 0.25 to 0.5 clockwise, it turns -90
            // degrees and fills 0.25.
            float rotationValue = _minPercent* 360 * (gaugeImage.fillClockwise ? -1 : 1);
            gaugeImage.transform.rotation = Quaternion.Euler(0, 0, rotationValue);

            gaugeImage.fillAmount = _maxPercent - _minPercent;

        }

        public void RefreshPercent(float _minPercent, float _maxPercent)
        {
            Assert.IsTrue(_minPercent <= _maxPercent, "min(" + _minPercent + ") must be inferior to max(" + _maxPercent + ")");

            // With an image span of 0.1 to 0.9, an input of 0.5 draws at 0.5 and an input of 1
            // draws at 0.9.
            float min = Mathf.Lerp(startingImagePercent, endingImagePercent, _minPercent);
            float max = Mathf.Lerp(startingImagePercent, endingImagePercent, _maxPercent);

            if (isRadial)
            {
                RefreshImageRadial(min, max);
            }
            else
            {
                RefreshImageLinear(min, max);
            }

            if (percentText != null)
            {
                // The label uses the unmapped upper value rounded up, so 0.421 shows 43.
                percentText.text = Mathf.CeilToInt(_maxPercent * 100) + (withPercentCharacter ? "%" : "");
            }
        }

        public void SetPercent(float _currentPercent)
        {
            percentStart = 0;
            percentEnd = _currentPercent;
            RefreshPercent(percentStart, percentEnd);
        }
        #endregion gaugeHandling

    }
}
