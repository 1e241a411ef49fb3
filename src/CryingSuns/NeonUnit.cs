/*
 * Drives a fuel gauge split into up to four step segments, one for each fuel result from 0 to 3.
 * Init shows the steps within the min..max range and resets the gauge. SetSizeFromPercent turns
 * refuel odds into step heights. AnimateFuelGeneration fills the gauge, through a DOTween
 * sequence, to a random point inside the rolled step's segment while the counter follows the step
 * reached. Sizing and animation share baseStepPercent, so SetSizeFromPercent is expected to run
 * before any animation.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns
{
	public class NeonUnit: MonoBehaviour
	{
		#region PRIVATE

		/// <summary>
		/// With the default range 0..3, maxFuel is 4 and this is 4; with 1..3, maxFuel is 3 and
		/// this is 2.
		/// </summary>
		int SectionCount => maxFuel - minFuel;

		#endregion



		#region PUBLIC

		/// <summary>
		/// Will set this fuel model to handle a certain count of maximum fuel containers.
		/// Created so that refuel ui has possibility to have 0 or 1 as minimum fuel possibilities.
		/// </summary>
		public void Init(int _minFuel = 0, int _maxFuel = 3, bool _isFromUpgrade = false)
		{
			// spacing ends as visible steps plus one, e.g. 5 for four steps, and is later
			// subtracted from the parent height.
			spacing = 2;
			// gaugeStep needs at least MAX_FUEL entries; step i is shown when _minFuel ≤ i ≤
			// _maxFuel.
			for (int i = 0; i < MAX_FUEL; i++)
				if (i < _minFuel || i > _maxFuel)
				{
					gaugeStep[i].gameObject.SetActive(false);
				}
				else
				{
					gaugeStep[i].gameObject.SetActive(true);
					spacing++;
				}

			spacing--;
			
			if(_isFromUpgrade)
				gauge.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha(0.5f);
			else
				gauge.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha(0.25f);
			// Stored as the number of visible steps, e.g. 0..3 gives 4.
			maxFuel = _maxFuel + 1 - _minFuel;
			minFuel = _minFuel;
			gauge.fillAmount = 0;
			counter.text = "0";
		}

		public bool Deactivated { get; set; }

		public void SetSizeFromPercent(RefuelPercents _basePercent)
		{
			// Example: four sections give each step a floor of 0.05.
			float minPercent = MIN_PERCENT / SectionCount;

			// Each odd keeps 80% of its weight and gains the floor, so unlikely results still get
			// a visible segment. Zero odds for steps 2 and 3 stay zero.
			float maxMinusMinGain = 0.8f;

			baseStepPercent[0] = _basePercent.zeroFuelPercent;
			baseStepPercent[1] = _basePercent.oneFuelPercent;
			baseStepPercent[2] = _basePercent.twoFuelPercent;
			baseStepPercent[3] = _basePercent.threeFuelPercent;
			baseStepPercent.ENormalize();

			// When minFuel is 1, the zero-fuel odds move into step 1 and step 0 gets no floor, so
			// its segment has no height.
			if (minFuel == 1)
			{
				// No chance to get bas refuel
				baseStepPercent[1] += baseStepPercent[0];
				baseStepPercent[0] = 0;
			}
			else
			{
				baseStepPercent[0] = baseStepPercent[0] * maxMinusMinGain + minPercent;
			}

			baseStepPercent[1] = baseStepPercent[1] * maxMinusMinGain + minPercent;
			if (baseStepPercent[2] != 0)
				baseStepPercent[2] = baseStepPercent[2] * maxMinusMinGain + minPercent;
			if (baseStepPercent[3] != 0)
				baseStepPercent[3] = baseStepPercent[3] * maxMinusMinGain + minPercent;

			baseStepPercent.ENormalize();

			for (int i = 0; i < MAX_FUEL; i++)
			{
				Vector2 currentDelta = (gaugeStep[i].transform as RectTransform)!.sizeDelta;
				// The steps share the parent height minus spacing. Example: a parent of 105 with
				// spacing 5 leaves 100, so a 0.25 share is 25 tall.
				float otherYDelta = (gaugeStep[i].transform.parent.transform as RectTransform)!.sizeDelta.y - spacing;
				(gaugeStep[i].transform as RectTransform)!.sizeDelta = currentDelta.EWithY(otherYDelta * baseStepPercent[i]);
			}
		}

		public void AnimateFuelGeneration(int _fuelGenerated, bool _instant = false, UnityAction _callback = null)
		{
			// Adds the shares of all steps below the result, then lands 20% to 90% into the
			// result's own segment. Example: equal 0.25 shares and a result of 2 give 0.55 to
			// 0.725. _fuelGenerated must be 0..3 to index the array.
			fuelEarningPercent = 0;
			for (int i = 0; i < _fuelGenerated; i++)
				fuelEarningPercent += baseStepPercent[i];
			float minBonusPercent = MIN_PERCENT;
			float maxBonusPercent = 0.9f - minBonusPercent;
			fuelEarningPercent += (baseStepPercent[_fuelGenerated] * minBonusPercent) +
				(baseStepPercent[_fuelGenerated] * maxBonusPercent * Random.value);
			// Each call restarts from an empty gauge and kills any sequence still running.
			gauge.fillAmount = 0;
			CleanGaugeAnimation();
			gaugeAnimation = DOTween.Sequence();

			if (!_instant)
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionSkillMatchingStartComputing);
			}
			gaugeAnimation.Append(gauge.DOFillAmount(fuelEarningPercent, _instant ? 0.15f : 1).SetEase(Ease.OutQuad));
			gaugeAnimation.OnUpdate(() =>
			{
				// The counter is read from the fill against cumulative step thresholds. Below the
				// first threshold it shows minFuel, and higher values are capped by maxFuel.
				int fuelCount = 0;
				if (gauge.fillAmount < baseStepPercent[0])
					fuelCount = minFuel;
				else if (gauge.fillAmount < baseStepPercent[0] + baseStepPercent[1])
					fuelCount = 1;
				else if (gauge.fillAmount < (baseStepPercent[0] + baseStepPercent[1] + baseStepPercent[2]))
					fuelCount = Mathf.Min(maxFuel, 2);
				else
					fuelCount = Mathf.Min(maxFuel, 3);


				counter.text = Mathf.FloorToInt(fuelCount).ToString();
			});
			// The sounds play only for non-instant runs, and the callback runs at the end of
			// either kind. A sequence killed by CleanGaugeAnimation never reaches OnComplete, so
			// the callback is skipped.
			gaugeAnimation.OnComplete(() =>
			{
				if (!_instant)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Skill_Compute_Stop);
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_ScanResult_Subscan_Completed);
				}

				_callback?.Invoke();
			});
		}

		public void CleanGaugeAnimation()
		{
			if (gaugeAnimation != null && gaugeAnimation.IsActive())
				gaugeAnimation.Kill();
			gaugeAnimation = null;
		}

		/// <summary>
		/// Stops the tween so it does not keep writing to this destroyed object's gauge.
		/// </summary>
		void OnDestroy()
		{
			CleanGaugeAnimation();
		}

		#endregion



		#region PRIVATE

		int           maxFuel             = 4;
		float[]       baseStepPercent     = new float[4];
		public static int           MAX_FUEL            = 4;
		const         float         MIN_PERCENT         = 0.2f;

		#endregion

		#region UI

		[SerializeField] TextMeshProUGUI counter;
		[SerializeField] Image           gauge;
		[SerializeField] Image[]         gaugeStep;

		#endregion



		#region PRIVATE

		Sequence gaugeAnimation;
		int      minFuel;
		float    fuelEarningPercent;
		/// <summary>
		/// Visible step count plus one, set in Init.
		/// </summary>
		int      spacing;

		#endregion
	}
} // End of namespace CryingSuns
