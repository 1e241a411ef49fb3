/*
 * Drives the end-credits screen. A ScrollRect scrolls its content from top to bottom after a
 * delay, and it scrolls faster while the middle mouse button or a fast-forward button is held.
 * After a further delay the scene returns to the main menu. On each scroll frame,
 * CreditActivableElement children near the middle of the screen are highlighted and the others are
 * restored. Entering the scene while the game is ending closes the run as a victory and schedules
 * a save.
 */
using CryingSuns.Tools.Audio;
using CryingSuns.UI;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Credits
{
    /// <summary>
    /// Recolours all of its text and image children with one highlight colour and restores them on
    /// deactivation. The isActive flag makes the repeated per-frame calls do nothing until the
    /// state actually flips.
    /// </summary>
    public class CreditActivableElement : MonoBehaviour
    {

        [SerializeField] private Color highlighColor = Color.blue;

        private Color defaultTextColor;
        private Color defaultImageColor;

        private TMPro.TextMeshProUGUI[] textChildren;
        private Image[] imageChildren;

        private bool isActive;

        private void Awake()
        {
            this.Init();
        }

        /// <summary>
        /// Children are collected once, so children added later are never recoloured. Default
        /// colours come from the first text and the first image only, and TryDeActivate applies
        /// them to every child.
        /// </summary>
        protected virtual void Init()
        {
            this.textChildren = GetComponentsInChildren<TMPro.TextMeshProUGUI>();
            if (this.textChildren.Length > 0)
            {
                this.defaultTextColor = this.textChildren[0].color;
            }

            this.imageChildren = GetComponentsInChildren<Image>();
            if (this.imageChildren.Length > 0)
            {
                this.defaultImageColor = this.imageChildren[0].color;
            }
        }

        public virtual void TryActivate()
        {
            if(!this.isActive)
            {
                foreach (var textChild in this.textChildren)
                {
                    textChild.color = this.highlighColor;
                }

                foreach (var imageChild in this.imageChildren)
                {
                    imageChild.color = this.highlighColor;
                }

                this.isActive = true;
            }

        }

        public virtual void TryDeActivate()
        {
            if (this.isActive)
            {
                foreach (var textChild in this.textChildren)
                {
                    textChild.color = this.defaultTextColor;
                }

                foreach (var imageChild in this.imageChildren)
                {
                    imageChild.color = this.defaultImageColor;
                }
                this.isActive = false;
            }

        }
    }

    public class CreditSceneController : MonoBehaviour
    {
        /// <summary>
        /// Scales the serialized speed into normalized units. With defaultScrollSpeed 100, the
        /// position drops by 100 × 0.001 = 0.1 per second, so a full pass takes about ten seconds
        /// at normal speed.
        /// </summary>
        private const float CORRECTION_RATIO = 0.001f;

        [SerializeField]
        private float secondsBeforeScroll;
        [SerializeField] private float secondsBeforeQuitting;
        [SerializeField] private float defaultScrollSpeed;
        [SerializeField] [Range(1.0f,10.0f)] private float fastScrollRatio;
        [SerializeField] private ScrollRect creditsScrollView;
        [SerializeField] private RectTransform creditsContent;
        [SerializeField] private GenericButton fastForwardbutton;
        private CreditActivableElement[] activableElements;
        /// <summary>
        /// Infinity keeps the exit check in Update false until ScrollCredits reaches the bottom and
        /// sets a real time.
        /// </summary>
        private float timeForExit = Mathf.Infinity;
        private float timeForScroll;
        private bool readyForExit;

        private bool fastForwardButtonClicked = false;

        void Awake()
        {
            GameState.SetCurrentScene(SceneName.Credits);
            fastForwardbutton.onPointerDown += OnFastForwardStatusChangedCb;
            if (GameState.IsEndGame)
            {
                GameState.EndRun(RunState.GameOverType.victory);
                GameState.ScheduleSave();
            }
        }

        private void OnFastForwardStatusChangedCb(bool _isClicked)
        {
            this.fastForwardButtonClicked = _isClicked;
        }

        void Start()
        {
            timeForScroll = Time.time + secondsBeforeScroll;

            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.CreditSceneStarted);

            ResetScroll();
        }
        void OnDestroy()
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.CreditSceneEnded);
            // Pairs the subscription made in Awake, so the button stops calling into this
            // controller once it is destroyed.
            fastForwardbutton.onPointerDown -= OnFastForwardStatusChangedCb;
        }

        void ResetScroll()
        {
            // On a ScrollRect, 1 is the top of the vertical range and 0 the bottom.
            creditsScrollView.verticalNormalizedPosition = 1;
        }

        public void OnSkipCreditsClicked()
        {
            QuitCredits();
        }

        void QuitCredits()
        {
            // In confined mode nothing happens, so neither skipping nor reaching the end leaves
            // the scene.
            if (!RootScene.GameInConfinedMode)
            {
                ReloadingScreenController.reloadingStrategy = ReloadingStrategy.ReturnToMenu;
                RootScene.TriggerEvent("restart");
            }
        }

        void Update()
        {
            // Once the bottom is reached, scrolling stops. After timeForExit passes, QuitCredits
            // is called again on every frame until the scene changes.
            if(this.readyForExit)
            {
                if (Time.time > this.timeForExit)
                {
                    QuitCredits();
                }
            }
            else if (Time.time > this.timeForScroll)
            {
                bool fastScroll = Input.GetMouseButton(2) || this.fastForwardButtonClicked;
                ScrollCredits(fastScroll);
            }
            // This check runs in every phase, so the exit or validation key ends the cutscene at
            // any time, even during the initial delay.
            if (InputManager.HasExitKeyDown() || InputManager.HasValidationKeyDown())
            {
                RootScene.QuitCutscene();
            }
        }

        void ScrollCredits(bool _fastScroll)
        {

            this.EmphaseVisibleElements();

            float speedRatio = _fastScroll ? this.fastScrollRatio : 1;
            float newScroll = Mathf.Clamp(
                this.creditsScrollView.verticalNormalizedPosition - 
                this.defaultScrollSpeed * 
                speedRatio * 
                CORRECTION_RATIO * 
                Time.deltaTime,
                0,
                1);
            // The view is not set to 0 at the bottom; reaching it only arms the exit timer.
            // Because readyForExit is then true, ScrollCredits is not called again.
            if(newScroll <= 0)
            {
                this.readyForExit = true;
                this.timeForExit = Time.time + this.secondsBeforeQuitting;
            }
            else
            {
                this.creditsScrollView.verticalNormalizedPosition = newScroll;
            }
        }

        private void EmphaseVisibleElements()
        {
            if (this.activableElements == null)
            {
                this.activableElements = this.creditsScrollView.GetComponentsInChildren<CreditActivableElement>();
            }

            // Integer division halves the screen height. Elements whose middle lies within a
            // quarter of the screen height of contentPosY are highlighted. Example: a height of
            // 1080 gives 540, and content at anchored y 300 gives 840. An element at anchored y
            // -800 that is 100 high has its middle at 850, and |840 - 850| = 10 is under 270, so
            // it lights up.
            float screenCenter = Screen.height / 2;
            var contentAnchoredPositionY = this.creditsContent.anchoredPosition.y;
            var contentPosY = screenCenter + contentAnchoredPositionY;
            
            foreach (var activableElement in this.activableElements)
            {
                var rect = activableElement.transform as RectTransform;

                // The negated anchored y is the distance down the content. Adding half the height
                // gives the element's middle when its pivot is at its top edge.
                var relElementPos =  -rect.anchoredPosition.y;
                var posOffset = rect.sizeDelta.y / 2.0f;
                var elementPos = relElementPos + posOffset;

                if(Mathf.Abs(contentPosY - elementPos) < screenCenter / 2)
                {
                    activableElement.TryActivate();
                }
                else
                {
                    activableElement.TryDeActivate();
                }
            }
        }
    }
}
