/*
 * Controls a CanvasGroup's visibility through the states hidden, appearing, shown, disapearing and
 * fading. Show, Hide and Fade only record the start alpha, target alpha, delay and duration.
 * Update then counts the delay down, eases CanvasGroup.alpha with SmoothStep, and calls
 * InstantShow or InstantHide when an appear or disappear finishes. The Instant methods apply the
 * final alpha, content activation, interactivity and raycast blocking at once and raise the shown
 * or hidden callbacks. The showing and hiding callbacks fire at the start of a transition. Hidden
 * content is deactivated unless asked to stay active.
 */
using CryingSuns;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.UITools
{
	[RequireComponent(typeof(CanvasGroup))]
	public class UIGroupManager : MonoBehaviour
	{
		[SerializeField]
		private bool setTopMostOnShow;

		[SerializeField]
		private bool showOnAwake;

		[SerializeField]
		private float defaultShowDelay;

		[SerializeField]
		private bool blocksRaycasts;

		[SerializeField]
		private float fadeDuration = DEFAULT_FADE_DURATION;

		[SerializeField]
		private bool useUnscaledTime = true;

		/// <summary>
		/// Scaled or unscaled time at which the latest show began; read by IsShowingSince.
		/// </summary>
		private float timeSinceShowing;

		[SerializeField]
		private UIGroupManagerState state;

		[SerializeField]
		private GameObject optionalContentHolder;

		[SerializeField]
		private CanvasGroup optionalSubCanvasGroup;

		private CanvasGroup canvasGroup;

		/// <summary>
		/// Together with endAlpha, timer and fadeDuration this defines the curve Update follows.
		/// </summary>
		private float startAlpha;

		private float endAlpha = 1f;

		private float timer;

		/// <summary>
		/// Remaining wait before the transition timer starts; alpha is untouched while it is
		/// positive.
		/// </summary>
		private float delay;

		public const float DEFAULT_FADE_DURATION = 0.5f;

		public UnityAction<UIGroupManager> OnGroupShown;

		public UnityAction<UIGroupManager> OnGroupHidden;

		public UnityAction<UIGroupManager> OnGroupShowing;

		public UnityAction<UIGroupManager> OnGroupHiding;

		public UnityAction<UIGroupManager, float, UIGroupManagerState> OnGroupTransitioning;

		public UIGroupManagerState State
		{
			get
			{
				return state;
			}
			private set
			{
				state = value;
			}
		}

		public GameObject ContentHolder
		{
			get
			{
				// Falls back to this GameObject when no separate content holder is assigned.
				if (!(optionalContentHolder != null))
				{
					return base.gameObject;
				}
				return optionalContentHolder;
			}
		}

		public CanvasGroup CanvasGroup
		{
			get
			{
				if (canvasGroup == null)
				{
					canvasGroup = GetComponent<CanvasGroup>();
				}
				return canvasGroup;
			}
		}

		public bool IsHiddenOrHidding
		{
			get
			{
				// True for hidden and disapearing only; fading counts as visible here.
				if (state != UIGroupManagerState.hidden)
				{
					return state == UIGroupManagerState.disapearing;
				}
				return true;
			}
		}

		private void Awake()
		{
			if (showOnAwake)
			{
				Show();
			}
		}

		protected virtual void Update()
		{
			float deltaTime = (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
			bool isTransitioning = State == UIGroupManagerState.appearing || State == UIGroupManagerState.disapearing || State == UIGroupManagerState.fading;
			if (delay > 0f)
			{
				delay -= deltaTime;
				if (delay <= 0f)
				{
					if (State == UIGroupManagerState.appearing)
					{
						// When the delay expires, the duration is scaled by the alpha distance
						// left: appearing from alpha 0.4 with duration 0.5 takes 0.3 s,
						// disappearing from 0.4 takes 0.2 s. The scaled value is written back to
						// fadeDuration.
						fadeDuration *= 1f - CanvasGroup.alpha;
					}
					else if (State == UIGroupManagerState.disapearing)
					{
						fadeDuration *= CanvasGroup.alpha;
					}
				}
			}
			if (isTransitioning && delay <= 0f)
			{
				// delay is zero or negative here, so the part of the frame spent waiting is
				// removed: with delay 0.05 and a frame of 0.1, delay becomes -0.05 and the timer
				// advances 0.05.
				deltaTime += delay;
				delay = 0f;
				timer += deltaTime;
				// SmoothStep clamps its parameter, so past fadeDuration alpha holds at endAlpha;
				// fading has no end case below and keeps ticking at that alpha.
				CanvasGroup.alpha = Mathf.SmoothStep(startAlpha, endAlpha, timer / fadeDuration);
				if (timer >= fadeDuration)
				{
					switch (State)
					{
					case UIGroupManagerState.appearing:
						InstantShow();
						break;
					case UIGroupManagerState.disapearing:
						InstantHide();
						break;
					}
				}
				if (OnGroupTransitioning != null)
				{
					// Reported progress can exceed 1 on the final frame.
					OnGroupTransitioning(this, timer / fadeDuration, State);
				}
			}
		}

		public bool IsEffectivelyHidden()
		{
			// Exact zero test: a group partway through a fade-out still counts as visible, so
			// Toggle hides rather than shows.
			return CanvasGroup.alpha == 0f;
		}

		public void SetVisibility(bool _visibility)
		{
			if (_visibility)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}

		public void Toggle()
		{
			if (IsEffectivelyHidden())
			{
				Show();
			}
			else
			{
				Hide();
			}
		}

		public void InstantToggle()
		{
			if (IsEffectivelyHidden())
			{
				InstantShow();
			}
			else
			{
				InstantHide();
			}
		}

		public virtual void Hide(float _delay = 0f)
		{
			Hide(_delay, fadeDuration);
		}

		public virtual void Hide(float _delay, float _duration)
		{
			// Starts a fade-out only from a non-hidden state with active content; calling again
			// while disapearing keeps the running fade and its delay.
			if (ContentHolder.activeSelf && state != UIGroupManagerState.hidden)
			{
				if (state != UIGroupManagerState.disapearing)
				{
					fadeDuration = _duration;
					delay = _delay;
					endAlpha = 0f;
					startAlpha = CanvasGroup.alpha;
					timer = 0f;
					State = UIGroupManagerState.disapearing;
					CanvasGroup.interactable = false;
					if (OnGroupHiding != null)
					{
						OnGroupHiding(this);
					}
				}
			}
			else
			{
				// Hidden state with content still active, as after InstantHide(true), is finished
				// by InstantHide, which deactivates the content.
				if (ContentHolder.activeSelf)
				{
					InstantHide();
					return;
				}
				// With inactive content the state is not changed; only interactivity, raycasts and
				// the hidden callback are applied.
				CanvasGroup.interactable = false;
				if (blocksRaycasts)
				{
					CanvasGroup.blocksRaycasts = false;
				}
				if (OnGroupHidden != null)
				{
					OnGroupHidden(this);
				}
			}
		}

		public void Fade(float _endAlpha, float _delay = 0f, float _duration = DEFAULT_FADE_DURATION)
		{
			if (ContentHolder.activeSelf)
			{
				fadeDuration = _duration;
				delay = _delay;
				endAlpha = _endAlpha;
				startAlpha = CanvasGroup.alpha;
				timer = 0f;
				State = UIGroupManagerState.fading;
				// Leaves the group interactable, and blocking raycasts when configured, whatever
				// the target alpha.
				CanvasGroup.interactable = true;
				if (blocksRaycasts)
				{
					CanvasGroup.blocksRaycasts = true;
				}
			}
		}

		public virtual void Show(float _delay = -1f)
		{
			Show(_delay, fadeDuration);
		}

		public virtual void Show(float _delay, float _duration)
		{
			if (state != UIGroupManagerState.shown)
			{
				// A show in progress keeps running, so repeated Show calls restart neither the
				// fade nor its delay.
				if (state == UIGroupManagerState.appearing)
				{
					return;
				}
				// -1 selects defaultShowDelay; other values are used as given.
				if (_delay == -1f)
				{
					delay = defaultShowDelay;
				}
				else
				{
					delay = _delay;
				}
				if (!ContentHolder.activeSelf)
				{
					ContentHolder.SetActive(value: true);
					// Newly activated content starts transparent, so the fade-in begins at 0
					// rather than at a stale alpha.
					CanvasGroup.alpha = 0f;
				}
				fadeDuration = _duration;
				endAlpha = 1f;
				startAlpha = CanvasGroup.alpha;
				timer = 0f;
				CanvasGroup.interactable = true;
				if (blocksRaycasts)
				{
					CanvasGroup.blocksRaycasts = true;
				}
				if (optionalSubCanvasGroup != null)
				{
					// The sub-group stops catching raycasts while appearing and gets them back in
					// InstantShow.
					optionalSubCanvasGroup.blocksRaycasts = false;
				}
				if (setTopMostOnShow)
				{
					base.transform.SetAsLastSibling();
				}
				State = UIGroupManagerState.appearing;
				timeSinceShowing = (useUnscaledTime ? Time.unscaledTime : Time.time);
				if (OnGroupShowing != null)
				{
					OnGroupShowing(this);
				}
			}
			else
			{
				// Already shown: reapplies the shown settings and raises OnGroupShown again.
				InstantShow();
			}
		}

		public void InstantShow()
		{
			// An appearing group has already stamped its time and raised OnGroupShowing in Show,
			// so the end of its fade does not repeat them.
			if (State != UIGroupManagerState.appearing)
			{
				timeSinceShowing = (useUnscaledTime ? Time.unscaledTime : Time.time);
				if (OnGroupShowing != null)
				{
					OnGroupShowing(this);
				}
			}
			CanvasGroup.alpha = 1f;
			ContentHolder.SetActive(value: true);
			CanvasGroup.interactable = true;
			if (blocksRaycasts)
			{
				CanvasGroup.blocksRaycasts = true;
			}
			if (optionalSubCanvasGroup != null)
			{
				optionalSubCanvasGroup.blocksRaycasts = true;
			}
			if (setTopMostOnShow)
			{
				base.transform.SetAsLastSibling();
			}
			State = UIGroupManagerState.shown;
			if (OnGroupShown != null)
			{
				OnGroupShown(this);
			}
		}

		public virtual void InstantHide(bool _stayActive = false)
		{
			if (State != UIGroupManagerState.disapearing && OnGroupHiding != null)
			{
				OnGroupHiding(this);
			}
			CanvasGroup.alpha = 0f;
			// With _stayActive the content stays active at alpha 0 in the hidden state.
			ContentHolder.SetActive(_stayActive);
			CanvasGroup.interactable = false;
			if (blocksRaycasts)
			{
				CanvasGroup.blocksRaycasts = false;
			}
			State = UIGroupManagerState.hidden;
			if (OnGroupHidden != null)
			{
				OnGroupHidden(this);
			}
		}

		public bool IsShowingSince(float _timeInSeconds)
		{
			float currentTime = (useUnscaledTime ? Time.unscaledTime : Time.time);
			bool isShownOrAppearing = State == UIGroupManagerState.shown || State == UIGroupManagerState.appearing;
			// Strictly longer than the argument: shown at time 10, at 12.5 IsShowingSince(2) is
			// true and IsShowingSince(2.5) is false.
			bool isShowingLongEnough = currentTime - timeSinceShowing > _timeInSeconds;
			return isShownOrAppearing && isShowingLongEnough;
		}
	}
}
