/*
 * Drives a two-stage animated warning panel for a point of interest. StartScan flickers the panel
 * in, widens the header, scrambles in the scanning label and slides it to endPosition.
 * FinishScanning then spins the two indicator rings, recolors the panel from the event's tags, and
 * scrambles in a result line with a matching sound. Both stages build their timeline in the shared
 * scanningSequence field and kill any running one first, so only one timeline drives the widgets
 * at a time. Reset restores the idle look; it runs on Awake and at the start of every active
 * StartScan.
 */
using CryingSuns.Events;
using CryingSuns.Navigation;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.Exploration {
	public class AnomalyIndicator : MonoBehaviour {

		/// <summary>
		/// Time in seconds for the rings' full turn in FinishScanning.
		/// </summary>
		[Header("Configurations"), SerializeField] private float scanPhaseDuration = 0.5f;
		/// <summary>
		/// Length of each StartScan step and of the FinishScanning result phase; with the default
		/// 0.3 s, StartScan's five steps take 1.5 s before its callback.
		/// </summary>
		[SerializeField] private float selectionPhaseDuration = 0.3f;
		/// <summary>
		/// Alpha the rings fade up to before they spin.
		/// </summary>
		[SerializeField] private float specificInitAlpha = 0.5f;
		/// <summary>
		/// Scale the rings grow to while fading out at the end of FinishScanning.
		/// </summary>
		[SerializeField] private float indicatorScale = 4f;
		[SerializeField] private float mainImageStartingScale = 0.7f;
		/// <summary>
		/// Width the header grows to in StartScan; its height stays at 64.
		/// </summary>
		[SerializeField] private float panelSize = 360f;
		
		[SerializeField] private Image anomalyIndicator1 = null;
		[SerializeField] private Image anomalyIndicator2 = null;
		[SerializeField] private Image anomalyMainImage1 = null;
		[SerializeField] private Image anomalyMainImage2 = null;
		[SerializeField] private Image background = null;
		[SerializeField] private CanvasGroup everything = null;

		[SerializeField] private RectTransform endPosition = null;
		[SerializeField] private GameObject signalAnomalyContainer = null;
		[SerializeField] private TextMeshProUGUI signalAnomalyText = null;
		[SerializeField] private GameObject encounteredAnomalyContainer = null;
		[SerializeField] private TextMeshProUGUI encounteredAnomalyText = null;

		/// <summary>
		/// The single running timeline; each stage replaces it and OnDestroy kills it.
		/// </summary>
		private Sequence scanningSequence;

		private void Awake() {
			Reset();
		}

		/// <summary>
		/// Kill stops the tweens where they are without completing them, so a callback queued on a
		/// replaced sequence (AppendCallback or OnComplete) never fires.
		/// </summary>
		private void ClearScanningSequence() {
			if (scanningSequence != null && scanningSequence.IsActive()) scanningSequence.Kill();
			scanningSequence = null;
		}

		public void Reset() {
			ColorsConfiguration c = GameConfig.Configuration.ColorsConfiguration;

			signalAnomalyText.text = i18n.t("cs.event.scanning.anomaly");
			signalAnomalyText.color = c.DefaultWarning;

			// Collapses the result container to zero height; FinishScanning grows it back to 20.
			encounteredAnomalyContainer.GetComponent<RectTransform>().sizeDelta =
				encounteredAnomalyContainer.GetComponent<RectTransform>().sizeDelta.EWithY(0f);
			encounteredAnomalyContainer.SetActive(false);
			encounteredAnomalyText.text = "";

			background.color = c.DefaultWarning.EDarken(0.5f, 0.5f);

			// The panel starts fully transparent and only the sequences make it visible.
			everything.alpha = 0f;

			ResetAnomalyIndicators();

			anomalyMainImage1.color = c.DefaultWarning;
			anomalyMainImage2.color = c.DefaultWarning;

			signalAnomalyContainer.transform.localScale = Vector3.one * mainImageStartingScale;
			// Returns the header to its anchor origin, undoing the slide to endPosition.
			signalAnomalyContainer.transform.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
		}

		/// <summary>
		/// Clears the rotation, scale and alpha left by a previous FinishScanning, keeping the
		/// rings' color channels.
		/// </summary>
		public void ResetAnomalyIndicators() {
			anomalyIndicator1.transform.rotation = Quaternion.identity;
			anomalyIndicator1.transform.localScale = Vector3.one;
			anomalyIndicator1.color = anomalyIndicator1.color.EWithAlpha(0f);

			anomalyIndicator2.transform.rotation = Quaternion.identity;
			anomalyIndicator2.transform.localScale = Vector3.one;
			anomalyIndicator2.color = anomalyIndicator2.color.EWithAlpha(0f);
		}

		public void StartScan(POI _poi, UnityAction _callback = null) {
			// No scan is shown when the event is done or running, has no visible threat, or is a
			// boss event. The panel is hidden and the callback runs synchronously instead of after
			// an animation.
			if (_poi.eventWasDone || !_poi.HasVisibleThreat || _poi.eventInProgress || _poi.EventDefinition.IsBossEvent) {
				everything.alpha = 0f;

				if (_callback != null) _callback.Invoke();
			}
			else {
				Reset();

				TimingsConfiguration t = GameConfig.Configuration.TimingsConfiguration;
				ColorsConfiguration c = GameConfig.Configuration.ColorsConfiguration;

				// Killing the earlier timeline stops two sequences fighting over the same widgets;
				// that timeline's pending callback is dropped.
				ClearScanningSequence();
				scanningSequence = DOTween.Sequence();

				signalAnomalyContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(64f, 64f);
				// Blanked so the scramble tween reveals the label from nothing.
				signalAnomalyText.text = "";
				everything.alpha = 0f;

				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Anomaly_Signal_Appear);

				// Two loops of a half-duration fade: DOTween's default restart loop snaps alpha
				// back to its start, so the panel flickers twice before settling at 1.
				scanningSequence.Append(everything.DOFade(1f, selectionPhaseDuration / 2f).SetLoops(2));
				scanningSequence.Append(signalAnomalyContainer.GetComponent<RectTransform>().DOSizeDelta(new Vector2(panelSize, 64f), selectionPhaseDuration));
				scanningSequence.Append(DOTween
					.To(() => signalAnomalyText.text, x => signalAnomalyText.text = x, i18n.t("cs.event.scanning.anomaly"), selectionPhaseDuration)
					.SetOptions(true, ScrambleMode.All, null));
				// Holds the finished label on screen before the slide.
				scanningSequence.AppendInterval(selectionPhaseDuration);
				scanningSequence.Append(((signalAnomalyContainer.transform as RectTransform)).DOAnchorPos(endPosition.anchoredPosition, selectionPhaseDuration));

				// Appended last, so it runs only after the slide. If the sequence is killed first,
				// it never runs.
				if (_callback != null) scanningSequence.AppendCallback(() => _callback.Invoke());
			}
		}

		public void FinishScanning(POI _poi, UnityAction _callback = null) {
			// Skips on an absent threat or a boss event, hiding the panel and calling back at
			// once. It does not check whether the event was already done.
			if (_poi.ThreatStatus == PotentialThreatStatus.Absent || _poi.EventDefinition.IsBossEvent) {
				everything.alpha = 0f;

				if (_callback != null) _callback.Invoke();
			}
			else {
				// Only the rings are reset; the header position, text and colors left by StartScan
				// are kept.
				ResetAnomalyIndicators();
			
				TimingsConfiguration t = GameConfig.Configuration.TimingsConfiguration;
				ColorsConfiguration c = GameConfig.Configuration.ColorsConfiguration;

				ClearScanningSequence();
				scanningSequence = DOTween.Sequence();

				// The panel is made visible at once rather than faded in.
				everything.alpha = 1f;

				// Timeline cursor. Tracks are placed with Insert at absolute times so several
				// tweens run in parallel. With F = FadeOutDefault and the default durations, the
				// phases start at 0, F, F + 0.5 and F + 0.8 s.
				float elapsedTime = 0f;

				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Anomaly_Signal_Compute);

				scanningSequence.Insert(elapsedTime, anomalyIndicator1.DOFade(specificInitAlpha, t.FadeOutDefault));
				scanningSequence.Insert(elapsedTime, anomalyIndicator2.DOFade(specificInitAlpha, t.FadeOutDefault));

				elapsedTime += t.FadeOutDefault;

				// The rings turn one full revolution in opposite directions, added to their
				// current local rotation.
				scanningSequence.Insert(elapsedTime, anomalyIndicator1.transform.DORotate(Vector3.forward * 360f, scanPhaseDuration, RotateMode.LocalAxisAdd));
				scanningSequence.Insert(elapsedTime, anomalyIndicator2.transform.DORotate(-Vector3.forward * 360f, scanPhaseDuration, RotateMode.LocalAxisAdd));
	
				elapsedTime += scanPhaseDuration;

				// Text, color and sound are worked out now from the POI's current tags and
				// captured by the later callbacks.
				string resultText = i18n.t(GetTextFromEvent(_poi));
				Vector2 deltaSize = encounteredAnomalyContainer.GetComponent<RectTransform>().sizeDelta.EWithY(20f);
				Color anomalyColor = GetColorFromEvent(_poi);
				WwiseEventLinkNames resultSound = GetSoundFromEvent(_poi);

				// Rebuilding the layout on every tween step keeps the surrounding layout in step
				// with the growing container.
				scanningSequence.Insert(elapsedTime, encounteredAnomalyContainer.GetComponent<RectTransform>().DOSizeDelta(deltaSize, selectionPhaseDuration)
					.OnUpdate(() => {
						LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
					}));
				scanningSequence.Insert(elapsedTime, anomalyMainImage1.DOColor(c.DefaultNeutral, selectionPhaseDuration));
				scanningSequence.Insert(elapsedTime, anomalyMainImage2.DOColor(c.DefaultNeutral, selectionPhaseDuration));
				scanningSequence.Insert(elapsedTime, anomalyIndicator1.DOFade(1f, selectionPhaseDuration / 2f).SetLoops(2));
				scanningSequence.Insert(elapsedTime, anomalyIndicator2.DOFade(1f, selectionPhaseDuration / 2f).SetLoops(2));
				scanningSequence.Insert(elapsedTime, signalAnomalyText.DOColor(c.DefaultNeutral, selectionPhaseDuration));
				scanningSequence.Insert(elapsedTime, background.DOColor(anomalyColor.EDarken(0.5f, 0.5f), selectionPhaseDuration));
				// The result container is switched on only at this point. Its text color goes
				// through the Colorifier component rather than the text field.
				scanningSequence.InsertCallback(elapsedTime, () => {
					encounteredAnomalyText.GetComponent<Colorifier>().Color = anomalyColor;
					encounteredAnomalyContainer.SetActive(true);
				});

				elapsedTime += selectionPhaseDuration;

				// The result line and the header text scramble in together while the rings expand
				// and fade out.
				scanningSequence.Insert(elapsedTime, DOTween
					.To(() => encounteredAnomalyText.text, x => encounteredAnomalyText.text = x, resultText, selectionPhaseDuration)
					.SetOptions(true, ScrambleMode.All, null));
				scanningSequence.Insert(elapsedTime, DOTween
					.To(() => signalAnomalyText.text, x => signalAnomalyText.text = x, i18n.t("cs.event.scanning.anomaly.encountered"), selectionPhaseDuration)
					.SetOptions(true, ScrambleMode.All, null));
				scanningSequence.Insert(elapsedTime, anomalyIndicator1.transform.DOScale(indicatorScale, t.FadeOutDefault));
				scanningSequence.Insert(elapsedTime, anomalyIndicator1.DOFade(0f, t.FadeOutDefault));
				scanningSequence.Insert(elapsedTime, anomalyIndicator2.transform.DOScale(indicatorScale, t.FadeOutDefault));
				scanningSequence.Insert(elapsedTime, anomalyIndicator2.DOFade(0f, t.FadeOutDefault));

				scanningSequence.InsertCallback(elapsedTime, () => {
					WwiseEventLinks.TriggerNamedLink(resultSound);
				});

				// OnComplete fires after the longest inserted tween ends, not at a fixed offset.
				if (_callback != null) {
					scanningSequence.OnComplete(() => {
						_callback.Invoke();
					});
				}
			}
		}

		/// <summary>
		/// Tags are tested in a fixed order and the first match wins. GetColorFromEvent and
		/// GetSoundFromEvent use the same order, so text, color and sound agree. An event tagged
		/// both outcome=negative and forced-fight gets the negative entries. Returns a localization
		/// key, not display text.
		/// </summary>
		public string GetTextFromEvent(POI _poi) {
			EventDefinition def = _poi.EventDefinition;
			string stringId;

			if (def.HasTag("special=story")) stringId = "cs.event.scanning.anomaly.story";
			else if (def.HasTag("outcome=negative")) stringId = "cs.event.scanning.anomaly.negative";
			else if (def.HasTag("outcome=positive")) stringId = "cs.event.scanning.anomaly.positive";
			else if (def.HasTag("local-ruler=police")) stringId = "cs.event.scanning.anomaly.localruler";
			else if (def.HasTag("forced-fight")) stringId = "cs.event.scanning.anomaly.forcedfight";
			else stringId = "cs.event.scanning.anomaly.normal";

			return stringId;
		}

		/// <summary>
		/// Story events stay neutral even when they carry an outcome tag. Police and forced-fight
		/// share the danger color with negative outcomes.
		/// </summary>
		public Color GetColorFromEvent(POI _poi) {
			EventDefinition def = _poi.EventDefinition;
			ColorsConfiguration colorsConfig = GameConfig.Configuration.ColorsConfiguration;
			Color color;

			if (def.HasTag("special=story")) color = colorsConfig.DefaultNeutral;
			else if (def.HasTag("outcome=negative")) color = colorsConfig.DefaultDanger;
			else if (def.HasTag("outcome=positive")) color = colorsConfig.DefaultPositive;
			else if (def.HasTag("local-ruler=police")) color = colorsConfig.DefaultDanger;
			else if (def.HasTag("forced-fight")) color = colorsConfig.DefaultDanger;
			else color = colorsConfig.DefaultNeutral;

			return color;
		}

		/// <summary>
		/// Only three result sounds are used: police and forced-fight reuse the negative one, and
		/// story and untagged events use the neutral one.
		/// </summary>
		public WwiseEventLinkNames GetSoundFromEvent(POI _poi) {
			EventDefinition def = _poi.EventDefinition;
			WwiseEventLinkNames sound;

			if (def.HasTag("special=story")) sound = WwiseEventLinkNames.Anomaly_Signal_Result_Neutral;
			else if (def.HasTag("outcome=negative")) sound = WwiseEventLinkNames.Anomaly_Signal_Result_Negative;
			else if (def.HasTag("outcome=positive")) sound = WwiseEventLinkNames.Anomaly_Signal_Result_Positive;
			else if (def.HasTag("local-ruler=police")) sound = WwiseEventLinkNames.Anomaly_Signal_Result_Negative;
			else if (def.HasTag("forced-fight")) sound = WwiseEventLinkNames.Anomaly_Signal_Result_Negative;
			else sound = WwiseEventLinkNames.Anomaly_Signal_Result_Neutral;

			return sound;
		}

		/// <summary>
		/// Kills the running timeline so no tween writes to destroyed components.
		/// </summary>
		private void OnDestroy() {
			ClearScanningSequence();
		}
	}
}
