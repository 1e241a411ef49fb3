/*
 * Spawns floating text, with an optional icon, that waits a short delay, slides in a direction
 * while fading, then destroys itself. Static dictionaries throttle output. Feedbacks spawned at
 * the same world position are spaced at least 0.3 s apart, with the delay capped at 0.8 s. A
 * notification type repeated within 4 s is dropped. Notifications share a static list and counter
 * that offset each new one so they stack. An entry leaves the stack when its fade starts or when
 * it is destroyed. A destroy timer set in Start removes the object even if its tween never
 * completes.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using DG.Tweening;
using DG.Tweening.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static DG.Tweening.DOTweenModuleUI;

namespace CryingSuns.UI
{
  public class GaugeFeedback : MonoBehaviour
  {
    public const float MIN_SECONDS_BETWEEN_FEEDBACKS = 0.3f;
    public const float MAX_SECONDS_DELAY = 0.8f;
    [SerializeField] private CryingSuns.Tools.Colorifier colorifier;
    [SerializeField] private TextMeshProUGUI feedbackText;
    [SerializeField] private Image feedbackImage;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private float movingDistance = 30;
    [SerializeField] private float movingDuration = 1;
    [SerializeField] private float fadeDelay = 0.5f;
    /// <summary>
    /// −1 means the duration is derived: the fade fills whatever remains of the move after
    /// fadeDelay.
    /// </summary>
    [SerializeField] private float fadeDuration = -1;
    [SerializeField] private bool changeIconSize = true;
    /// <summary>
    /// Keyed by exact world position. It stores when the latest feedback at that position starts
    /// showing, counting its delay. Created on first use.
    /// </summary>
    private static Dictionary<Vector3, float> lastFeedbackTimes;
    private const float IMAGE_Y_OFFSET = 16;
    private const float MIN_SECONDS_BETWEEN_NOTIFICATIONS = 4;
    public Vector2 direction = Vector2.down;
    private bool showImage;
    private RectTransform textTransform;
    private Vector3 startingPosition;
    private WwiseEventLinkNames? feedbackSound;
    private Sequence mySequence;
    private Coroutine delayRoutine;
    /// <summary>
    /// Time each notification type was last requested, including requests that were suppressed.
    /// </summary>
    private static Dictionary<NotificationType, float> lastNotificationTimes = new Dictionary<NotificationType, float>();
    private static List<GaugeFeedback> shownNotifications = new List<GaugeFeedback>();
    /// <summary>
    /// Number of notifications currently stacked. It sets the vertical offset for the next one and
    /// falls back to zero when the stack empties.
    /// </summary>
    private static int notificationsCount = 0;

    private void Start()
    {
      this.feedbackText.text = "";
      // The static creators set the timing fields right after Instantiate, before Start runs, so a
      // notification lives at most 0.8 + 0.25 + 3 + 1 = 5.05 s.
      Destroy(this.gameObject, MAX_SECONDS_DELAY + this.movingDuration + this.fadeDelay + this.fadeDuration);
    }

    private void OnDestroy()
    {
      this.CleanSequence();
      if (this.delayRoutine != null)
        this.StopCoroutine(this.delayRoutine);
      this.CleanNotificationCount();
    }

    private void CleanNotificationCount()
    {
      GaugeFeedback.shownNotifications.Remove(this);
      // A single leftover entry that compares equal to null (a destroyed instance) is dropped so
      // the counter can reset.
      if (GaugeFeedback.shownNotifications.Count == 1 && GaugeFeedback.shownNotifications[0] == null)
        GaugeFeedback.shownNotifications.Clear();
      if (GaugeFeedback.shownNotifications.Count != 0)
        return;
      // The counter resets only when no notifications remain, so the next one starts at its spawn
      // position again.
      GaugeFeedback.notificationsCount = 0;
    }

    private void DisplayFeedback(
      string _feedback,
      FeedbackColorType _feedbackType,
      int _textSize = 18,
      Sprite _icon = null)
    {
      this.feedbackImage.gameObject.SetActive(false);
      this.canvasGroup.alpha = 0.0f;
      // Layout is rebuilt while the graphics are invisible (alpha 0, image off), so nothing
      // flashes before the delayed display.
      LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
      this.gameObject.SetActive(true);
      if (_icon != null)
      {
        this.feedbackImage.sprite = _icon;
        this.showImage = true;
      }
      else
        this.showImage = false;
      this.startingPosition = this.transform.position;
      if (GaugeFeedback.lastFeedbackTimes == null)
        GaugeFeedback.lastFeedbackTimes = new Dictionary<Vector3, float>();
      float lastFeedbackTime = 0.0f;
      // A position seen for the first time reads 0 as its last time, so its time since the last
      // feedback is large and it gets no delay.
      if (!GaugeFeedback.lastFeedbackTimes.TryGetValue(this.startingPosition, out lastFeedbackTime))
        GaugeFeedback.lastFeedbackTimes[this.startingPosition] = 0.0f;
      float timeSinceLastFeedback = Time.time - lastFeedbackTime;
      // Example: if the last feedback here was shown at 10.0 and now is 10.1, the delay is 0.3 −
      // 0.1 = 0.2 s. If the last one is queued to appear at 10.5, the delay is 0.3 + 0.4 = 0.7 s.
      // Anything longer is capped at 0.8.
      float _delay = Mathf.Min(MAX_SECONDS_DELAY, Mathf.Max(0.0f, MIN_SECONDS_BETWEEN_FEEDBACKS - timeSinceLastFeedback));
      this.feedbackText.enabled = false;
      this.feedbackText.fontSize = (float) _textSize;
      if (this.changeIconSize)
      {
        // The icon is a square of text size + 4, shifted vertically by that size minus 24. Size 12
        // gives 16×16 at y −8; size 18 gives 22×22 at y −2.
        this.feedbackImage.rectTransform.sizeDelta = Vector2.one * (float) (_textSize + 4);
        this.feedbackImage.rectTransform.anchoredPosition = new Vector2(0.0f, (float) (_textSize + 4) - 24f);
      }
      if (this.delayRoutine != null)
        this.StopCoroutine(this.delayRoutine);
      // A coroutine cannot start on an object that is inactive in the hierarchy, so in that case
      // the feedback is dropped and destroyed.
      if (this.gameObject.activeInHierarchy && this.gameObject.activeSelf)
      {
        this.delayRoutine = this.StartCoroutine(this.DisplayFeedbackWithDelay(_feedback, _feedbackType, _delay));
        // Records when this feedback will appear, so the next one at the same position is spaced
        // 0.3 s after it.
        GaugeFeedback.lastFeedbackTimes[this.startingPosition] = Time.time + _delay;
      }
      else
      {
        this.CleanNotificationCount();
        Destroy(this.gameObject);
      }
    }

    private IEnumerator DisplayFeedbackWithDelay(
      string _feedback,
      FeedbackColorType _feedbackType,
      float _delay)
    {
      yield return new WaitForSeconds(_delay);
      this.feedbackText.enabled = true;
      float result;
      // An Auto feedback whose text parses as a number is shown as a signed integer coloured by
      // its sign; any other text is shown as given. Example: "5.7" becomes +5, because the cast
      // truncates.
      if (_feedbackType == FeedbackColorType.Auto && float.TryParse(_feedback, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out result))
        this.DisplayValueChangeBeforeSelfDestruct((int) result, _feedbackType);
      else
        this.DisplayTextBeforeSelfDestruct(_feedback, _feedbackType.ToColor());
    }

    private void DisplayValueChangeBeforeSelfDestruct(
      int _valueToDisplay,
      FeedbackColorType _feedbackType)
    {
      // Positive values get an explicit "+". Zero keeps the Auto colour and shows "0".
      string _textToDisplay = _valueToDisplay > 0 ? "+" + _valueToDisplay.ToString() : _valueToDisplay.ToString();
      Color _textColor = _feedbackType.ToColor();
      if (_feedbackType == FeedbackColorType.Auto)
      {
        if (_valueToDisplay > 0)
          _textColor = GameConfig.Configuration.ColorsConfiguration.DefaultPositive;
        else if (_valueToDisplay < 0)
          _textColor = GameConfig.Configuration.ColorsConfiguration.DefaultDanger;
      }
      this.DisplayTextBeforeSelfDestruct(_textToDisplay, _textColor);
    }

    private void DisplayTextBeforeSelfDestruct(string _textToDisplay, Color _textColor)
    {
      this.textTransform = this.transform as RectTransform;
      this.canvasGroup.alpha = 1f;
      this.feedbackText.text = _textToDisplay;
      this.feedbackText.color = _textColor;
      this.feedbackImage.color = _textColor;
      this.feedbackImage.gameObject.SetActive(this.showImage);
      if (this.colorifier != null)
        this.colorifier.Color = this.colorifier.Color;
      if (this.fadeDuration == -1f)
      {
        // Runs at most once per instance, because fadeDuration is overwritten. Example: a
        // fadeDelay of 0.5 and a move of 1 give a 0.5 s fade that ends with the move.
        this.fadeDelay = Mathf.Min(this.fadeDelay, this.movingDuration);
        this.fadeDuration = this.movingDuration - this.fadeDelay;
      }
      if (this.feedbackSound.HasValue)
        WwiseEventLinks.TriggerNamedLink(this.feedbackSound.Value);
      this.CleanSequence();
      this.mySequence = DOTween.Sequence();
      // The move starts at time 0. The fade and the stack removal both start at fadeDelay, so a
      // new notification can take this one's place as it fades. Completing the sequence destroys
      // the object.
      this.mySequence.Append(DOTween.To(new DOGetter<Vector2>(() => this.textTransform.anchoredPosition), new DOSetter<Vector2>(x => this.textTransform.anchoredPosition = x), this.textTransform.anchoredPosition + this.direction * this.movingDistance, this.movingDuration)).Insert(this.fadeDelay, this.canvasGroup.DOFade(0.0f, this.fadeDuration)).InsertCallback(this.fadeDelay, () =>
      {
        // With an empty list the counter is forced to zero. Otherwise only an instance still in
        // the list decrements it, so a single notification never decrements twice.
        if (GaugeFeedback.shownNotifications.Count == 0)
        {
          GaugeFeedback.notificationsCount = 0;
        }
        else
        {
          if (!GaugeFeedback.shownNotifications.Contains(this))
            return;
          GaugeFeedback.shownNotifications.Remove(this);
          GaugeFeedback.notificationsCount = Mathf.Max(0, GaugeFeedback.notificationsCount - 1);
        }
      }).OnComplete(() => Destroy(this.gameObject));
    }

    private void CleanSequence()
    {
      // Only a live sequence is killed; the field is cleared either way so a new sequence can be
      // built.
      if (this.mySequence != null && this.mySequence.IsActive())
        this.mySequence.Kill();
      this.mySequence = null;
    }

    public static void CreateGaugeFeedback(
      string _textTodisplay,
      Transform _spawnPosition,
      FeedbackColorType _feedbackType,
      Transform _parent = null)
    {
      // The feedback is parented to _parent when one is given, otherwise to the spawn transform
      // itself, and placed at the spawn's world position and rotation.
      Transform rootCanvas = _parent == null ? _spawnPosition : _parent;
      GaugeFeedback component = Instantiate(GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, "GaugeFeedback").GetPrefab<GaugeFeedback>(), _spawnPosition.position, _spawnPosition.rotation, rootCanvas);
      component.DisplayFeedback(_textTodisplay, _feedbackType);
    }

    public static void CreateFeedback(
      string _textTodisplay,
      Vector3 _spawnPosition,
      FeedbackColorType _feedbackType,
      Transform _parent,
      Sprite _icon = null)
    {
      GaugeFeedback component = Instantiate(GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, "GaugeFeedback").GetPrefab<GaugeFeedback>(), _parent);
      // Depth is dropped because the value becomes an anchored position inside _parent.
      _spawnPosition.z = 0.0f;
      (component.transform as RectTransform).anchoredPosition = (Vector2) _spawnPosition;
      component.direction = Vector2.up;
      component.DisplayFeedback(_textTodisplay, _feedbackType, 12, _icon);
    }

    public static void CreateFeedbackNotification(
      NotificationType _notificationType,
      Vector3 _spawnPosition,
      Transform _parent,
      Sprite _icon = null)
    {
      float _previousTime = 0.0f;
      // A repeat within 4 s is dropped, but its time is still refreshed, so a steady stream of one
      // type stays silent until 4 s pass without a request.
      if (GaugeFeedback.lastNotificationTimes.TryGetValue(_notificationType, out _previousTime) && Time.time - _previousTime <= MIN_SECONDS_BETWEEN_NOTIFICATIONS)
      {
        GaugeFeedback.lastNotificationTimes[_notificationType] = Time.time;
        return;
      }
      GaugeFeedback component = Instantiate(GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, "NotificationFeedback").GetPrefab<GaugeFeedback>(), _parent);
      component.movingDistance = 10f;
      component.movingDuration = 0.25f;
      component.fadeDelay = 3f;
      component.fadeDuration = 1f;
      component.feedbackSound = _notificationType.ToSound();
      _spawnPosition.z = 0.0f;
      component.direction = Vector2.down;
      // Each stacked notification moves down by its own height plus 4. With a height of 30 and two
      // already shown, the new one sits at spawn y − 68.
      float notificationOffset = component.direction.y * ((component.transform as RectTransform).sizeDelta.y + 4f);
      (component.transform as RectTransform).anchoredPosition = (Vector2) _spawnPosition.EWithY(_spawnPosition.y + (float) GaugeFeedback.notificationsCount * notificationOffset);
      if (component.colorifier != null)
        component.colorifier.Color = _notificationType.ToColor();
      GaugeFeedback.shownNotifications.Add(component);
      ++GaugeFeedback.notificationsCount;
      // The text is a localisation key built from the notification type's name.
      component.DisplayFeedback(("cs.fight.warning." + _notificationType).t(), FeedbackColorType.Neutral, 12, _icon);
      GaugeFeedback.lastNotificationTimes[_notificationType] = Time.time;
    }
  }
}
