/*
 * Animates the central planet's scanner for an expedition scan, and shows scan progress as a fill
 * image and a percent label. BuildScanningSequence joins four DOTween sub-sequences, one per
 * quarter of the scan time, alternating a roaming reticle with an inner reticle that pulses in
 * place. AppendReticleMovementSequence adds a single rotation-and-scale move to a sequence the
 * caller owns. The builders pick random angles and scales while the sequence is being built, not
 * while it plays.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Expedition {

  public class ExpeditionCentralPOI : MonoBehaviour {
    [SerializeField] private MeshRenderer planetRenderer = null;

    public MeshRenderer PlanetRenderer => planetRenderer;

    [SerializeField] private Transform scannerReticle = null;
    [SerializeField] private SpriteRenderer scannerReticleInner = null;

    public SpriteRenderer ScannerReticleInner => scannerReticleInner;

    [SerializeField] private SpriteRenderer scannerReticleMoving = null;

    public SpriteRenderer ScannerReticleMoving => scannerReticleMoving;
    [SerializeField] private SpriteRenderer scannerReticleOuter = null;

    public SpriteRenderer ScannerReticleOuter => scannerReticleOuter;

    [SerializeField] private Image scanningTimerImage = null;

    public Image ScanningTimerImage => scanningTimerImage;

    [SerializeField] private TMP_Text scanningTimerText = null;

    [SerializeField] private float reticleXAngleMin = -50.0f;

    [SerializeField] private float reticleXAngleMax = 50.0f;

    [SerializeField] private float reticleYAngleMin = -60.0f;

    [SerializeField] private float reticleYAngleMax = 60.0f;

    [SerializeField] private float planetRotationSpeed = -0.006f;

    [SerializeField] private int searchingMovementDegPerSec = 8;

    /// <summary>
    /// Puts the display in its idle state, with an empty timer and the outer reticle hidden until
    /// BuildScanningSequence shows it.
    /// </summary>
    private void Awake() {
      scanningTimerText.text = i18n.t("expedition.scanning.ready");
      scanningTimerImage.fillAmount = 0;
      scannerReticleOuter.gameObject.SetActive(false);
    }

    public Sequence BuildScanningSequence(float _scanningDuration) {
      WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStartRadarMovement, null);
      Sequence displaySequence = DOTween.Sequence();
      // Reading .material gives this renderer its own material instance, so the shader's rotation
      // speed changes only this planet.
      planetRenderer.material.SetFloat("SurfaceRotationSpeed", planetRotationSpeed);
      scannerReticleOuter.gameObject.SetActive(true);
      // Each phase gets a quarter of the duration. For a 20 s scan that is 5 s of searching, 5 s
      // of scanning, 5 s of searching and 5 s of scanning.
      displaySequence.Append(BuildSearchingAnimation(_scanningDuration / 4.0f));
      displaySequence.Append(BuildImmobileScanningSequence(_scanningDuration / 4.0f));
      displaySequence.Append(BuildSearchingAnimation(_scanningDuration / 4.0f));
      displaySequence.Append(BuildImmobileScanningSequence(_scanningDuration / 4.0f));

      displaySequence.OnUpdate(
        delegate {
          // ElapsedPercentage runs from 0 to 1. Rounding up means any progress at all shows at
          // least 1%, and 0.421 shows as 43%.
          var normalizedExpeditionProgress = displaySequence.ElapsedPercentage();
          scanningTimerImage.fillAmount = normalizedExpeditionProgress;
          scanningTimerText.text = Mathf.CeilToInt(normalizedExpeditionProgress * 100.0f) + "%";
        }
      );

      return displaySequence;
    }

    private Sequence BuildSearchingAnimation(float _totalDuration) {
      Sequence sequence = DOTween.Sequence();
      // Starts from the reticle's current rotation so that the first move's duration matches the
      // angle it really travels.
      var lastRotation = scannerReticle.transform.localRotation;

      // Uses do-while, so there is always at least one move. The last move can take longer than
      // the time left, so this phase can run past _totalDuration.
      do {
        var xAngle = Random.Range(reticleXAngleMin, reticleXAngleMax);
        var yAngle = Random.Range(reticleYAngleMin, reticleYAngleMax);
        var euler = new Vector3(xAngle, yAngle, 0);
        var newDirection = Quaternion.Euler(euler);
        var overallAngle = Quaternion.Angle(lastRotation, newDirection);
        // Keeps a constant angular speed. A 40° move at 8 °/s takes 5 s.
        var movementDuration = overallAngle / searchingMovementDegPerSec;
        sequence.Append(scannerReticle.DOLocalRotate(euler, movementDuration).SetEase(Ease.Linear));
        lastRotation = newDirection;

        // Leaves the transform at the last chosen angle, so a later build reads it as its starting
        // rotation.
        scannerReticle.localRotation = Quaternion.Euler(euler);
        _totalDuration -= movementDuration;
      }
      while (_totalDuration > 0);

      return sequence;
    }

    private Sequence BuildImmobileScanningSequence(float _totalDuration) {
      Sequence sequence = DOTween.Sequence();
      var lastAmplitude = scannerReticleInner.transform.localScale.x;
      float constantScaleSpeed = 1;

      // Each step runs a scale tween and then a rotation tween, each lasting moveDuration. A
      // budget of zero or less gives an empty sequence.
      while (_totalDuration > 0) {
        // The int overload gives whole degrees from 0 to 359.
        var zEuleurAngle = Random.Range(0, 360);
        var amplitude = Random.Range(0.2f, 1.2f);
        // The scale changes at one unit per second. Going from 0.4 to 1.0 takes 0.6 s.
        var moveDuration = Mathf.Abs(amplitude - lastAmplitude)/constantScaleSpeed;
        _totalDuration -= moveDuration;

        // Once the budget is used up, the last step returns the inner reticle to scale 1 and angle
        // 0. Its duration is worked out again for that target rather than cut to fit the budget.
        if (_totalDuration < 0) {
          amplitude = 1;
          moveDuration = Mathf.Abs(amplitude - lastAmplitude) / constantScaleSpeed;
          zEuleurAngle = 0;
        }

        sequence.Append(scannerReticleInner.transform.DOScale(amplitude, moveDuration).SetEase(Ease.Linear));
        sequence.Append(scannerReticleInner.transform.DOLocalRotate(new Vector3(0, 0, zEuleurAngle), moveDuration).SetEase(Ease.Linear));
        lastAmplitude = amplitude;
      }

      return sequence;
    }

    /// <summary>
    /// Builds a movement and scale movement around the current one,
    /// with the given duration (Referenced from current position in case that was adjusted).
    /// </summary>
    public void AppendReticleMovementSequence(float _totalDuration, Sequence _sequence, bool _isInteresting) {
      var xAngle = Random.Range(reticleXAngleMin, reticleXAngleMax);
      var yAngle = Random.Range(reticleYAngleMin, reticleYAngleMax);
      // An interesting target spends the whole duration rotating, and any other target spends
      // half. The scale chunks below always add up to half, so the move lasts 1.5× or 1×
      // _totalDuration.
      var duration = _isInteresting ? _totalDuration : _totalDuration / 2.0f;
      _sequence.Append(scannerReticle.DORotate(new Vector3(xAngle, yAngle, 0), duration).SetEase(Ease.Linear));

      // The int overload returns 1 or 2. With 2 chunks and a total of 4 s, each chunk lasts 1 s.
      var chunksCount = Random.Range(1, 3);
      var chunkDuration = _totalDuration / (2 * chunksCount);

      for (int i = 0; i < chunksCount; i++) {
        // The last chunk always ends at scale 1, so the outer reticle finishes at full size.
        var amplitude = i == chunksCount - 1 ? 1 : Random.Range(0.2f, 1.0f);
        _sequence.Append(scannerReticleOuter.transform.DOScale(amplitude, chunkDuration).SetEase(Ease.Linear));
      }
    }
  }
}
