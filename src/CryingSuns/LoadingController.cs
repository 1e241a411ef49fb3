/*
 * Drives the full-screen transitions: a loading image, a sector and chapter title overlay that
 * also serves as a plain black screen, and an end-of-chapter overlay with buttons. The loading
 * image fades through a DOTween sequence, and isLoading stays true from ShowLoading until the
 * HideLoading fade ends. SceneIsLoaded only acts while that flag is set, so the usual order is
 * ShowLoading, then SceneIsLoaded. The overlays report completion through one-shot OnGroupShown
 * and OnGroupHidden handlers that remove themselves. Any stale handler triggers an assert and is
 * cleared, so only one pending callback exists per event.
 */
using System.Collections;

using CryingSuns.Cutscenes;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;

using DG.Tweening;

using TMPro;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns
{
    public class LoadingController : MonoBehaviour
    {
        private const string LOADING_TEXTURE_2K_PREFIX = "loading_screen_2048_";
        private const string LOADING_TEXTURE_4K_PREFIX = "loading_screen_4096_";
        private const string LOADING_TEXTURE_CHAPTER_1_SUFFIX = "chapter_1";
        private const string LOADING_TEXTURE_CHAPTER_OTHER_SUFFIX = "chapter_other";

        /// <summary>
        /// Used both as the limit for the GPU's maximum texture size and as the minimum screen
        /// width for the 4096 image.
        /// </summary>
        private const int LOADING_TEXTURE_4K_THRESHOLD = 2048;

        private const float TRANSITION_DURATION = 0.5f;

        /// <summary>
        /// Extra wait after the loading fade-in before the caller's callback runs, and the
        /// black-screen fade time used by the end-chapter buttons.
        /// </summary>
        private const float MINIMAL_LOADING_SCREEN_DELAY = 1f;

        [Header("End Chapter Overlay")]
        [SerializeField] private UIGroupManager endChapterOverlay;
        [SerializeField] private UIGroupManager endChapterTexts;
        [SerializeField] private UIGroupManager buttonsPanel;
        [SerializeField] private TextMeshProUGUI endChapterText;

        [Header("Chapter Sector Overlay")]
        [SerializeField] private UIGroupManager nextSectorOverlay;
        [SerializeField] private UIGroupManager nextSectorTexts;
        [SerializeField] private TextMeshProUGUI nextSectorText;

        [SerializeField] private TextMeshProUGUI chapterText;
        [SerializeField] private TextMeshProUGUI chapterTitle;

        [Header("Loading Screen")]
        [SerializeField] private UIGroupManager loadingGroupManager;

        [SerializeField] private RawImage loadingImage;
        [SerializeField] private TextMeshProUGUI loadingMessage;

        private Texture2D loadingTexture;

        private Sequence apparitionSequence;

        /// <summary>
        /// True from the start of ShowLoading until the HideLoading fade has finished.
        /// </summary>
        public bool isLoading;

        public void InstantHideLoading()
        {
            loadingGroupManager.InstantHide();
        }

        public void InstantShowLoading()
        {
            loadingGroupManager.InstantShow();
        }

        /// <summary>
        /// Does nothing unless a loading screen is up. It puts the sector overlay up instantly
        /// behind the loading image and fades the loading image out. Then it fades the sector texts
        /// in over 1 s and hides the overlay after a 2 s delay over 1.5 s. The callback runs once
        /// the overlay reports that it is hidden.
        /// </summary>
        public void SceneIsLoaded(int _sectorNumber, int chapterNumber, UnityAction _callback = null)
        {
            if (isLoading)
            {
                ShowSector(_sectorNumber, chapterNumber, null, true);

                HideLoading(() =>
                {
                    nextSectorTexts.Show(0f, 1f);

                    UnityAction<UIGroupManager> onHide = null;
                    onHide = (_b) =>
                    {
                        nextSectorOverlay.OnGroupHidden -= onHide;

                        _callback?.Invoke();
                    };

                    if (nextSectorOverlay.OnGroupHidden != null)
                    {
                        Assert.IsTrue(false, "There should be no callback registered on nextSectorOverlay OnGroupHidden");
                        nextSectorOverlay.OnGroupHidden = null;
                    }

                    nextSectorOverlay.OnGroupHidden += onHide;

                    nextSectorOverlay.Hide(2f, 1.5f);
                });
            }
        }

        /// <summary>
        /// The fade takes TRANSITION_DURATION, 0.5 s. Only after it ends is the object deactivated,
        /// isLoading cleared and the callback invoked.
        /// </summary>
        public void HideLoading(UnityAction _callback = null)
        {
            CleanApparitionSequence();

            apparitionSequence = DOTween.Sequence();

            apparitionSequence.Insert(0f, loadingGroupManager.CanvasGroup.DOFade(0f, TRANSITION_DURATION));

            apparitionSequence.AppendCallback(() =>
            {
                loadingGroupManager.gameObject.SetActive(false);

                isLoading = false;

                _callback?.Invoke();
            });
        }

        /// <summary>
        /// Any earlier transition is killed first, and pointer feedback is reset. The loading image
        /// fades in while the message fades in from zero and slides up from 50 units below its
        /// place. The callback runs 1 s after the 0.5 s fade ends, so about 1.5 s after the call,
        /// and it does not run if no callback is given.
        /// </summary>
        public void ShowLoading(int _chapterNumber, UnityAction _callback = null)
        {
            CleanApparitionSequence();

            if (MouseFeedback.HasInstance)
            {
                MouseFeedback.Instance.ResetAll();
            }

            isLoading = true;

            SetLoadingTexture(_chapterNumber);

            apparitionSequence = DOTween.Sequence();

            loadingGroupManager.gameObject.SetActive(true);

            apparitionSequence.Insert(0f, loadingGroupManager.CanvasGroup.DOFade(1f, TRANSITION_DURATION));

            apparitionSequence.Insert(0f, loadingMessage.GetComponent<CanvasGroup>().DOFade(0f, TRANSITION_DURATION)
                                                        .From());

            apparitionSequence.Insert(0f, loadingMessage.GetComponent<RectTransform>().DOAnchorPosY(-50f, TRANSITION_DURATION)
                                                        .From()
                                                        .SetRelative(true));

            apparitionSequence.AppendCallback(() =>
            {
                if (_callback != null)
                {
                    DOVirtual.DelayedCall(MINIMAL_LOADING_SCREEN_DELAY, () =>
                     {
                         _callback.Invoke();
                     });
                }
            });
        }

        /// <summary>
        /// Chapters 1 to 6 map to a localisation key. Any other number asserts and leaves the key
        /// empty. The label fills SECTOR_INDEX and SECTOR_MAX; sector 3 gives "3" as the index.
        /// Once the overlay reports it is shown, the callback runs. The after-callback, if given,
        /// is tied to the next hide. Then DelayedHide hides the overlay after a 1 s delay over 1.5
        /// s.
        /// </summary>
        public void ShowSector(int _sectorNumber, int chapterNumber, UnityAction _callback = null, bool _instant = false, UnityAction _afterCallback = null)
        {
            var chapterString = "";

            switch (chapterNumber)
            {
                case 1: chapterString = "cs.chapter.one"; break;
                case 2: chapterString = "cs.chapter.two"; break;
                case 3: chapterString = "cs.chapter.three"; break;
                case 4: chapterString = "cs.chapter.four"; break;
                case 5: chapterString = "cs.chapter.five"; break;
                case 6: chapterString = "cs.chapter.six"; break;
                default: Assert.IsFalse(true, "This chapter doesn't exist " + chapterNumber); break;
            }

            chapterText.text = i18n.t(chapterString);

            chapterTitle.text = i18n.t(chapterString + ".name").ToUpper();

            nextSectorText.text = i18n.t("cs.exploration.nextSectorOverlay.label"
                                         , "SECTOR_INDEX", _sectorNumber.ToString()
                                         , "SECTOR_MAX", GameConfig.Configuration.MaxSectorNumberForAllPlayMode.ToString());

            nextSectorOverlay.InstantHide();

            UnityAction<UIGroupManager> onShown = null;
            onShown = (_) =>
            {
                nextSectorOverlay.OnGroupShown -= onShown;

                _callback?.Invoke();

                if (_afterCallback != null)
                {
                    UnityAction<UIGroupManager> onHide = null;
                    onHide = (_b) =>
                    {
                        nextSectorOverlay.OnGroupHidden -= onHide;

                        _afterCallback?.Invoke();
                    };

                    if (nextSectorOverlay.OnGroupHidden != null)
                    {
                        Assert.IsTrue(false, "There should be no callback registered on nextSectorOverlay OnGroupHidden");
                        nextSectorOverlay.OnGroupHidden = null;
                    }

                    nextSectorOverlay.OnGroupHidden += onHide;
                }

                StartCoroutine(DelayedHide());
            };

            if (nextSectorOverlay.OnGroupShown != null)
            {
                Assert.IsTrue(false, "There should be no callback registered on nextSectorOverlay OnGroupShown");
                nextSectorOverlay.OnGroupShown = null;
            }

            nextSectorOverlay.OnGroupShown += onShown;

            nextSectorTexts.InstantHide();

            // Instant mode shows the overlay at once but leaves the texts hidden. Otherwise the
            // overlay uses its default show and the texts fade in over 0.5 s.
            if (_instant)
            {
                nextSectorOverlay.InstantShow();
            }
            else
            {
                nextSectorOverlay.Show();

                nextSectorTexts.Show(TRANSITION_DURATION);
            }
        }

        /// <summary>
        /// Hides the game menu, then shows the end-chapter overlay. The buttons fade in over 0.75
        /// s, slower than the texts at 0.5 s. The shown handler calls DelayedHide only when a
        /// callback was given, and that hides the sector overlay, not this one.
        /// </summary>
        public void ShowEndChapter(int chapterNumber, UnityAction _callback = null, bool _instant = false)
        {
            RootScene.ActivateGameMenu(false);

            var chapterString = "";

            switch (chapterNumber)
            {
                case 1: chapterString = "cs.chapter.one"; break;
                case 2: chapterString = "cs.chapter.two"; break;
                case 3: chapterString = "cs.chapter.three"; break;
                case 4: chapterString = "cs.chapter.four"; break;
                case 5: chapterString = "cs.chapter.five"; break;
                case 6: chapterString = "cs.chapter.six"; break;
                default: Assert.IsFalse(true, "This chapter doesn't exist " + chapterNumber); break;
            }

            endChapterText.text = i18n.t(chapterString);

            endChapterOverlay.InstantHide();

            UnityAction<UIGroupManager> onShown = null;

            onShown = (_) =>
            {
                endChapterOverlay.OnGroupShown -= onShown;

                _callback?.Invoke();

                if (_callback != null)
                {
                    StartCoroutine(DelayedHide());
                }
            };

            if (endChapterOverlay.OnGroupShown != null)
            {
                Assert.IsTrue(false, "There should be no callback registered on endChapterOverlay OnGroupShown");
                endChapterOverlay.OnGroupShown = null;
            }

            endChapterOverlay.OnGroupShown += onShown;

            endChapterTexts.InstantHide();
            buttonsPanel.InstantHide();

            if (_instant)
            {
                endChapterOverlay.InstantShow();
            }
            else
            {
                endChapterOverlay.Show();
                endChapterTexts.Show(TRANSITION_DURATION);
                buttonsPanel.Show(TRANSITION_DURATION * 1.5f);
            }
        }

        /// <summary>
        /// Fades to black over 1 s, then removes the end-chapter overlay. When the run came from
        /// chapter four and chapter five has never been started, it ends to the main menu. In every
        /// other case it clears the chapter-four flag and restarts the run as a victory.
        /// </summary>
        public void OnContinueButtonClicked()
        {
            ShowBlackScreen(MINIMAL_LOADING_SCREEN_DELAY, () =>
            {
                HideEndChapter();

                if (CS001Controller.isFromChapterFour && !GameState.CurrentSaveState.firstStartChapter5Done)
                {
                    RootScene.EndRunAndMainMenu(RunState.GameOverType.victory);
                }
                else
                {
                    if (CS001Controller.isFromChapterFour)
                    {
                        CS001Controller.isFromChapterFour = false;
                    }

                    RootScene.EndRunAndRestart(RunState.GameOverType.victory, true);
                }
            });
        }

        /// <summary>
        /// Behind a 1 s black screen, it always ends the run as a victory and returns to the main
        /// menu, clearing the chapter-four flag first.
        /// </summary>
        public void OnReturnToMainMenuButtonClicked()
        {
            ShowBlackScreen(MINIMAL_LOADING_SCREEN_DELAY, () =>
            {
                HideEndChapter();

                // Specific to the chapter 4's tutorial : back to the main menu
                if (CS001Controller.isFromChapterFour)
                {
                    CS001Controller.isFromChapterFour = false;
                }

                RootScene.EndRunAndMainMenu(RunState.GameOverType.victory);
            });
        }

        public void HideEndChapter()
        {
            endChapterOverlay.InstantHide();
        }

        /// <summary>
        /// Hides the sector overlay with no delay over 0.5 s, and runs the callback once the
        /// overlay reports it is hidden.
        /// </summary>
        public void HideBlackScreen(UnityAction _callback = null)
        {
            UnityAction<UIGroupManager> onHide = null;

            onHide = (_b) =>
            {
                nextSectorOverlay.OnGroupHidden -= onHide;

                _callback?.Invoke();
            };

            if (nextSectorOverlay.OnGroupHidden != null)
            {
                Assert.IsTrue(false, "There should be no callback registered on nextSectorOverlay OnGroupHidden");
                nextSectorOverlay.OnGroupHidden = null;
            }

            nextSectorOverlay.OnGroupHidden += onHide;

            StartCoroutine(DelayedHide(0f, 0.5f));
        }

        /// <summary>
        /// Uses the sector overlay as a black screen: it and its texts are hidden at once first, so
        /// the texts stay hidden. It then fades in over _duration, or shows at once when _instant
        /// is set. DelayedHide fades it back out only when both a callback and _hide are given.
        /// </summary>
        public void ShowBlackScreen(float _duration, UnityAction _callback = null, bool _instant = false, bool _hide = false)
        {
            nextSectorOverlay.InstantHide();
            nextSectorTexts.InstantHide();

            if (MouseFeedback.HasInstance)
            {
                MouseFeedback.Instance.ResetAll();
            }

            UnityAction<UIGroupManager> onShown = null;

            onShown = (_) =>
            {
                nextSectorOverlay.OnGroupShown -= onShown;

                _callback?.Invoke();

                if (_callback != null && _hide)
                {
                    StartCoroutine(DelayedHide());
                }
            };

            if (nextSectorOverlay.OnGroupShown != null)
            {
                Assert.IsTrue(false, "There should be no callback registered on nextSectorOverlay OnGroupShown");
                nextSectorOverlay.OnGroupShown = null;
            }

            nextSectorOverlay.OnGroupShown += onShown;

            if (_instant)
            {
                nextSectorOverlay.InstantShow();
            }
            else
            {
                nextSectorOverlay.Show(0f, _duration);
            }
        }

        /// <summary>
        /// Waits ten end-of-frame steps before starting the sector overlay's hide. By default the
        /// hide has a 1 s delay and lasts 1.5 s.
        /// </summary>
        private IEnumerator DelayedHide(float _delay = 1f, float _duration = 1.5f)
        {
            for (var i = 0; i < 10; i++)
            {
                yield return new WaitForEndOfFrame();
            }

            nextSectorOverlay.Hide(_delay, _duration);
        }

        /// <summary>
        /// With _complete true, DOTween completes the sequence before killing it, so its end values
        /// are applied. Either way the reference is dropped.
        /// </summary>
        private void CleanApparitionSequence(bool _complete = true)
        {
            if (apparitionSequence != null && apparitionSequence.IsActive())
            {
                apparitionSequence.Kill(_complete);
            }

            apparitionSequence = null;
        }

        /// <summary>
        /// The 2048 image is chosen when the GPU's largest texture is at most 2048 or the screen is
        /// narrower than 2048. A 1920-wide screen gives "loading_screen_2048_chapter_1" for chapter
        /// 1, and every chapter other than 1 uses the "chapter_other" image.
        /// </summary>
        private void SetLoadingTexture(int _chapterNumber)
        {
            var prefix = "";

            if (SystemInfo.maxTextureSize <= LOADING_TEXTURE_4K_THRESHOLD ||
                Screen.currentResolution.width < LOADING_TEXTURE_4K_THRESHOLD)
            {
                prefix = LOADING_TEXTURE_2K_PREFIX;
            }
            else
            {
                prefix = LOADING_TEXTURE_4K_PREFIX;
            }

            if (_chapterNumber == 1)
            {
                prefix += LOADING_TEXTURE_CHAPTER_1_SUFFIX;
            }
            else
            {
                prefix += LOADING_TEXTURE_CHAPTER_OTHER_SUFFIX;
            }

            loadingTexture = Resources.Load<Texture2D>(prefix);

            loadingImage.texture = loadingTexture;
        }

        private void OnDestroy()
        {
            CleanApparitionSequence();
        }
    }
}
