using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Assertions;

using CryingSuns.Tools.Internationalization;
using System.Collections.Generic;
using CryingSuns.UITools;
using CryingSuns.Tools.Audio;
using UnityEngine.Events;

namespace CryingSuns.Tutorial
{
    /// <summary>
    /// Shows a tutorial as a series of steps, one translation key per step, each typed out over the
    /// item's mask. A left click moves to the next step.
    /// </summary>
    public class TutorialController : MonoBehaviour, IPointerClickHandler
    {
        public event UnityAction<TutorialKey> OnTutorialEnded;
        public event UnityAction<TutorialKey> OnTutorialStarted;
        public event UnityAction OnTutorialShowing;

        static private TutorialController instance = null;
        static public TutorialController Instance
        {
            get
            {
                // A destroyed controller compares equal to null in Unity, so the lookup runs again
                // after a scene change.
                if (instance == null)
                    instance = FindObjectOfType<TutorialController>();

                return instance;
            }
        }

        [SerializeField]
        float slideShowFrameDelay = 1f;
        [SerializeField]
        private UIGroupManager dialogWindow;
        [SerializeField]
        private TextMeshProUGUI tutorialText;
        [SerializeField]
        private TextMeshProUGUI stepsText;
        [SerializeField]
        private GameObject clickIndicator;
        [SerializeField]
        private GameObject tutorialImageContainer;
        [SerializeField]
        private Image tutorialImage;

        [SerializeField]
        private float appearingDuration = 0.5f;
        [SerializeField]
        private float disappearingDuration = 0.3f;

        [SerializeField]
        private List<TutorialItem> tutorialItems;

        private TutorialItem currentItem;
        private List<string> translationKeys = new List<string>();
        private int currentShownIndex;
        private bool isTalking = false;
        private bool hasStartedToTalk = false;
        private Tween talkingTween;
        private Sequence slideShowSequence;

        public bool TutorialIsVisible
        {
            private set;
            get;
        }

        Queue<TutorialKey> tutorialQueue = new Queue<TutorialKey>();

        static public bool TryStartTutorial(TutorialKey _key, float _delay = 0f, bool _force = false, bool _notify = true)
        {
            if (TutorialController.Instance != null)
            {
                if (GameState.CurrentSaveState.HasTutorialEnded(_key.ToString()) == false)
                {
                    // While a tutorial is showing, others wait in the queue and start without
                    // delay or force when it ends. This call then returns false.
                    if (Instance.TutorialIsVisible)
                    {
                        Instance.tutorialQueue.Enqueue(_key);
                    }
                    else
                    {
                        return Instance.TryStartTutorialFrom(_key, _delay, _force);
                    }
                }
                else if (_notify)
                {
                    Instance.OnTutorialEnded?.Invoke(_key);  // ensures the done tutorial won't show up on any case
                }
            }
            return false;
        }

        static public bool HasSeenTutorial(TutorialKey _key)
        {
            return GameState.CurrentSaveState.HasTutorialEnded(_key.ToString());
        }

        public bool TryStartTutorialFrom(TutorialKey _key, float _delay, bool _force = false)
        {
            // _force shows a tutorial even if it has ended or tutorials are skipped by the
            // configuration.
            if ((GameState.CurrentSaveState.HasTutorialEnded(_key.ToString()) == false
                && !GameConfig.Configuration.SkipTutorials) 
                || _force)
            {
                bool found = false;
                // There is no break, so with repeated keys the last item wins.
                foreach (TutorialItem item in tutorialItems)
                {
                    if (item.tutorialKey == _key)
                    {
                        currentItem = item;
                        found = true;
                    }
                }

                if (found)
                {
                    var translationRootKey = "cs.tutorial." + _key + ".{0}";
                    // The number of keys found is the number of steps, and the step counter shows
                    // it as TOTAL.
                    i18n.FillWithIterativeKeys(translationRootKey, translationKeys);
                    if (translationKeys.Count > 0)
                    {
                        // Reset removes OnTutoShownCb before it is added below, so the handler is
                        // never attached twice.
                        Reset();
                        currentShownIndex = 0;

                        OnTutorialShowing?.Invoke();
                        GetComponent<UIGroupManager>().OnGroupShown += OnTutoShownCb;
                        GetComponent<UIGroupManager>().Show(_delay, appearingDuration);

                        if (currentItem.images.Length > 0)
                        {
                            // A previous slideshow would keep swapping sprites in the same image.
                            if (slideShowSequence != null && slideShowSequence.IsActive())
                                slideShowSequence.Kill();

                            slideShowSequence = DOTween.Sequence();
                            slideShowSequence.SetUpdate(true);   // So that we keep the slideshow while timescale is 0

                            for (int i = 0; i < currentItem.images.Length; i++)
                            {
                                // A local is used so each callback captures its own sprite rather
                                // than the shared loop variable.
                                var currentImage = currentItem.images[i];
                                slideShowSequence.AppendCallback(() => tutorialImage.sprite = currentImage);
                                slideShowSequence.AppendInterval(slideShowFrameDelay);
                            }
                            // -1 makes the slideshow loop forever.
                            slideShowSequence.SetLoops(-1);

                            tutorialImageContainer.gameObject.SetActive(true);
                        }
                        else
                            tutorialImageContainer.gameObject.SetActive(false);

                        // Clicks do nothing until the first step has shown.
                        hasStartedToTalk = false;
                        TutorialIsVisible = true;
                        return true;
                    }
                    else
                        Assert.IsTrue(false, "Tutorial could not be shown, no translation matching: " + translationRootKey);
                }
                else
                    Assert.IsTrue(false, "Tutorial could not be shown: no tuto item found with key " + _key);
            }
            else if (GameState.CurrentSaveState.HasTutorialEnded(_key.ToString()))
            {
                OnTutorialEnded?.Invoke(_key);  // ensures the done tutorial won't show up
            }
            return false;
        }

