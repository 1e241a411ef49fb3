/*
 * Shows one shared tooltip panel near the mouse after a delay, with text built from translation
 * keys or given ready-made. Callers set the text, then call Show, which instantly hides any
 * current tooltip and starts a coroutine. After the delay, the coroutine picks content anchors
 * from the cursor's screen half or the requested positioning, moves the panel to the cursor and
 * pushes it back inside the canvas margin before fading in. Every hide path stops the pending
 * coroutine, so a delayed show cannot reappear after a hide. The static instance is registered in
 * Awake, found lazily otherwise, and cleared on destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using CryingSuns.UITools;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.UI
{

    /// <summary>
    /// Useful tool to quickly instanciate a panel that display tooltips for ui elements.
    /// Intended to be used with the global UI Canvas in scene.
    /// </summary>
    public class TooltipPanel : UIGroupManager
    {

        /// <summary>
        /// Gap, in canvas units, that FixContentPosition keeps between the tooltip content and each
        /// canvas border.
        /// </summary>
        [SerializeField] private float screenMargin = 10;

        /// <summary>
        /// Child rect that holds the visible tooltip. UpdateOffsetPosition changes its anchors and
        /// pivot, and FixContentPosition measures its corners.
        /// </summary>
        [SerializeField] private RectTransform content;
        [SerializeField] private TMP_Text infoText;

        /// <summary>
        /// Set by the first panel that runs Awake and cleared in OnDestroy, so Instance searches
        /// the scene again after the panel is gone.
        /// </summary>
        private static TooltipPanel instance;


        /// <summary>
        /// Convenient accessor that lazy-initialize itself on the first call.
        /// </summary>
        public static TooltipPanel Instance
        {
            get
            {
                // Covers access before any Awake has run or after the registered panel was
                // destroyed. It stays null when the scene has no TooltipPanel.
                if (instance == null)
                {
                    instance = FindObjectOfType<TooltipPanel>();
                }

                return instance;
            }
        }


        public RectTransform RectTransform {
            get{
                return (this.transform as RectTransform);
            }
        }


        void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else if (instance != this)
            {
                // A second panel destroys itself, so only one panel ever answers Instance.
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Anchors the content to one side of the panel's own rect, so the tooltip opens away from
        /// the cursor. For example, on a 1920-wide screen with Default positioning and the mouse at
        /// x = 1500 (more than 960), the content's right edge sits on the panel's left edge and the
        /// tooltip opens leftward.
        /// </summary>
        public void UpdateOffsetPosition(Positionning _preferredPositionning)
        {
            Vector2 anchoring = Vector2.zero;
            Vector2 pivot = Vector2.zero;

            bool useLeft;
            if (_preferredPositionning == Positionning.Default)
            {
                useLeft = Input.mousePosition.x > Screen.width / 2;
            }
            else
            {
                // With explicit positioning, the RightAnchored flag selects the leftward layout.
                // The leftward test is checked before the middle flag, so it wins if both are set.
                useLeft = _preferredPositionning.HasFlag(Positionning.RightAnchored);
            }
            bool useMiddleHorizontal = _preferredPositionning.HasFlag(Positionning.MiddleHorizontalAnchored);
            if (useLeft)
            {
                anchoring.x = 0;
                pivot.x = 1;
            }
            else if(useMiddleHorizontal)
            {
                anchoring.x = 0.5f;
                pivot.x = 0.5f;
            }
            else
            {
                // Neither leftward nor middle: the content's left edge sits on the panel's right
                // edge, so the tooltip opens rightward.
                anchoring.x = 1;
                pivot.x = 0;
            }

            bool useBottom;
            if(_preferredPositionning == Positionning.Default)
            {
                // With Default positioning, the mouse's lower half of the screen selects the
                // upward layout: anchor y = 1 with pivot y = 0 puts the content's bottom edge on
                // the panel's top edge.
                useBottom = Input.mousePosition.y < Screen.height/2;
            }
            else
            {
                useBottom = _preferredPositionning.HasFlag(Positionning.BottomAnchored);
            }
            bool useMiddleVertical = _preferredPositionning.HasFlag(Positionning.MiddleVerticalAnchored);
            if (useBottom)
            {
                anchoring.y = 1;
                pivot.y = 0;
            }
            else if (useMiddleVertical)
            {
                anchoring.y = 0.5f;
                pivot.y = 0.5f;
            }
            else
            {
                // Otherwise the content's top edge hangs from the panel's bottom edge, so the
                // tooltip opens downward.
                anchoring.y = 0;
                pivot.y = 1;
            }

            // Min and max anchors are equal, so the content keeps its own size and only its
            // attachment point moves.
            content.anchorMin = anchoring;
            content.anchorMax = anchoring;
            content.pivot = pivot;
        }




        /// <summary>
        /// Each hide overload first stops a pending ShowAfter; otherwise a delayed show could still
        /// fade the panel in after it was hidden.
        /// </summary>
        public override void Hide(float _delay = 0) {
            ClearShowingCoroutine();
            base.Hide(_delay);
        }
        public override void Hide(float _delay, float _duration) {
            ClearShowingCoroutine();
            base.Hide(_delay, _duration);
        }
        public override void InstantHide(bool _stayActive = false) {
            ClearShowingCoroutine();
            base.InstantHide(_stayActive);
        }

        /// <summary>
        /// Entry point to show 
        /// </summary>
        /// <param name="_translationKey"></param>
        /// <param name="_preferredPositionning"></param>
        /// <param name="_additionalTranslationKeys"></param>
        public void Show(string _translationKey, Positionning _preferredPositionning = Positionning.Default, float _tooltipShowDelay = -1, params string[] _additionalTranslationKeys)
        {
            // The text is set at once, but it becomes visible only when the delayed coroutine
            // shows the panel.
            this.SetTranslationKeys(_translationKey, _additionalTranslationKeys);
            this.Show(_preferredPositionning, _tooltipShowDelay);
        }
        // Fast remove the panel, if there is a change
        public void Show(Positionning _preferredPositionning = Positionning.Default, float _tooltipShowDelay = -1)
        {
            // The old tooltip disappears at once, and the delay restarts for the new one.
            this.InstantHide();  
            
            // A negative delay falls back to the configured tooltip delay. Zero or more is used as
            // given, so 0 shows on the next coroutine step.
            float tooltipDelayApplied = GameConfig.Configuration.TimingsConfiguration.TooltipDelay;
            if (_tooltipShowDelay >= 0)
            {
                tooltipDelayApplied = _tooltipShowDelay;
            }

            this.ClearShowingCoroutine();
            // The enumerator is kept so ClearShowingCoroutine can stop this exact run.
            this.coroutine = this.ShowAfter( tooltipDelayApplied, _preferredPositionning);
            this.StartCoroutine(this.coroutine);
        }

        /// <summary>
        /// Pending ShowAfter run, or null when none is waiting. StopCoroutine needs this same
        /// instance.
        /// </summary>
        IEnumerator coroutine = null;

        /// <summary>
        /// Show the panel after a specified delay
        /// </summary>
        /// <param name="_seconds"></param>
        /// <param name="_preferredPositionning"></param>
        /// <returns></returns>
        IEnumerator ShowAfter(float _seconds, Positionning _preferredPositionning)
        {
            // Real-time wait, so the delay runs out even while Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(_seconds);

            // Positioning is decided after the wait, so the Default choice uses where the cursor
            // is when the panel appears, not where it was when Show was called.
            this.UpdateOffsetPosition(_preferredPositionning);

            Vector2 anchoredPosition = default;
            RectTransform canvasRectTransform = this.GetComponentInParent<Canvas>().transform as RectTransform;
            // A null camera converts the mouse position as for a Screen Space Overlay canvas. The
            // result is relative to the canvas pivot and becomes the panel's anchored position.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, Input.mousePosition, null, out anchoredPosition);
            this.RectTransform.anchoredPosition = anchoredPosition;
            this.FixContentPosition(canvasRectTransform);

            var timingsConfiguration = GameConfig.Configuration.TimingsConfiguration;
            // No extra delay is passed because the wait already happened; only the configured
            // fade-in duration applies.
            base.Show(0, timingsConfiguration.FadeInDefault);
        }

        /// <summary>
        /// Pushes the panel back inside the canvas when its content sticks out past the margin. The
        /// box is centred on the origin of the panel's parent, so the check assumes that origin is
        /// the canvas centre.
        /// </summary>
        private void FixContentPosition(RectTransform _canvasRectTransform)
        {
            // Calculate the panel edges
            float leftEdgeX = float.MaxValue;
            // The extreme start values make the first corner replace all four edges.
            float bottomEdgeY = float.MaxValue;
            float rightEdgeX = float.MinValue;
            float topEdgeY = float.MinValue;

            Vector3[] contentCorners = new Vector3[4];
            content.GetLocalCorners(contentCorners);

            foreach (Vector3 corner in contentCorners)
            {
                Vector3 cornerWorld = content.TransformPoint(corner);    //Local to world space position
                // Corners are compared in the parent's space, the same space as the panel's
                // anchoredPosition, so the computed offset can be added to it directly.
                Vector3 refPointLocal = RectTransform.parent.InverseTransformPoint(cornerWorld); //Convert world space position to Section space position
                // Calculate the distance between the corner and the reference point
                leftEdgeX = Mathf.Min(leftEdgeX, refPointLocal.x);
                rightEdgeX = Mathf.Max(rightEdgeX, refPointLocal.x);
                bottomEdgeY = Mathf.Min(bottomEdgeY, refPointLocal.y);
                topEdgeY = Mathf.Max(topEdgeY, refPointLocal.y);
            }

            Rect canvasRect = _canvasRectTransform.rect;
            // Check if the panel is outside the reference rectangle and offset
            float leftX = canvasRect.width / 2 - screenMargin;
            float bottomY = canvasRect.height / 2 - screenMargin;
            Vector2 offset = Vector2.zero;
            // Example: a 1920 by 1080 canvas with a margin of 10 gives a box with x from -950 to
            // 950 and y from -530 to 530.
            Rect boundingBox = new Rect(-leftX, -bottomY, leftX * 2, bottomY * 2);
            if (leftEdgeX < boundingBox.xMin)
                offset.x += boundingBox.xMin - leftEdgeX;
            // Example: a right edge at 1000 against xMax 950 adds -50, which shifts the panel 50
            // units left. If the content is wider than the box, both horizontal checks fire and
            // their offsets add up.
            if (rightEdgeX > boundingBox.xMax)
                offset.x += boundingBox.xMax - rightEdgeX;
            if (bottomEdgeY < boundingBox.yMin)
                offset.y += boundingBox.yMin - bottomEdgeY;
            if (topEdgeY > boundingBox.yMax)
                offset.y += boundingBox.yMax - topEdgeY;
            // The whole panel moves, not the content, so the anchoring chosen by
            // UpdateOffsetPosition stays as it is.
            RectTransform.anchoredPosition += offset;
        }

        /// <summary>
        /// Entry point to show a pre-translated text.
        /// </summary>
        /// <param name="_translatedText"></param>
        /// <param name="_preferredPositionning"></param>
        /// <param name="_additionalTranslationKeys"></param>
        public void ShowTranslated( string _translatedText, Positionning _preferredPositionning = Positionning.Default, float _tooltipShowDelay = -1, params string[] _additionalTranslationKeys)
        {
            // Only the ready text is used; the panel is then shown through the same delayed path
            // as translated keys.
            this.SetTranslatedText(_translatedText);
            this.Show(_preferredPositionning, _tooltipShowDelay);
        }

        /// <summary>
        /// Set texts for the panel displayed on mouse hover + delay.
        /// </summary>
        /// <param name="_translationKey"></param>
        /// <param name="_additionalTranslationKeys"></param>
        public void SetTranslationKeys(string _translationKey, params string[] _additionalTranslationKeys)
        {
            // Each extra key is translated and joined on its own line. For example, a key with two
            // extras gives three lines. The array must not be null; a call with no extras passes
            // an empty array.
            string result = i18n.t(_translationKey);
            foreach(string additional in _additionalTranslationKeys) {
                result = result + "\n" + i18n.t(additional);
            }
            infoText.text = result;
        }
        /// <summary>
        /// Set a pre-translated text to be displayed on the panel displayed on mouse hover + delay.
        /// </summary>
        /// <param name="_text"></param>
        public void SetTranslatedText(string _translatedText)
        {
            infoText.text = _translatedText;
        }


        /// <summary>
        /// Stops and forgets the pending delayed show, if any. It is safe to call when nothing is
        /// pending.
        /// </summary>
        void  ClearShowingCoroutine()
        {
            if(this.coroutine != null)
            {
                this.StopCoroutine(this.coroutine);
            }
            this.coroutine = null;
        }

        void OnDestroy()
        {
            this.ClearShowingCoroutine();
            instance = null;
        }

    }
}
