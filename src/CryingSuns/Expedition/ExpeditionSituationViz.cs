/*
 * Plays the animated on-screen presentation of one expedition situation and keeps the panel pinned
 * over a world-space marker. Init resets the panel, colours it by the upcoming situation type and
 * starts an intro DOTween sequence. When that sequence completes, StartSituationStep advances the
 * expedition model and either shows a skill-test result or finalizes. After a step result, damages
 * are shown through teamVitalsController events, and OnAllDamageShownCb either runs another step
 * or finalizes. Every phase kills the previous sequence through ResetTween before building its own
 * in currentTween, and both ending paths raise OnSituationEnded via a delayed coroutine.
 */
using System;
using System.Collections;
using CryingSuns.Expedition;
using CryingSuns.Outcomes;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.Expedition
{
	public class ExpeditionSituationViz : MonoBehaviour
	{
		// Attributes
		[Header("Attributes")]
		[SerializeField]
		private Colorifier headerColorifier = null;
		[SerializeField]
		private CanvasGroup wholeHolder = null;
		[SerializeField]
		private Image situationImage = null;
		[SerializeField]
		private Image situationLine = null;
		[SerializeField]
        private RectTransform situationTitleContainer = null;
        [SerializeField]
        private TMPro.TMP_Text situationNameText = null;
        [SerializeField]
        private Image crossIcon = null;
		[SerializeField]
		private RectTransform skillHolder = null;
		[SerializeField]
		private Image skillHolderBackground = null;
		[SerializeField]
		private TMPro.TMP_Text skillName = null;
		[SerializeField]
		private RectTransform hitHolder = null;
		[SerializeField]
		private ExpeditionHit hitPrefab = null;
		[SerializeField]
		private RectTransform miniSceneHolder = null;
        [SerializeField]
        private TMPro.TMP_Text situationDudText = null;
		[SerializeField]
		private Image nothingFoundIcon = null;
		[SerializeField]
		private Image dangerAvoidedIcon = null;
        [SerializeField]
		private Image outcomeIcon = null;
        [SerializeField]
		private GameObject damagesInProgressFeedback = null;
		[SerializeField]
		private Button continueButton = null;
		[SerializeField]
        private Sprite finalSituationSprite = null;
		[SerializeField]
        private Sprite situationSprite = null;
		[SerializeField]
		private Sprite artefactSituationSprite = null;
        [SerializeField]
        private Sprite dangerSituationSprite = null;
        [SerializeField]
        private Sprite predicamentSituationSprite = null;

		// Fields
		private ExpeditionProgress expeditionProgress = null;
		/// <summary>
		/// The single sequence that drives the panel at any moment. Each phase replaces it after
		/// ResetTween, and it is registered with TimeManager so the user speed-up applies to it.
		/// </summary>
		private Sequence currentTween = null;
		private TeamVitalsController teamVitalsController = null;
		private SaynetesController sayneteController = null;
		/// <summary>
		/// Refreshed from expeditionProgress after every AdvanceExpedition call, so it describes
		/// the most recent step rather than the one shown when Init ran.
		/// </summary>
		private ExpeditionSituation expeditionSituation;
		private ExpeditionSituationStepResult expeditionSituationStepResult;
		private Tooltip tooltip;
		/// <summary>
		/// The marker whose world position RefreshPosition projects every frame; the intro also
		/// flashes and shrinks its Image.
		/// </summary>
		private Transform situationWorldPosition = null;

        public const float FINAL_SITUATION_SCALE = 1.25f;
		/// <summary>
		/// Invoked once per SituationVizFinishedCoroutine run, passing this panel, after the delay
		/// has elapsed.
		/// </summary>
		public UnityAction<ExpeditionSituationViz> OnSituationEnded;

		// Timings
		[Header("Timings")]
		[SerializeField]
		private float miniSceneShowDuration = 1.0f;
		[SerializeField]
		private float situationNameShowDuration = 0.5f;

		/// <summary>
		/// Clears everything a previous step drew so that a repeated step on the same situation
		/// starts blank. The cross is left transparent at scale 2 because the failure animation
		/// shrinks it to 1 while fading it in.
		/// </summary>
		private void ResetSituationStepResult()
		{
			hitHolder.DestroyChildren();
			skillHolder.DestroyChildren();
			crossIcon.color = crossIcon.color.EWithAlpha(0.0f);
			crossIcon.transform.localScale = Vector3.one * 2f;
			skillName.text = "";
			situationDudText.text = "";
			situationDudText.gameObject.SetActive(false);
            damagesInProgressFeedback.SetActive(false);
			continueButton.GetComponent<CanvasGroup>().alpha = 0f;
			continueButton.interactable = false;
        }

		/// <summary>
		/// Must run before any other member, since they all dereference the references stored here.
		/// Order: clear step visuals, store the collaborators, hide every intro element, choose
		/// sprite and colours from NextSituation.type, then start the intro and place the panel
		/// once so its first frame is already over the marker.
		/// </summary>
		public void Init(ExpeditionProgress _expeditionProgress, Transform _situationWorldPosition,
			TeamVitalsController _teamVitalsController, SaynetesController _sayneteController)
		{
            ResetSituationStepResult();
            ColorsConfiguration colorsConfiguration = GameConfig.Configuration.ColorsConfiguration;
			teamVitalsController = _teamVitalsController;
			sayneteController = _sayneteController;
			expeditionProgress = _expeditionProgress;
			situationWorldPosition = _situationWorldPosition;

            skillHolder.gameObject.SetActive(false);
            skillHolderBackground.color = Color.white.EWithAlpha(0.0f);
            wholeHolder.alpha = 0.0f;
			situationLine.fillAmount = 0.0f;
            // Collapsed to 30 wide; the intro widens it to 300 after the title flashes in.
            situationTitleContainer.sizeDelta = new Vector2(30.0f, 60.0f);
            situationTitleContainer.GetComponent<CanvasGroup>().alpha = 0.0f;
            miniSceneHolder.gameObject.SetActive(false);

            switch (expeditionProgress.NextSituation.type)
			{
			case ExpeditionSituationType.Danger:
				situationImage.sprite = dangerSituationSprite;
				headerColorifier.Color = colorsConfiguration.DefaultWarning;
				damagesInProgressFeedback.GetComponent<Colorifier>().Color = colorsConfiguration.DefaultWarning;
				break;
			case ExpeditionSituationType.Predicament:
				situationImage.sprite = predicamentSituationSprite;
				headerColorifier.Color = colorsConfiguration.DefaultDanger;
				damagesInProgressFeedback.GetComponent<Colorifier>().Color = colorsConfiguration.DefaultDanger;
                break;
			case ExpeditionSituationType.Artefact:
				headerColorifier.Color = colorsConfiguration.PrimaryColor;
				situationImage.sprite = artefactSituationSprite;
                damagesInProgressFeedback.GetComponent<Colorifier>().Color = colorsConfiguration.PrimaryColor;
                break;
			case ExpeditionSituationType.Treasure:
				headerColorifier.Color = colorsConfiguration.DefaultNeutral;
				situationImage.sprite = situationSprite;
                damagesInProgressFeedback.GetComponent<Colorifier>().Color = colorsConfiguration.DefaultNeutral;
                break;
			case ExpeditionSituationType.Final:
				headerColorifier.Color = colorsConfiguration.DefaultPositive;
				situationImage.sprite = finalSituationSprite;
                damagesInProgressFeedback.GetComponent<Colorifier>().Color = colorsConfiguration.DefaultPositive;
                break;
			// For any other type the assert fails, and the sprite and colours keep whatever values
			// they already had.
			default:
				Assert.IsTrue(false,
					"Unkown or unimplemented situation type: " + expeditionProgress.NextSituation.type);
				break;
			}

			StartSituation();
			RefreshPosition();
		}

		/// <summary>
		/// Kills only a live sequence, and Kill without completing skips its OnComplete. As a
		/// result, a replaced intro never triggers StartSituationStep.
		/// </summary>
		private void ResetTween()
		{
			if(currentTween != null && currentTween.IsActive())
            {
				currentTween.Kill();
            }
			currentTween = null;
		}

		/// <summary>
		/// Builds the intro, which plays these steps in order: marker flash and shrink, line fill,
		/// title flash and widen, image reveal, then the scrambled name. With the default 0.5 s
		/// name duration, this sums to 0.3 + 0.15 + 0.25 + 0.3 + 0.25 + 0.5 = 1.75 s before any
		/// mini-scene part.
		/// </summary>
		private void StartSituation()
		{
			WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Event_Appear);

			switch(expeditionProgress.NextSituation.type)
            {
				case ExpeditionSituationType.Danger:
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Event_Danger);
					break;
				case ExpeditionSituationType.Final:
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Event_ExtractionPoint);
					break;
            }

			ResetTween();

			currentTween = DOTween.Sequence();

			situationNameText.text = "";
			situationImage.gameObject.SetActive(false);
			wholeHolder.alpha = 1.0f;
			// The marker starts at 1.5× so the appended DOScale can shrink it back to 1.
			situationWorldPosition.localScale = Vector3.one * 1.5f;

            // SetLoops(2) plays the fade twice, so the marker flashes in over 0.3 s rather than
            // 0.15 s.
            currentTween.Append(situationWorldPosition.GetComponent<Image>().DOFade(1.0f, 0.15f).SetLoops(2));
			currentTween.Append(situationWorldPosition.DOScale(1.0f, 0.15f));

            currentTween.Append(situationLine.DOFillAmount(1.0f, 0.25f));
            currentTween.Append(situationTitleContainer.GetComponent<CanvasGroup>().DOFade(1.0f, 0.15f).SetLoops(2));
            currentTween.Append(situationTitleContainer.DOSizeDelta(new Vector2(300.0f, 60.0f), 0.25f));

			// The image only appears once the title container has reached full width.
			currentTween.AppendCallback(()=> { situationImage.gameObject.SetActive(true); });

			string situationName = expeditionProgress.NextSituation.I18nName;
            // Tweens the text from the empty string set above to the localized name, scrambling
            // the characters as they arrive.
            currentTween.Append(DOTween.To(() => situationNameText.text, (x) => situationNameText.text = x, situationName, situationNameShowDuration).SetOptions(true, ScrambleMode.All));


			// Only situations with an associated modifier get a mini-scene. The index from
			// RandomizerViz.Range(0, Length) chooses one of the modifier's eligible saynete types,
			// and the controller is initialised with the same randomizer.
			ExpeditionModifierDefinition associatedModifier = expeditionProgress.NextSituation.AssociatedModifier;
			if (associatedModifier != null)
			{
                miniSceneHolder.gameObject.SetActive(true);
				int randomRange = expeditionProgress.RandomizerViz.Range(0, associatedModifier.EligibleSayneteTypes.Length);
				SayneteType sayneteType = associatedModifier.EligibleSayneteTypes[randomRange];
				sayneteController.InitSaynete(sayneteType, expeditionProgress.RandomizerViz);
				miniSceneHolder.GetComponent<CanvasGroup>().alpha = 0.0f;
				// Starts 54 wide so the sequence can stretch it to 540 after fading it in.
				miniSceneHolder.sizeDelta = new Vector2(54, 288);

				currentTween.AppendCallback(() => {
					// start Wwise sound transmission: This is the saynete sound
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Artifact_Transmission_Start);
				});

				// The fade loops twice at half the show duration each, then the widen takes
				// another half. With the default 1.0 s this is 1.0 + 0.5 = 1.5 s, followed by the
				// saynete start and a fixed 5 s hold before the step begins.
				currentTween.Append(miniSceneHolder.GetComponent<CanvasGroup>().DOFade(1.0f, miniSceneShowDuration * 0.5f).SetLoops(2));
				currentTween.Append(miniSceneHolder.DOSizeDelta(new Vector2(540.0f, 288.0f), miniSceneShowDuration * 0.5f));
                currentTween.AppendCallback(() => { sayneteController.StartCurrentSaynete(); });
                currentTween.AppendInterval(5.0f);
            }

			// Hands control to the first step only when the intro finishes normally.
			currentTween.OnComplete<Sequence>(StartSituationStep);

			TimeManager.Instance.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, currentTween);
		}

		/// <summary>
		/// Resolves one step of the situation. It is called once after the intro and again from
		/// OnAllDamageShownCb for as long as the situation is unresolved and the expedition is in
		/// progress. Steps without a skill test skip damages entirely and finalize at once; final
		/// situations are first tinted positive.
		/// </summary>
		private void StartSituationStep()
		{
			ColorsConfiguration colorsConfiguration = GameConfig.Configuration.ColorsConfiguration;
			expeditionProgress.AdvanceExpedition();
			expeditionSituation = expeditionProgress.LastSituationComputed;
			expeditionSituationStepResult = expeditionProgress.LastSituationStepResult;

			if (expeditionSituation.HasSkillToResolve)
			{
				ShowSituationStepResult();
            } 
			else if(expeditionSituation.IsFinalSituation)
			{
				situationImage.color = colorsConfiguration.DefaultPositive;
				FinalizeSituationVizAnimation();
            }
            else
            {
                FinalizeSituationVizAnimation();
            }
        }

		/// <summary>
		/// Animates the outcome of a skill test and, when the step resolves the situation, a
		/// disclaimer line. It then chains into damage display. It reads TestedSkill.Value and is
		/// only reached from the HasSkillToResolve branch.
		/// </summary>
		private void ShowSituationStepResult()
		{
            ResetSituationStepResult();
            ColorsConfiguration colorsConfiguration = GameConfig.Configuration.ColorsConfiguration;
			TimingsConfiguration timingsConfiguration = GameConfig.Configuration.TimingsConfiguration;
			OfficerSkill sayneteSkill = expeditionSituationStepResult.TestedSkill.Value;
			// The prefab key is built from the skill's name, so a skill named X is looked up as
			// "SkillXIcon".
			PrefabDefinition iconPrefabDefinition = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, "Skill" + sayneteSkill + "Icon");
			IconPrefab icon = iconPrefabDefinition.InstantiateIn<IconPrefab>(skillHolder);

			skillName.text = SkillsAndJobs.GetI18nName(sayneteSkill);
            skillHolder.gameObject.SetActive(true);				
			icon.GetComponentInChildren<Tooltip>(true).SetTranslationKeys("cs.officer.skill." + sayneteSkill);

            ResetTween();

			currentTween = DOTween.Sequence();

            icon.transform.localScale = Vector3.one;
			icon.Images[0].color = icon.Images[0].color.EWithAlpha(0.0f);
            // The icon fades in starting 0.3 s into the sequence.
            currentTween.Insert(0.3f, icon.Images[0].DOFade(1.0f, timingsConfiguration.FadeInDefault));
            skillHolderBackground.color = colorsConfiguration.DefaultNeutral.EWithAlpha(0.25f);
            if (expeditionSituationStepResult.WasOvercome)
            {
                // Scaling up starts 0.5 s after everything queued so far; the colour switch and
                // win sound fire when it ends, then the icon scales back to 1. For example, with
                // FadeInDefault at 0.25 the fade ends at 0.55, the scale-up runs 1.05–1.30, the
                // colour switch happens at 1.30 and the scale-down ends at 1.55.
                currentTween.Insert(currentTween.Duration(true) + 0.5f, icon.transform.DOScale(2.0f, timingsConfiguration.FadeInDefault));
                currentTween.AppendCallback(() => 
                {
                    icon.SetColor(colorsConfiguration.DefaultPositive);
                    skillHolderBackground.color = colorsConfiguration.DefaultPositive.EWithAlpha(0.25f);
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionSituationWin);
                });
                currentTween.Append(icon.transform.DOScale(1.0f, timingsConfiguration.FadeInDefault));
            }
            else
            {
				// On failure, the danger colour, fail sound and cross animation all start together
				// at the same 0.5 s offset after the fade. The cross shrinks from the 2× set in
				// ResetSituationStepResult while it fades in.
				float totalTweenTime = currentTween.Duration(true) + 0.5f;

				currentTween.InsertCallback(totalTweenTime, () => {
					icon.SetColor(colorsConfiguration.DefaultDanger);
					skillHolderBackground.color = colorsConfiguration.DefaultDanger.EWithAlpha(0.25f);
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Event_Fail);
				});

                currentTween.Insert(totalTweenTime, crossIcon.transform.DOScale(1.0f, timingsConfiguration.FadeInDefault).SetEase(Ease.InCirc));
                currentTween.Insert(totalTweenTime, crossIcon.DOFade(1.0f, timingsConfiguration.FadeInDefault));
			}

            currentTween.AppendInterval(0.25f);

            // Only a step that resolves the situation shows a disclaimer. Danger and predicament
            // situations show one only when overcome ("danger avoided"). Other types show "found
            // nothing" when not overcome, or the first outcome item's name and icon when overcome
            // with a non-empty outcome. In every other case disclaimer stays null and the header
            // colour is left unchanged.
            if (expeditionSituationStepResult.HasResolvedSituation)
            {
				bool hasDanger = expeditionSituation.type == ExpeditionSituationType.Danger || expeditionSituation.type == ExpeditionSituationType.Predicament;
                Color colorToApply = Color.white.EWithAlpha(0.0f);
                // Default gain sound; it is replaced for fuel or scrap items, and for other item
                // types when the situation is an artefact.
                WwiseEventLinkNames gainSound = WwiseEventLinkNames.ResourceWinCommandos;
                string disclaimer = null;

                nothingFoundIcon.gameObject.SetActive(false);
                dangerAvoidedIcon.gameObject.SetActive(false);
                outcomeIcon.gameObject.SetActive(false);

                if (hasDanger)
                {
                    if (expeditionSituation.WasOvercome)
                    {
						colorToApply = Color.gray;
                        disclaimer = i18n.t("expedition.situation.danger-avoided");
                        dangerAvoidedIcon.gameObject.SetActive(true);
						situationDudText.color = colorsConfiguration.DefaultNeutral.EWithAlpha(0.75f);
                    } 
                }
                else
                {
                    if (!expeditionSituation.WasOvercome)
                    {
                        colorToApply = Color.gray;
                        disclaimer = i18n.t("expedition.situation.found-nothing");
                        nothingFoundIcon.gameObject.SetActive(true);
						situationDudText.color = colorsConfiguration.DefaultNeutral.EWithAlpha(0.5f);
                    }
                    else if(!expeditionSituationStepResult.OutcomeResult.Empty)
                    {
                        OutcomeItem outcomeItem = expeditionSituationStepResult.OutcomeResult.OutcomeItems[0];
                        disclaimer = outcomeItem.ItemName();
						colorToApply = colorsConfiguration.DefaultPositive;
                        situationDudText.color = colorsConfiguration.DefaultNeutral;
                        outcomeIcon.gameObject.SetActive(true);
                        outcomeIcon.sprite = outcomeItem.GetIcon();

                        switch (outcomeItem.type)
                        {
							case OutcomeItemType.Fuel:
								gainSound = WwiseEventLinkNames.ResourceWinFuel;
								break;
							case OutcomeItemType.Scrap:
								gainSound = WwiseEventLinkNames.ResourceWinScrap;
								break;
							default:
                                if (expeditionSituation.type == ExpeditionSituationType.Artefact)
                                {
                                    gainSound = WwiseEventLinkNames.ExpeditionArtefactWin;
                                }
                                break;
                        }
                    }
                }

				// 0.5 s after the current end, the skill icon, background, cross and name are
				// cleared so the disclaimer text can take their place.
				if (disclaimer != null)
				{
                    currentTween.InsertCallback(currentTween.Duration(true) + 0.5f, () => {
                        skillHolder.DestroyChildren();
						skillHolderBackground.color = Color.white.EWithAlpha(0.0f);
                        crossIcon.color = crossIcon.color.EWithAlpha(0.0f);
                        skillName.text = "";
                        situationDudText.gameObject.SetActive(true);
                    });          

					// The outcome slide, header recolour and scrambled disclaimer are all anchored
					// at this measured sequence length.
					float totalTweenTime = currentTween.Duration(true);

					if (expeditionSituation.WasOvercome && !expeditionSituationStepResult.OutcomeResult.Empty)
					{
                        // The outcome icon is moved to y = -64 and made transparent, then slides
                        // back to its stored position while the appended fade brings it in. The
                        // gain sound plays just before.
                        const float outcomeStartOffset = 64.0f;
                        RectTransform outcomeTransform = outcomeIcon.GetComponent<RectTransform>();
						Vector2 initPosition = outcomeTransform.anchoredPosition;
						outcomeTransform.anchoredPosition = initPosition.EWithY(-outcomeStartOffset);
						outcomeIcon.color = colorsConfiguration.DefaultNeutral.EWithAlpha(0.0f);

						currentTween.AppendCallback(() => {
							WwiseEventLinks.TriggerNamedLink(gainSound);
						});
						currentTween.Append(outcomeIcon.DOFade(1.0f, 0.25f));
                        currentTween.Insert(totalTweenTime, outcomeTransform.DOAnchorPos(initPosition, 0.25f));
                    }

					currentTween.Insert(totalTweenTime, DOTween.To(
                        () => headerColorifier.Color, (x) => headerColorifier.Color = x, colorToApply, timingsConfiguration.FadeInDefault));
                    currentTween.Insert(totalTweenTime, DOTween.To(() => situationDudText.text, (x) => situationDudText.text = x,
                        disclaimer, 1.0f).SetOptions(true, ScrambleMode.All));
                }
            }

            // Damage display starts only after every step-result animation has played.
            currentTween.AppendCallback(StartApplyingDamages);

			TimeManager.Instance.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, currentTween);
        }

		/// <summary>
		/// Subscribes before UpdateDamages so that events raised during the update are caught. The
		/// pulsing feedback and its sound only appear when the controller reports damages to
		/// display. The next step waits for OnAllDamageShown.
		/// </summary>
		private void StartApplyingDamages()
		{
			teamVitalsController.OnAllDamageShown += OnAllDamageShownCb;
			teamVitalsController.OnOneDamageShown += OnOneDamageShownCb;
			teamVitalsController.UpdateDamages();

            if (teamVitalsController.HasDamagesToDisplay)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStartSituationInProgressFeedback);
                damagesInProgressFeedback.SetActive(true);
			}
		}

		/// <summary>
		/// Adds one hit marker per damaged commando. A vital counts as dead only when its last
		/// shown life is exactly 0. Sounds are chosen in this order: officer death, commando death,
		/// otherwise injury.
		/// </summary>
		private void OnOneDamageShownCb(CommandoVitalViz _viz)
		{
			ExpeditionHit hit = Instantiate(hitPrefab, hitHolder);

			bool isOfficer = _viz.IsOfficer;
			bool hasCommandoDied = _viz.lastShownLife == 0.0f;
			hit.Init(isOfficer, hasCommandoDied);

			if (hasCommandoDied)
			{
				if (isOfficer)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.OfficerDies);
				}
				else
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionCommandoDies);
				}
			}
			else
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionCommandoInjured);
			}
		}

		/// <summary>
		/// Stops the feedback and unsubscribes both handlers, so the next step's
		/// StartApplyingDamages does not add a second copy of each. It loops back into
		/// StartSituationStep unless the situation is fully resolved or the expedition is no longer
		/// in progress.
		/// </summary>
		private void OnAllDamageShownCb()
		{
			WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStopSituationInProgressFeedback);
            damagesInProgressFeedback.SetActive(false);

			teamVitalsController.OnAllDamageShown -= OnAllDamageShownCb;
			teamVitalsController.OnOneDamageShown -= OnOneDamageShownCb;
			if (expeditionProgress.LastSituationFullyResolved ||
				expeditionProgress.ProgressStatus != ExpeditionProgressStatus.InProgress)
			{
				FinalizeSituationVizAnimation();
			}
			else
			{
				StartSituationStep();
			}
		}

		/// <summary>
		/// Artefact and predicament situations record which saynete was shown on the expedition
		/// model, then fade in an interactable continue button. They end only when FinishSituation
		/// is called. Every other type ends on its own after 1.5 s divided by the speed-up factor,
		/// so a factor of 2 gives 0.75 s.
		/// </summary>
		private void FinalizeSituationVizAnimation()
        {
			if(expeditionProgress.LastSituationComputed.type == ExpeditionSituationType.Artefact || expeditionProgress.LastSituationComputed.type == ExpeditionSituationType.Predicament)
            {
				if(sayneteController.sayneteType == SayneteType.PredicamentRobot)
                {
					expeditionProgress.ExpeditionModel.hadKoshMechSaynette = true;
                }
				else if (sayneteController.sayneteType == SayneteType.PredicamentSandworm)
				{
					expeditionProgress.ExpeditionModel.hadSandwormSaynette = true;
				}

				continueButton.interactable = true;
				ResetTween();
				currentTween = DOTween.Sequence();
                currentTween.Append(continueButton.GetComponent<CanvasGroup>().DOFade(1.0f, 0.25f));
            } 
			else
			{
				StartCoroutine(SituationVizFinishedCoroutine(1.5f / TimeManager.Instance.UserSpeedupTimeFactor));
            }
        }

		/// <summary>
		/// Ends the situation after 0.5 s scaled by the user speed-up factor, the same way the
		/// automatic path does.
		/// </summary>
		public void FinishSituation()
        {
            StartCoroutine(SituationVizFinishedCoroutine(0.5f / TimeManager.Instance.UserSpeedupTimeFactor));
        }

		/// <summary>
		/// The delay is already divided by the speed-up factor by the caller. The handler is
		/// skipped when nobody subscribed.
		/// </summary>
		private IEnumerator SituationVizFinishedCoroutine(float _delayInSec)
		{
			yield return new WaitForSeconds(_delayInSec);

			if (OnSituationEnded != null)
			{
				OnSituationEnded(this);
			}
		}

		/// <summary>
		/// Always kills the current sequence first, so pending callbacks from earlier phases never
		/// run after hiding. A final situation is left visible. Other types stop the saynete and
		/// its transmission sound for artefact or predicament, play the disappear sound, fade out
		/// over 0.1 s, then deactivate the object.
		/// </summary>
		public void Hide()
		{
            ResetTween();

            if (expeditionProgress.LastSituationComputed.type != ExpeditionSituationType.Final)
            {
                currentTween = DOTween.Sequence();

                if(expeditionProgress.LastSituationComputed.type == ExpeditionSituationType.Artefact || expeditionProgress.LastSituationComputed.type == ExpeditionSituationType.Predicament)
                {
                    currentTween.AppendCallback(() => {
						// stop Wwise sound transmission: The saynete sound
						WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Artifact_Transmission_Stop);
						sayneteController.StopCurrentSaynete();
                    });
                }

                currentTween.AppendCallback(() => {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Event_Disappear);
                });

				currentTween.Append(wholeHolder.DOFade(0.0f, 0.1f));
				currentTween.OnComplete<Sequence>(() => { gameObject.SetActive(false); });
			}
		}

        /// <summary>
        /// Projects the marker through the camera tagged "UICam" into screen space, then into the
        /// parent RectTransform's local space. The result is used as this panel's anchored
        /// position.
        /// </summary>
        private void RefreshPosition()
        {
            Camera cam = GameObject.FindWithTag("UICam").GetComponent<Camera>();
			Assert.IsNotNull(cam, "Unable to find UIcam!");
            Vector3 screenPos = cam.WorldToScreenPoint(situationWorldPosition.position);
			Vector2 parentPos;

			RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, screenPos, cam, out parentPos);
            (transform as RectTransform).anchoredPosition = parentPos;
        }

		/// <summary>
		/// Repositions every frame so the panel keeps following the marker as the camera or marker
		/// moves.
		/// </summary>
		private void Update()
        {
            RefreshPosition();
        }

		/// <summary>
		/// Kills the sequence so its callbacks cannot touch this destroyed panel.
		/// </summary>
		private void OnDestroy()
		{
            ResetTween();
        }

		private void OnDisable()
		{
			if (tooltip != null)
			{
				tooltip.HideToolTip();
			}
		}
	}
}
