/*
 * Places a dialog bubble's pointer arrow and sizes the two horizontal lines on either side of it,
 * according to where the bubble sits on screen. Awake attaches a DialogBackgroundBlurManager bound
 * to the bubble's CanvasGroup. SetArrow shows or hides the arrow and hands off to ReplaceArrow.
 * ReplaceArrow picks the orientation, mirrors the arrow through its x scale, and spreads the
 * bubble width, minus SIZE_TO_REMOVE, across the lines.
 */
using CryingSuns.Expedition;
using CryingSuns.Tools;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Dialogs
{
    public class DialogBubble : MonoBehaviour
    {
        /// <summary>
        /// Width kept free for the arrow. For a centred 500-wide bubble, each line is (500 - 90) /
        /// 2 = 205.
        /// </summary>
        const float SIZE_TO_REMOVE = 90f;

        [SerializeField]
        Image arrow;
        [SerializeField]
        RectTransform leftLine;
        [SerializeField]
        RectTransform rightLine;
        [SerializeField]
        AnchorPositionInScreen orientation;
        [SerializeField]
        public bool forceOrientation;

        const int MINIMAL_EDGE_OFFSET = 10;  //minimal distance with the edge of the screen

        void Awake()
        {
            // The blur manager reads the CanvasGroup's alpha; if the bubble has no CanvasGroup,
            // the manager leaves the material untouched.
            gameObject.AddComponent<DialogBackgroundBlurManager>().Init(GetComponent<CanvasGroup>());
        }

        public void SetArrow(AnchorPositionInScreen _orientation, bool _forceInvertArrowXOrientation = false, bool _forceHide = false)
        {
            // Hiding only disables the arrow Image; the lines are still resized below.
            arrow.enabled = !_forceHide;
            ReplaceArrow(_orientation, _forceInvertArrowXOrientation);
        }

        private void ReplaceArrow(AnchorPositionInScreen _orientation, bool _forceInvertArrowXOrientation = false)
        {
            // With forceOrientation set, the serialized orientation wins and the argument is
            // ignored.
            if (!forceOrientation)
            {
                orientation = _orientation;
            }
            // An orientation other than these three leaves the arrow and the lines as they were.
            switch (orientation)
            {
                // Middle splits the remaining width evenly between both lines, so the arrow sits
                // centred; its x scale is 1 unless inverted.
                case AnchorPositionInScreen.Middle:
                    int _middleXArrowOrientation = 1;
                    if (_forceInvertArrowXOrientation)
                    {
                        _middleXArrowOrientation = -1;
                    }
                    arrow.rectTransform.pivot = Vector2.one * 0.5f;
                    arrow.transform.localScale = new Vector2(_middleXArrowOrientation, 1);
                    rightLine.sizeDelta = new Vector2((((RectTransform)this.transform).rect.width - SIZE_TO_REMOVE) / 2, 16);
                    leftLine.sizeDelta = new Vector2((((RectTransform)this.transform).rect.width - SIZE_TO_REMOVE) / 2, 16);
                    break;
                // Left keeps the left line at 10 and gives the right line all the remaining width.
                // For example, a 500-wide bubble gets a 410 right line.
                case AnchorPositionInScreen.Left:
                    int _leftXArrowOrientation = 1;
                    if (_forceInvertArrowXOrientation)
                    {
                        _leftXArrowOrientation = -1;
                    }
                    arrow.rectTransform.pivot = Vector2.one * 0.5f;
                    arrow.transform.localScale = new Vector2(_leftXArrowOrientation, 1);
                    rightLine.sizeDelta = new Vector2(((RectTransform)this.transform).rect.width - SIZE_TO_REMOVE, 16);
                    leftLine.sizeDelta = new Vector2(10, 16);
                    break;
                // Right mirrors Left: the arrow is flipped by default (x scale -1), inverting
                // restores 1, and the line widths swap sides.
                case AnchorPositionInScreen.Right:
                    int _rightXArrowOrientation = -1;
                    if (_forceInvertArrowXOrientation)
                    {
                        _rightXArrowOrientation = 1;
                    }
                    arrow.rectTransform.pivot = Vector2.one * 0.5f;
                    arrow.transform.localScale = new Vector2(_rightXArrowOrientation, 1);
                    leftLine.sizeDelta = new Vector2(((RectTransform)this.transform).rect.width - SIZE_TO_REMOVE, 16);
                    rightLine.sizeDelta = new Vector2(10, 16);
                    break;
            }
        }
    }
}
