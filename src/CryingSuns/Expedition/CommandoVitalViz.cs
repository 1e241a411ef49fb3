using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Expedition {

  /// <summary>
  /// Displays a team member's vital signs
  /// and transitions between modes as necessary
  /// </summary>
  public class CommandoVitalViz : UIGroupManager {

    /// <summary>
    /// Color for healthy crew member
    /// </summary>
    [SerializeField] private Color healthyColor;

    /// <summary>
    /// Color for injured crew member
    /// </summary>
    [SerializeField] private Color hurtColor;

    /// <summary>
    /// Color for corpse
    /// </summary>
    [SerializeField] private Color deadColor;

    /// <summary>
    /// it's the team-member's name :/
    /// </summary>
    [SerializeField] private TextMeshProUGUI trooperName = null;

    /// <summary>
    /// Crew member's status (Healthy, injured, corpse)
    /// </summary>
    [SerializeField] private TextMeshProUGUI healthStatus = null;

    [SerializeField] private Image trooperHeartbeat = null;

    [SerializeField] private Colorifier statusColor = null;

    [SerializeField] private TMP_Text lifeText = null;
    [SerializeField] private GaugeFiller lifeBar = null;


    [Header("Replacement Sprites")]

    [SerializeField] private Sprite healthySprite = null;
    [SerializeField] private Sprite hurtSprite = null;
    [SerializeField] private Sprite deadSprite = null;

    /// <summary>
    /// Should be set only when this was initialized
    /// with <see cref="LoadHeroVisual(OfficerState)"/>
    /// </summary>
    private OfficerState officerState = null;

    /// <summary>
    /// True iff this was initialized with <see cref="LoadHeroVisual(OfficerState)"/>
    /// </summary>
    public bool IsOfficer => officerState != null;

    /// <summary>
    /// Should be set only when this was initialized
    /// with <see cref="InitWithCommando(IHurtable)"/>
    /// </summary>
    private IHurtable trooper;

    /// <summary>
    /// Which target this component is handling
    /// </summary>
    public IHurtable Hurtable => trooper;

    [Header("Timings")]
    [SerializeField] private float shakeDuration = 1;
    [SerializeField] private float shakeStrength = 12;
    [SerializeField] private int shakeVibrato = 4;
    [SerializeField] private float shakeRandom = 1;

    public float lastShownLife = 0;

    public bool HasUnshownDamages => UnshownDamagesCount > 0;

    /// <summary>
    /// Needs a trooper set by InitWithCommando. For example, with a shown life of 5 and an actual
    /// life of 3, this gives 2 pending damage steps.
    /// </summary>
    public int UnshownDamagesCount => Mathf.RoundToInt(lastShownLife - trooper.Life);

    public void LoadHeroVisual(OfficerState _heroState) {
      officerState = _heroState;
      SetLife(_heroState.Life, _heroState.MaxLife);
      // Officer mode hides the name and status label and shows only the life readout and colors.
      trooperName.gameObject.SetActive(false);
      healthStatus.gameObject.SetActive(false);
    }

    /// <summary>
    /// Setups the (sprites and texts) of what's needed to reflect
    /// the state of the given units vitals
    /// </summary>
    /// <param name="_trooper"></param>
    public void InitWithCommando(IHurtable _trooper) {
      // This is the only place trooper is set. Hurtable, UnshownDamagesCount and UpdateOneDamage
      // all depend on it.
      trooper = _trooper;

      SetTrooperName(trooper.Name);

      SetLife(trooper.Life, trooper.MaxLife);
    }

    /// <summary>
    /// Given a life percentage, returns what the units status should be
    /// </summary>
    /// <param name="_percent"></param>
    /// <returns></returns>
    private HurtableStatus GetStatusForLifePercent(float _percent) {
      if (Mathf.Approximately(_percent, 0.0f)) {
        return HurtableStatus.OutOfCombat;
      }

      // The boundary is inclusive: 5/10 reads as Injured and 6/10 as Healthy.
      if (_percent <= 0.5f) {
        // when life is 50% or bellow, transition to hurt
        return HurtableStatus.Injured;
      }

      return HurtableStatus.Healthy;
    }

    private void SetLife(float _life, float _maxLife) {
      if (lifeText != null) {
        if (officerState != null) {
          // Officers show "life/max" using the officer's own MaxLife, e.g. "3/10". Other units
          // show the bare life value.
          lifeText.text = $"{_life}/{officerState.MaxLife}";
        } else {
          lifeText.text = _life.ToString();
        }
      }

      // _maxLife is expected to be positive for the percent and the status to make sense.
      var lifePercent = _life / _maxLife;
      var targetStatus = GetStatusForLifePercent(lifePercent);

      if (lifeBar) {
        lifeBar.SetPercent(lifePercent);
      }

      switch (targetStatus) {
        case HurtableStatus.Healthy:
          statusColor.Color = healthyColor;
          trooperHeartbeat.sprite = healthySprite;
          if (officerState != null) {
            lifeText.color = healthyColor;
          }
          break;
        case HurtableStatus.Injured:
          statusColor.Color = hurtColor;
          trooperHeartbeat.sprite = hurtSprite;
          if (officerState != null) {
            lifeText.color = hurtColor;
          }
          break;
        case HurtableStatus.OutOfCombat:
          statusColor.Color = deadColor;
          trooperHeartbeat.sprite = deadSprite;
          if (officerState != null) {
            lifeText.color = deadColor;
          }
          break;
        default:
          Debug.LogWarning($"Unkown IHurtable Status: {targetStatus}");
          break;
      }

      if (healthStatus != null) {
        // The key is built from the lowercased enum name, e.g. Injured gives
        // "...healthStatusLabel.injured". Renaming a status changes the key looked up.
        var labelKey = $"cs.expedition.teamVitals.healthStatusLabel.{targetStatus.ToString().ToLower()}";
        healthStatus.text = i18n.t(labelKey);
      }

      // This records what is displayed, not the unit's real life, so UnshownDamagesCount and
      // UpdateOneDamage step from what the player currently sees.
      lastShownLife = _life;
    }

    /// <summary>
    /// Returns a sequence where at given delay from play time,
    /// <see cref="shakeDuration"/> shakes the crew member and adjusts its stats.
    /// </summary>
    /// <param name="_delay"></param>
    /// <returns></returns>
    public Sequence UpdateOneDamageAnim(float _delay = 0) {
      Sequence sequence = DOTween.Sequence();

      // The shake and the life update both start at _delay, so the displayed life drops as the
      // shake begins rather than after it.
      sequence.Insert(
        _delay,
        trooperHeartbeat.transform.DOShakePosition(
          shakeDuration,
          strength: shakeStrength,
          vibrato: shakeVibrato,
          randomness: shakeRandom,
          false,
          true
        )
      ).InsertCallback(
        _delay,
        delegate {
          UpdateOneDamage();
        }
      );

      return sequence;
    }

    public void UpdateOneDamage() {
      // This steps one point down from the displayed value. Repeating it UnshownDamagesCount times
      // reaches trooper.Life when the gap is a whole number.
      SetLife(lastShownLife - 1, trooper.MaxLife);
    }

    public void SetTrooperName(string _newName) {
      trooperName.text = _newName;
    }
  }
}