        void Reset()
        {
            for (int i = 0; i < tutorialItems.Count; i++)
                tutorialItems[i].mask?.InstantHide();

            tutorialText.text = "";
            currentShownIndex = -1;
            clickIndicator.gameObject.SetActive(false);
            dialogWindow.InstantHide();
            GetComponent<UIGroupManager>().OnGroupShown -= OnTutoShownCb;
        }

        private void OnDestroy()
        {
            instance = null;
            GetComponent<UIGroupManager>().OnGroupShown -= OnTutoShownCb;
        }

        void OnTutoShownCb(UIGroupManager _unused)
        {
            // Step 0 is shown only once the whole group has appeared.
            if (TryShow(currentShownIndex) && OnTutorialStarted != null)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Tutorial_Step_In, null);
                OnTutorialStarted(currentItem.tutorialKey); 
            }
        }


        
        private bool TryShow(int _index)
        {
            bool hasMask = (currentItem.mask != null);
            bool hasAnchor = (currentItem.anchor != null);

            Assert.IsTrue(hasMask, string.Format("Tutorial {0} has no mask", currentItem.tutorialKey));
            Assert.IsTrue(hasAnchor, string.Format("Tutorial {0} has no anchor", currentItem.tutorialKey));

            // An index past the last key returns false, which ends the tutorial on click.
            if (translationKeys.Count > _index && hasMask && hasAnchor)
            {
                currentShownIndex = _index;

                // These are subscribed for every step; each handler removes itself when it fires.
                currentItem.mask.OnGroupShown += ShowDialogWindow;
                currentItem.mask.OnGroupHiding += HideDialogWindow;
                currentItem.mask.Show(GameConfig.Configuration.TimingsConfiguration.HoverInfoHide, GameConfig.Configuration.TimingsConfiguration.HoverInfoShow);

                clickIndicator.gameObject.SetActive(false);

                stepsText.text = i18n.t("cs.ui.tutorial.step", new string[] {
                    "STEP", (_index + 1).ToString(), "TOTAL", translationKeys.Count.ToString()
                });

                tutorialText.text = "";
                // Until the typing tween completes, a click speeds it up instead of moving on.
                isTalking = true;
                hasStartedToTalk = true;
                return true;
            }
            else
                return false;
        }

        private void ShowDialogWindow(UIGroupManager _tutorialItemMask)
        {
            dialogWindow.transform.position = currentItem.anchor.position;
            dialogWindow.Show(-1);

            string text = i18n.t(translationKeys[currentShownIndex]);

            // An old tween would keep writing the previous step's text.
            if (talkingTween != null)
            {
                talkingTween.Kill();
                talkingTween = null;
            }

            // Types the text over 2 seconds on unscaled time, so it runs while the game is paused.
            // SetOptions(true) keeps rich text tags whole.
            talkingTween = DOTween.To(() => "", x => tutorialText.text = x, text, 2).SetUpdate(true).SetEase(Ease.Linear).SetOptions(true).OnComplete(() =>
            {
                isTalking = false;
                clickIndicator.gameObject.SetActive(true);
            });

            _tutorialItemMask.OnGroupShown -= ShowDialogWindow;
        }

        void HideDialogWindow(UIGroupManager _gm)
        {
            dialogWindow.InstantHide();
            _gm.OnGroupHiding -= HideDialogWindow;
        }

        void EndTutorial(bool _wasSkiped)
        {
            if (!_wasSkiped)  // if was skipped, then dont display animation
            {
                TutorialIsVisible = false;
                GameState.CurrentSaveState.TutorialEnded(currentItem.tutorialKey.ToString());
                GetComponent<UIGroupManager>().Hide(0, disappearingDuration);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Tutorial_Step_Out, null);
            }
            OnTutorialEnded?.Invoke(currentItem.tutorialKey);
            // The queue is drained one at a time: each tutorial that ends starts the next.
            if (!_wasSkiped && TutorialController.Instance.tutorialQueue.Count > 0)
                TutorialController.TryStartTutorial(TutorialController.Instance.tutorialQueue.Dequeue());
        }
        

        public void OnPointerClick(PointerEventData eventData)
        {
            if (hasStartedToTalk)
            {
                if (!isTalking && (eventData.button == PointerEventData.InputButton.Left))
                {
                    if (TryShow(currentShownIndex + 1) == false)
                        EndTutorial(false);
                }
                else
                {
                    if (talkingTween != null)
                        talkingTween.timeScale = 30f;
                }
            }
        }
    }
}
