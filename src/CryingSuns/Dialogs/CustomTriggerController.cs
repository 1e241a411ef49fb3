/*
 * Runs the custom actions named by dialog custom triggers and decides when the dialog resumes.
 * Init subscribes to the dialog model's OnCustomTrigger event, and each trigger string such as
 * "fadeToBlack:1.5" is split into an action and comma-separated parameters, then dispatched by
 * name. Most actions resume the dialog through dialogController.Continue(true): some call it at
 * once, some after a frame or a delay, and some from a fade, animation, officer or explosion
 * callback that unsubscribes itself. The static helpers parse trigger strings for other code,
 * decide which triggers run in the Pre phase, and find custom triggers by action name.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Assertions;
using UnityEngine.UI;
using CryingSuns.Rendering;
using DG.Tweening;
using CryingSuns.Space;
using UnityEngine.Events;
using CryingSuns.Tools;
using CryingSuns.Events;
using System.Globalization;
using CryingSuns.Cutscenes;
using CryingSuns.Tools.Audio;
using CryingSuns.Battleships;

namespace CryingSuns.Dialogs
{
	public class CustomTriggerController : MonoBehaviour
	{
        /// <summary>
        /// Wait in seconds after a blocking sound when no valid time parameter is given.
        /// </summary>
        const float DEFAUT_SOUND_WAITING_TIME = 1f;
        public const string EFFECT_HERO_AWAY_ID = "hero-away";
        public const string EFFECT_HERO_BACK_ID = "hero-back";

		DialogModel		dialogModel;
		DialogController	dialogController;

		//Fading
		FadingImageEffects[] fadingImageEffectsControllers;
		/// <summary>
		/// Looked up lazily on first use and cached for the lifetime of this component. Several
		/// effects share one material, so callers attach completion callbacks to element 0 only.
		/// </summary>
		FadingImageEffects[] FadingImageEffectsControllers
		{
			get
			{
				if (fadingImageEffectsControllers == null)
				{
					//NOTE: Can only be called on main thread.
					fadingImageEffectsControllers = GameObject.FindObjectsOfType<FadingImageEffects>();
					Assert.IsTrue(fadingImageEffectsControllers.Length > 0, "There should be at least one fading ImageEffect On Scene(s)");
				}

				return fadingImageEffectsControllers;
			}
		}


        /// <summary>
        /// Must run before any trigger arrives. Every handler below relies on dialogController
        /// being set.
        /// </summary>
        public void Init(DialogModel _dialog, DialogController _dialogController)
        {
			dialogModel = _dialog;
			dialogController = _dialogController;

			dialogModel.OnCustomTrigger += OnCustomTriggerCb;
        }

        /// <summary>
        /// The null check covers the case where Init never ran.
        /// </summary>
        private void OnDestroy()
        {
			if (dialogModel != null)
			{
				dialogModel.OnCustomTrigger -= OnCustomTriggerCb;
			}
        }

		private void OnFadeFromFinishedCb()
		{
			dialogController.Continue(true);
		}

		/// <summary>
		/// Views are cleared while the screen is fully black, so the swap is hidden from the
		/// player.
		/// </summary>
		private void OnFadeToFinishedCb()
		{
			dialogController.ClearViewsDuringEllipsis();
			dialogController.Continue(true);
		}

		private void OnEllipsisFinished()
		{
			dialogController.Continue(true);
		}

		/// <summary>
		/// Fires at the black point of the ellipsis, before the fade back in, so views are cleared
		/// while nothing is visible.
		/// </summary>
		private void OnEllipsisFadeToFinished()
		{
			dialogController.ClearViewsDuringEllipsis();
		}

		private void OnFolderOpenFinished ()
		{
			dialogController.Continue (true);
		}

		/// <summary>
		/// Only events listed in EVENT_FORCING_BLUE_SYSTEMS_AFTER_FOLDER swap the system ambiance
		/// before the dialog resumes.
		/// </summary>
		private void OnFolderEnterFinished ()
		{
			if(EventDatabase.EVENT_FORCING_BLUE_SYSTEMS_AFTER_FOLDER.Contains(GameState.PlayerState.CurrentPOI.EventId))
			{
				ForceBlueSystem();
			}

			dialogController.Continue (true);
		}

		/// <summary>
		/// Writes the new system and sun ambiance into the player state, then applies both to the
		/// scene so that model and visuals match.
		/// </summary>
		private void ForceBlueSystem ()
		{
			SystemAmbianceDefinition newSystemAmbiance = GameConfig.GetDefinition<SystemAmbianceDefinition> (DatabaseType.SystemAmbiances , "Blue System B");
			SunAmbianceDefinition newSunAmbiance = newSystemAmbiance.GetRandomSunAmbiance (new SeededRandomizer(-1, 0));
			GameState.PlayerState.CurrentSystem.systemAmbiance = newSystemAmbiance;
			GameState.PlayerState.CurrentSystem.Sun.StellarObjectAmbianceDefinition = newSunAmbiance;
			StellarSystemController.Instance.ApplySystemAndSunAmbiance (newSystemAmbiance , newSunAmbiance);
		}

		//Main action trigger handling
        private void OnCustomTriggerCb(string _customTrigger)
        {
			ExecuteCustomTrigger(_customTrigger);
        }

		/// <summary>
		/// Example: "sound:X,2.5" dispatches to PlaySound with ["X", "2.5"]. Unknown actions are
		/// only logged.
		/// </summary>
		private void ExecuteCustomTrigger(string _customTrigger)
		{
			string[] actionParams;
			string action = ParseCustomTrigger(_customTrigger, out actionParams);

			switch (action)
			{
				case "effect":
					Effect(actionParams);
					break;

				case "preEffect":
					PreEffect(actionParams);
					break;

				case "preSound":
					PlayPreSound(actionParams);
					break;

                case "sound":
                    PlaySound(actionParams, true);
                    break;

                case "soundNonBlocking":
                    PlaySound(actionParams, false);
                    break;

                // Both the pre and post forms go to the same handler. The phase only decides when
                // the trigger is queued (see NeedProcessingForPhase).
                case "preAttitude":
                case "postAttitude":
                    SendAnimTrigger(actionParams, false);
                    break;

                case "preAttitudeBlocking":
                case "postAttitudeBlocking":
                    // Bubbles are cleared before a blocking attitude, so the animation plays with
                    // no text over it.
                    dialogController.ClearDialogBubbles();
                    SendAnimTrigger(actionParams, true);
                    break;

				case "achievement":
					Achieve(actionParams);
					break;

				case "fadeToBlack":
					FadeToBlack(OnFadeToFinishedCb , actionParams);
					break;

				case "fadeFromBlack":
					FadeFromBlack(actionParams);
					break;

				case "fadeEllipsis":
					Ellipsis(actionParams);
					break;

				case "fadeInObject":
					FadeInStellarObject(actionParams);
					break;

				case "fadeOutObject":
					FadeOutStellarObject(actionParams);
					break;

				case "closePersistantView":
					ClosePersistantView();
					break;

				case "addQuest":
					AddNewQuest(actionParams);
					break;

				case "folderOpen":
					FolderOpen ();
					break;

				case "folderEnter":
					FolderEnter ();
					break;

				case "folderReset":
					FolderReset ();
					break;

				// Sets a static flag on the cutscene controller, fades to black over one second,
				// and only then resumes the dialog and ends the chapter.
				case "chapterFourSpecialEnding":
					CS001Controller.isFromChapterFour = true;
					UnityAction callback = delegate {
						dialogController.Continue(true);
						RootScene.EndCurrentChapter(true);
					};
					FadeToBlack(callback , new string[]{"1"});
					break;
				
				case "destroyBattleship":
					DestroyBattleship();
					break;

				default:
					Debug.LogWarningFormat("Unkown action from Custom Trigger : {0}", action);
					break;
			}

		}
			

		/// <summary>
		/// In confined mode the achievement is skipped, but the dialog still resumes after a frame.
		/// The name is lowercased before it is recorded.
		/// </summary>
		void Achieve (string[] actionParams)
		{
			if(!RootScene.GameInConfinedMode)
			{
				string achievementName = actionParams[0].ToLower();
				GameState.CurrentSaveState.AchievementsModel.Achieve(achievementName);
			}

            StartCoroutine(DelayedDialogContinueAfterFrames(1));
        }

		/// <summary>
		/// Example: "addQuest:Foo" looks up "foo_event". Events tagged both special=story and
		/// special=quest go to the save's unlocked quests, and all others go to the current run
		/// only.
		/// </summary>
		void AddNewQuest(string[] _questParams)
		{
            string questEventId = _questParams[0].ToLower() + "_event";

            EventDefinition quest = GameConfig.GetDefinition<EventDefinition>(DatabaseType.Events, questEventId, GameConfig.ProdConfiguration);

            // Add here the events that should be added to PlayerState's unlocked quests.
            if (quest.HasTag((Tag)"special=story") && quest.HasTag((Tag)"special=quest"))
            {
                GameState.CurrentSaveState.StoryProgression.AddUnlockedQuestId(questEventId);
            }
            else
            {
                GameState.CurrentRunState.AddQuest(questEventId);
            }

            StartCoroutine(DelayedDialogContinueAfterFrames(1));
        }

		/// <summary>
		/// Each handler subscribes before starting the officer move, so a completion raised during
		/// that call is still caught. The callbacks remove themselves and then resume the dialog.
		/// </summary>
		void Effect(string[] _effectParams)
		{
			string effectName = _effectParams[0];
			switch(effectName)
			{
				case EFFECT_HERO_AWAY_ID:
					CommandCenterView.Instance.OnOfficerGone += OnOfficerGoneCb;
					CommandCenterView.Instance.SendOfficerInMission(GameState.PlayerState.SelectedHero);
					break;

				case EFFECT_HERO_BACK_ID:
					CommandCenterView.Instance.OnOfficerReturned += OnOfficerReturnedCb;
					CommandCenterView.Instance.RetrieveOfficerFromMission(false);
					break;

				default:
					Assert.IsTrue(false, "** NOT IMPLEMENTED ** Should trigger Effect named : " + effectName);
					StartCoroutine(DelayedDialogContinueAfterFrames(1));
					break;
			}
		}

		private void OnOfficerGoneCb(CommandCenterOfficerVizPrefab _prefab)
		{
			CommandCenterView.Instance.OnOfficerGone -= OnOfficerGoneCb;
			dialogController.Continue(true);
		}

		private void OnOfficerReturnedCb(CommandCenterOfficerVizPrefab _prefab)
		{
			CommandCenterView.Instance.OnOfficerReturned -= OnOfficerReturnedCb;
			dialogController.Continue(true);
		}

		void PreEffect(string[] _preEffectParams)
		{
			string effectName = _preEffectParams[0];
			Assert.IsTrue(false, "** NOT IMPLEMENTED ** Should trigger Effect named : " + effectName);
			StartCoroutine(DelayedDialogContinueAfterFrames(1));
		}

		void PlayPreSound(string[] _soundParams)
		{
			string soundName = _soundParams[0];
			Assert.IsTrue(false, "** NOT IMPLEMENTED ** Should trigger Effect named : " + soundName);
			StartCoroutine(DelayedDialogContinueAfterFrames(1));
		}

        /// <summary>
        /// A blocking sound waits timeParam seconds before resuming, while a non-blocking sound
        /// resumes at once. Example: "sound:X,2.5" waits 2.5 s, and "sound:X" waits 1 s.
        /// </summary>
        void PlaySound(string[] _soundParams, bool _blocking = true)
        {
            string soundId = _soundParams[0];
			float timeParam = DEFAUT_SOUND_WAITING_TIME;
			// TryParse writes 0 when it fails, which is why the default is restored below when
			// hasTimeParam is false. For example, "sound:X,abc" still waits 1 s.
			bool hasTimeParam = _soundParams.Length > 1 && float.TryParse(_soundParams[1], NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out timeParam);

            WwiseEventLinks.TriggerNamedLink(WwiseEventLinks.GetDialogTriggeredSoundKeyFromString(soundId).Value);
            
			if (_blocking)
			{
				if(!hasTimeParam)
				{
					timeParam = DEFAUT_SOUND_WAITING_TIME;
				}
	            
				StartCoroutine(DelayedDialogContinueAfterSec(timeParam));
			}
            else
            {
                dialogController.Continue(true);
            }
        }


        /// <summary>
        /// When blocking, this method does not call Continue. The blocking flag is passed on to the
        /// dialog controller's SendAnimTrigger instead.
        /// </summary>
        void SendAnimTrigger(string[] _attitudeParams, bool _blocking)
        {
            string attitudeName = _attitudeParams[0];
            dialogController.SendAnimTrigger(attitudeName, _blocking);
            if (!_blocking)
            {
                StartCoroutine(DelayedDialogContinueAfterFrames(1));
            }
        }

        IEnumerator DelayedDialogContinueAfterSec(float _waitingTime = 0.1f)
        {
            yield return new WaitForSeconds(_waitingTime);
            dialogController.Continue(true);
        }

        /// <summary>
        /// Each loop pass waits for one end-of-frame, so with 1 the Continue call runs at the end
        /// of the current frame rather than inside the trigger handler.
        /// </summary>
        IEnumerator DelayedDialogContinueAfterFrames(int _waitingFrame = 1)
        {
            for (int i = 0; i < _waitingFrame; i++)
                yield return new WaitForEndOfFrame();

            dialogController.Continue(true);
        }

		/// <summary>
		/// Expects exactly one positive duration in seconds, e.g. "fadeFromBlack:0.8". Every
		/// controller fades, but only the first one calls back to resume the dialog.
		/// </summary>
		void FadeFromBlack(string[] _actionParams)
		{
			Assert.IsTrue(_actionParams.Length == 1 , "Wrong params number for Fade From Black Custom Trigger :" + _actionParams.Length + " instead of 1");

			float duration;
			bool durationParsed = float.TryParse(_actionParams[0], NumberStyles.Float,CultureInfo.InvariantCulture.NumberFormat ,out duration);
			Assert.IsTrue(durationParsed, "Parameter for Fade duration should be a float number");
			Assert.IsTrue(duration > 0 , "Fade duration needs to be positive");

			foreach (FadingImageEffects fadingImageEffectController in FadingImageEffectsControllers)
			{

				if (fadingImageEffectController == FadingImageEffectsControllers[0])
				{
					//We need to call the callback on one unique controller because we share material
					fadingImageEffectController.FadeFromBlack(duration , OnFadeFromFinishedCb);
				}
				else
				{
					fadingImageEffectController.FadeFromBlack(duration);
				}
			}				
		}

		/// <summary>
		/// Takes its callback from the caller, so the same fade can either clear views and continue
		/// or run the chapter-four ending.
		/// </summary>
		void FadeToBlack(UnityAction _callback, string[] _actionParams)
		{
			Assert.IsTrue(_actionParams.Length == 1 , "Wrong params number for Fade To Black Custom Trigger :" + _actionParams.Length + " instead of 1");

			float duration;
			bool durationParsed = float.TryParse(_actionParams[0], NumberStyles.Float,CultureInfo.InvariantCulture.NumberFormat ,out duration);
			Assert.IsTrue(durationParsed, "Parameter for Fade duration should be a float number");
			Assert.IsTrue(duration > 0 , "Fade duration needs to be positive");

			foreach (FadingImageEffects fadingImageEffectController in FadingImageEffectsControllers)
			{

				if (fadingImageEffectController == FadingImageEffectsControllers[0])
				{
					//We need to call the callback on one unique controller because we share material
					fadingImageEffectController.FadeToBlack(duration , _callback);
				}
				else
				{
					fadingImageEffectController.FadeToBlack(duration);
				}
			}	
		}

		/// <summary>
		/// Parameters are fade-in, hold and fade-out durations, e.g. "fadeEllipsis:0.5,2,0.5". The
		/// hold may be zero, but both fades must be positive. Only the first controller receives
		/// the two callbacks: one clears views at the black point and one resumes the dialog when
		/// the fade finishes.
		/// </summary>
		void Ellipsis(string[] _actionParams)
		{
			Assert.IsTrue(_actionParams.Length == 3 , "Wrong params number for ellipsis Custom Trigger :" + _actionParams.Length + " instead of 3");

			float fadeInDuration;
			bool fadeInParsed = float.TryParse(_actionParams[0], NumberStyles.Float,CultureInfo.InvariantCulture.NumberFormat ,out fadeInDuration);
			Assert.IsTrue(fadeInParsed, "Parameter for Fade duration should be a float number");
			float waitDuration;
			bool waitParsed = float.TryParse(_actionParams[1], NumberStyles.Float,CultureInfo.InvariantCulture.NumberFormat ,out waitDuration);
			Assert.IsTrue(waitParsed, "Parameter for Waiting duration should be a float number");
			float fadeOutDuration;
			bool fadeOutParsed = float.TryParse(_actionParams[2], NumberStyles.Float,CultureInfo.InvariantCulture.NumberFormat ,out fadeOutDuration);
			Assert.IsTrue(fadeOutParsed, "Parameter for Fade duration should be a float number");

			Assert.IsTrue(fadeInDuration > 0 , "Fade Duration should be positive");
			Assert.IsTrue(waitDuration >= 0 , "Wait Duration cannot be negative");
			Assert.IsTrue(fadeOutDuration > 0 , "Fade Duration should be positive");

			foreach(FadingImageEffects fadingImageEffect in FadingImageEffectsControllers)
			{
				if(fadingImageEffect == FadingImageEffectsControllers[0])
				{
					fadingImageEffect.Ellipsis(fadeInDuration , waitDuration , fadeOutDuration , OnEllipsisFinished , OnEllipsisFadeToFinished);
				}
				else
				{
					fadingImageEffect.Ellipsis(fadeInDuration , waitDuration , fadeOutDuration);
				}
			}			
		}

		/// <summary>
		/// The first parameter picks the layer ("fg", "mg" or "bg") and the second is passed to the
		/// layer's fade-in call, e.g. "fadeInObject:fg,X".
		/// </summary>
		void FadeInStellarObject(string[] _actionParams)
		{
			Assert.IsTrue(_actionParams.Length == 2 , "Wrong params number for FadeInObject Custom Trigger :" + _actionParams.Length + " instead of 2");
			switch(_actionParams[0])
			{
				case "fg":
				StellarSystemController.Instance.OnFadeInForegroundEnded += FadeCallback;
				StellarSystemController.Instance.FadeInForeground(_actionParams[1]);
				break;

				case "mg":
				StellarSystemController.Instance.OnFadeInMiddlegroundEnded += FadeCallback;
				StellarSystemController.Instance.FadeInMiddleground(_actionParams[1]);
				break;

				case "bg":
				StellarSystemController.Instance.OnFadeInBackgroundEnded += FadeCallback;
				StellarSystemController.Instance.FadeInBackground(_actionParams[1]);
				break;

				default:
				Assert.IsTrue(false , "Unknown param for custom trigger \"FadeOut\": " + _actionParams[0] );
				break;
			}
		}

		/// <summary>
		/// Takes only the layer code, because fading out needs no object. The matching end event
		/// leads to FadeCallback.
		/// </summary>
		void FadeOutStellarObject(string[] _actionParams)
		{
			Assert.IsTrue(_actionParams.Length == 1 , "Wrong params number for FadeOutObject Custom Trigger :" + _actionParams.Length + " instead of 1");

			switch(_actionParams[0])
			{
				case "fg":
				StellarSystemController.Instance.OnFadeOutForegroundEnded += FadeCallback;
				StellarSystemController.Instance.FadeOutForeground();
				break;

				case "mg":
				StellarSystemController.Instance.OnFadeOutMiddlegroundEnded += FadeCallback;
				StellarSystemController.Instance.FadeOutMiddleground();
				break;

				case "bg":
				StellarSystemController.Instance.OnFadeOutBackgroundEnded += FadeCallback;
				StellarSystemController.Instance.FadeOutBackGround();
				break;

				default:
				Assert.IsTrue(false , "Unknown param for custom trigger \"FadeOut\": " + _actionParams[0] );
				break;
			}
		}

		/// <summary>
		/// Removes this handler from all six fade events, because it cannot tell which one fired.
		/// It then resumes the dialog after a frame.
		/// </summary>
		private void FadeCallback()
		{
			StellarSystemController.Instance.OnFadeOutForegroundEnded -= FadeCallback;
			StellarSystemController.Instance.OnFadeOutMiddlegroundEnded -= FadeCallback;
			StellarSystemController.Instance.OnFadeOutBackgroundEnded -= FadeCallback;
			StellarSystemController.Instance.OnFadeInForegroundEnded -= FadeCallback;
			StellarSystemController.Instance.OnFadeInMiddlegroundEnded -= FadeCallback;
			StellarSystemController.Instance.OnFadeInBackgroundEnded -= FadeCallback;
			StartCoroutine(DelayedDialogContinueAfterFrames(1));
		}

		/// <summary>
		/// Unlike most actions, this one does not call Continue.
		/// </summary>
		void ClosePersistantView()
		{
			dialogController.ClosePersistantWindow();
		}

		/// <summary>
		/// Hides the command center, system UI and refuelling elements before the folder animation
		/// starts. If no FolderViz is found, the dialog resumes at once so it is not left waiting.
		/// </summary>
		private void FolderOpen()
		{
			dialogController.ClearViewsDuringEllipsis ();

			//Battleship and systems views
			CommandCenterView.Instance.Hide ();
			CommandCenterView.Instance.HideAuxiliarySystems ();
			CommandCenterView.Instance.SystemViewController.HideSystemUI (false);
			CommandCenterView.Instance.PlayerBattleshipStateUI.Hide ();
			CommandCenterView.Instance.HideRefuellingElements ();

			//Go into folder anim
			StellarSystemController.Instance.MoveToOpeningFolderAnchor ();

			//Open folder
			FolderViz folderViz = GameObject.FindObjectOfType<FolderViz> ();
			Assert.IsNotNull (folderViz, "A FolderViz object must exist");
			if(folderViz != null)
			{
				folderViz.OnAnimationComplete += OnFolderOpenFinished;
				folderViz.StartAnimation ();

				WwiseEventLinks.TriggerNamedLink (WwiseEventLinkNames.Folder_Open);
			}
			else
			{
				OnFolderOpenFinished ();
			}

		}

		/// <summary>
		/// The callback is placed one second before the end of the full sequence, loops included.
		/// For a 4 s sequence it fires at 3 s, so the dialog resumes before the move finishes.
		/// </summary>
		private void FolderEnter()
		{
			Sequence s = StellarSystemController.Instance.MoveIntoFolder();
            s.InsertCallback(s.Duration(true) - 1f, OnFolderEnterFinished);
        }

		/// <summary>
		/// Restores the folder effects and command center view, then resumes at once.
		/// </summary>
		private void FolderReset()
		{
			//Battleship and systems views reset
			StellarSystemController.Instance.ResetFolderEffects ();
			CommandCenterView.Instance.Show (true);
			dialogController.Continue (true);
		}

        /// <summary>
        /// The delegate is declared as null first so it can refer to itself and unsubscribe. When
        /// no battleship visual exists, the dialog resumes after a frame.
        /// </summary>
        void DestroyBattleship()
        {
            CommandCenterView.Instance.LightenCommandCenter(null);
            dialogController.ClearViewsDuringEllipsis();
            BattleshipTopViz bsViz = StellarSystemController.Instance.BattleshipVisual;

            if(bsViz != null)
            {
                UnityAction explosionMainBlowCompleted = null;
                explosionMainBlowCompleted =  delegate
                {
                    bsViz.FinalDeathExplosionMainBlowCompleted -= explosionMainBlowCompleted;
                    dialogController.Continue(true);
                };

                bsViz.FinalDeathExplosionMainBlowCompleted += explosionMainBlowCompleted;
                bsViz.FinalDestruction();
            }
            else
            {
                StartCoroutine(DelayedDialogContinueAfterFrames(1));
            }
           
        }


        /// <summary>
        /// Splits on ':' and keeps only the text before the first colon and the text after it. For
        /// example, "a:b,c" gives "a" with ["b", "c"]. With no colon the parameters are null. The
        /// action name is trimmed, but the parameters are not.
        /// </summary>
        static public string ParseCustomTrigger(string _customTrigger, out string[] _actionParams)
        {
            string[] customActionSplit = _customTrigger.Split(':');
            string customAction = customActionSplit[0].Trim();
            _actionParams = customActionSplit.Length > 1 ? customActionSplit[1].Split(',') : null;
            return customAction;
        }

        /// <summary>
        /// Only actions that start with "preAttitude" (preAttitude and preAttitudeBlocking) count
        /// as Pre. Every other action counts as Post, so "postAttitude" is true only for the Post
        /// phase.
        /// </summary>
        static public bool NeedProcessingForPhase(string _customTrigger, DialogTriggerProcessingPhase _phase)
        {
            string[] actionParams;
            string action = ParseCustomTrigger(_customTrigger, out actionParams);

            bool matchPre = (_phase == DialogTriggerProcessingPhase.Pre);
            return action.StartsWith("preAttitude") == matchPre;
        }

        /// <summary>
        /// Skips non-Custom triggers and compares the parsed action name exactly, including case.
        /// Parameters are ignored, so "sound" matches "sound:X,2".
        /// </summary>
        static public bool ContainsTrigger(IEnumerable<DialogTrigger> _triggers, string _triggerName)
        {
            string[] actionParams;

            foreach (DialogTrigger trigger in _triggers)
            {
                if (trigger.TriggerType != DialogTriggerType.Custom)
                    continue;

                if(ParseCustomTrigger(trigger.TriggerData, out actionParams) == _triggerName)
                    return true;
            }

            return false;
        }
    }
}
