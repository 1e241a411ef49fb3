using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

using CryingSuns.Tools.Audio;
using CryingSuns.Tools;
using CryingSuns.Events;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Dialogs
{
	/// <summary>
	/// Dialog Controller of 4E narrative dialogs made the special Crying Suns way
	/// This is the main class that deals with the "real" content of dialogs once they have been broken down into model objects like DialogEntryNode, DialogModel and DialogModelTextInfo
	/// On the MonoBehaviour side, the dialog controller deals with dialog views, font rendering, associating sounds, and start / stop animations
	/// </summary>
	public class DialogController : MonoBehaviour
	{
		#region Constant data
		// Those keys are assigned to the view displaying the corresponding speaker with default timings (a.k.a. if another speaker in scene is prompting)
		// DEFAULT is for DialogView not associated to any type of speaker, typically a Picture and most narration dialogs
		public const string DEFAULT_SPEAKER_KEY = "DEFAULT";

		// Root translation Key for Officers have specific Dialog Room that are placed next to Common
		// If you add a valid OfficerType of dialog room instance any file like OFF.XXXXXXXX, then UI Instance can be found at runtime instance this folowwing pattern : CrewDialogViewHolder/OFF.XXXXXXXX
		public const string OFFICER_TRANSLATION_KEY_ROOT = "CS.DEFINITION.OFFICER.";

		// AWAY Keyword is attached to officers keys to dissociate them from Common room
		public const string AWAY_KEYWORD = "AWAY";

		// Each officer assigned to the captain can be talked to through KEY "HERO"
		public const string SELECTED_OFFICER_KEY = "HERO";
		// I.e. SELECTED_OFFICER_KEY + AWAY_KEYWORD
		public const string AWAY_OFFICER_KEY = "HEROAWAY";

		public const string IDAHO_SPEAKER_KEY = "IDAHO";
		public const string KALIBAN_SPEAKER_KEY = "KALIBAN";

		public const string BOSS_SPEAKER_KEY = "BOSS";
		public const string SPEAKER_KEY_PREFIX = "speaker.";

		// Those key match exactly the CryingSuns.Crew.OfficerTypes
		public const string OFFICER_KEY_PREFIX = "OFF.";

		// Those keys have a specific sound attribution
		public const string IDAHO_B_KEY = "BOSS.IDAHO.B";
		public const string OBERON_KEY = "BOSS.OBERON";
		public const string OMNI_KEY = "BOSS.OMNI";

		public string[] PRISONERS_KEYS = new string[]{ "SCRAPPER.MALE.CIKK", "EMPIRE.MALE.VOND", "HOUSEAS.FEMALE.FACECHANGER", "CIVILIAN.MALE.DR.KARIS"};
		public string[] FINAL_BOSS_KEYS = new string[]{ "BOSS.MOTHER", "BOSS.MOTHERLOSING", "BOSS.OKONKWO", "BOSS.OKONKWOLOSING", "BOSS.TETSUO", "BOSS.TETSUOLOSING", "BOSS.VIVAR", "BOSS.VIVARLOSING", "BOSS.ZENON", "BOSS.ZENONLOSING"};
		#endregion

		#region Inspector data
		[SerializeField]
		private DialogView crewDialogViewPrefab;

		[SerializeField]
		private Transform crewDialogViewHolder;

		/// <summary>
		/// If this is set, the dialogController will start with the dialog provided by the event
		/// </summary>
		[SerializeField, GenericDatabaseId(DatabaseType.Events, true)]
		private string overridingEventId;

		/// <summary>
		/// If this is provided, the dialogController will ignore the eventId and start with this dialogId instead
		/// </summary>
		[SerializeField, GenericDatabaseId(DatabaseType.Dialogs, true)]
		private string overridingDialogId;

		/// <summary>
		/// If this is set, the dialogController will ignore external calls to start with an eventId and start with this dialog instead
		/// </summary>
		[SerializeField, GenericDatabaseId(DatabaseType.Dialogs, true)]
		private string currentDialogId;

		/// <summary>
		/// [Debug] Characters per second at x1 speed. Reduce to make the text appear slower
		/// </summary>
		[SerializeField]
		private float charactersPerSecond = 30f;

		/// <summary>
		/// Find editor note
		/// </summary>
		[SerializeField]
		protected List<DialogView> views = null;

		/// <summary>
		/// The Default view is displayed when a speaker not attached to any prefab speaks (narrator ...)
		/// </summary>
		[SerializeField]
		protected DialogView defaultView = null;

		/// <summary>
		/// This bubble is dynamically updated with the selected officer art (This should be remove when various officer arting is validated)
		/// </summary>
		public DialogView selectedOfficerBubble = null;

		[SerializeField]
		protected float skipSpeedMultiplier = 10f;

		private DialogView currentDialogView = null;

		[SerializeField]
		protected CustomTriggerController customTriggerController;

		protected SeededRandomizer randomizer;

		private bool playSoundOnNextUpdate;
		private bool dialogPending;
		protected bool dialogComplete = true;
		protected DialogWaitingType waitingType;

		private Dictionary<string, DialogView> viewByKey = new Dictionary<string, DialogView>();
		#endregion

		#region Events
		[Header("Events")]
		[SerializeField]
		private UnityEvent onDialogCompletedEvent = new UnityEvent();

		public event UnityAction<UnityAction> OnDialogStartedOrResumed;
		public event UnityAction OnDialogStarted;
		public event UnityAction<DialogEntry> OnEntryStarted;
		public event UnityAction<bool> OnDialogIsActiveChanged;
		public event UnityAction<string> OnCustomTrigger;

		[System.Serializable]
		public class BoolEvent : UnityEvent<bool>
		{ }
		#endregion

		#region Getters / Setters
		public string CurrentDialogId
		{ get { return currentDialogId; } }

		public DialogDefinition DialogDefinition
		{ get { return DialogDatabase.GetRealDialog(currentDialogId); } }

		public string NextDialogId
		{ get; private set; }

		public string OverridingDialogId
		{ get { return overridingDialogId; } }

		public bool HasOverridingDialogId
		{ get { return !string.IsNullOrEmpty(overridingDialogId); } }

		public string OverridingEventId
		{ get { return overridingEventId; } }

		public bool HasOverridingEventId
		{ get { return !string.IsNullOrEmpty(overridingEventId); } }

		public DialogEntry CurrentEntry
		{ get { return CurrentDialog != null ? CurrentDialog.CurrentEntry : null; } }

		public UnityEvent OnDialogCompletedEvent
		{ get { return onDialogCompletedEvent; } }

		public DialogModel CurrentDialog
		{ get; private set; }

		/// <summary>
		/// Has the current dialog been completed (until StartWithDialogId / Event has been called again)
		/// </summary>
		public bool DialogIsComplete
		{ get { return dialogComplete; } }

		public bool DialogIsPending
		{ get { return dialogPending; } }

		public virtual DialogWaitingType WaitingType
		{
			get
			{ return waitingType; }
			set
			{
				if (waitingType != value)
				{
					// OnDialogIsActiveChanged fires only when DialogIsActive actually flips, which
					// depends on entering or leaving DeferredAction.
					bool was = DialogIsActive;
					waitingType = value;

					if (was != DialogIsActive)
					{
						OnDialogIsActiveChanged?.Invoke(DialogIsActive);
					}
				}
			}
		}
		protected virtual void RefreshUserFeedback()
		{
			// defaultView may be absent from views, so it is handled separately.
			if (defaultView != null)
			{
				if (waitingType == DialogWaitingType.None)
					defaultView.HideDialogViewIndicator();
				else
					defaultView.ShowDialogViewIndicator();
			}

			foreach (DialogView _view in views)
			{
				if (waitingType == DialogWaitingType.None)
					_view.HideDialogViewIndicator();
				else
					_view.ShowDialogViewIndicator();
			}
		}

		public bool DialogIsActive
		{ get { return CurrentDialog != null && !CurrentDialog.DialogIsComplete && WaitingType != DialogWaitingType.DeferredAction; } }
		public bool Waiting
		{ get { return WaitingType != DialogWaitingType.None; } }

		public bool WaitingForDeferred
		{ get { return WaitingType == DialogWaitingType.DeferredAction; } }
		public bool WaitingForUser
		{ get { return WaitingType == DialogWaitingType.UserAcknowledgement; } }

		/// <summary>
		/// Tells whether the CurrentEntry Dialog View has PersistantWindow and is Visible
		/// </summary>
		public bool HasActiveCenterView
		{
			get
			{
				bool result = false;
				foreach (DialogView _view in viewByKey.Values)
				{
					if (_view != null && _view.PersistantWindow && _view.Visible)
					{
						result = true;
						break;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Examines whether the talker (player state) possesses the auxiliary system system required for this event
		/// </summary>
		/// <returns></returns>
		public bool HasLuckyCharm
		{ get { return GameState.HasBattleship && GameState.PlayerState.Battleship.AuxiliarySystems.Has(AuxiliarySystemType.RiskyWinner); } }
		protected float RiskySuccessChance
		{ get { return HasLuckyCharm ? 1 : GameConfig.Configuration.EventsConfiguration.RiskySuccessChance; } }
		#endregion

		#region Initialization
		protected virtual void Awake()
		{
			ResetViews();

			foreach (DialogView _view in views)
			{
				if (_view != null)
				{
					// On a duplicate Key the later view wins. defaultView overwrites any listed
					// view sharing its key.
					viewByKey[_view.Key] = _view;
					_view.DialogController = this;
				}
			}

			// also add default view to view by key dict
			if (defaultView != null)
			{
				viewByKey[defaultView.Key] = defaultView;
			}
		}
		#endregion

		#region Dialog views & model
		public void OverwriteRandomizer(SeededRandomizer _newRandomizer)
		{
			randomizer = _newRandomizer;
		}

		/// <summary>
		/// Add a dialog view that is not serialized
		/// </summary>
		/// <param name="_view"></param>
		public void AddView(DialogView _view)
		{
			// Added views start hidden. The key mapping is overwritten even when the view was
			// already listed.
			_view.Hide(_instantly: true);
			if (!views.Contains(_view))
			{
				views.Add(_view);
				_view.DialogController = this;
			}

			viewByKey[_view.Key] = _view;
		}

		/// <summary>
		/// Remove a dialog view that has been added from scratch
		/// </summary>
		/// <param name="_view"></param>
		public void RemoveView(DialogView _view)
		{
			if (views.Contains(_view))
			{
				views.Remove(_view);
			}
			if (viewByKey.ContainsKey(_view.Key))
			{
				viewByKey.Remove(_view.Key);
			}
		}

		/// <summary>
		/// Defines the current active view by playing their hide animation
		/// </summary>
		/// <param name="_view"></param>
		protected void ResetViews(bool _withBubbleHide = false)
		{
			foreach (var viewKVP in viewByKey)
			{
				DialogView view = viewKVP.Value;
				if (view != null)
				{
					view.Hide(true);

					if (_withBubbleHide)
						view.CleanBubble(true);
				}
			}

			currentDialogView = null;
		}
		public void ClearViewsDuringEllipsis()
		{
			ResetViews(_withBubbleHide: false);
		}
		public void ClosePersistantWindow()
		{
			int counter = 0;
			DialogView current = null;
			foreach (var _view in viewByKey.Values)
			{
				if (_view.Visible && _view.PersistantWindow)
				{
					current = _view;
					counter++;
				}
			}

			// At most one persistent window may be visible at a time.
			Assert.IsTrue(counter <= 1, "There should never be more than one active persistant dialogView");

			if (current != null)
			{
				AddDialogViewDisplayInfo(current, false);
			}

			// One-shot handler that unsubscribes itself. If no window is visible, the queue is
			// empty and Continue(true) runs straight from ProcessDialogViewDisplayQueue.
			DialogViewDisplayQueueProcessed += OnPersistantWindowClosingFinished;
			ProcessDialogViewDisplayQueue();
		}
		private void OnPersistantWindowClosingFinished()
		{
			DialogViewDisplayQueueProcessed -= OnPersistantWindowClosingFinished;
			Continue(true);
		}
		#endregion

		#region Dialog and Events
		/// <summary>
		/// Looks for the dialog id associated to the event in the dialog database and start with it
		/// </summary>
		/// <param name="_eventId"></param>
		public void StartWithEventId(string _eventId)
		{
			EventDefinition _event = GameConfig.GetDefinition<EventDefinition>(DatabaseType.Events, _eventId);
			Assert.IsNotNull(_event, "Event Id " + _eventId + " was not found in database");
			StartWithDialogId(_event.DialogLocalizerId);
		}
		public void StartWithDialogId(string _dialogId)
		{
			Debug.Log($"Start Dialog: {_dialogId} in {this}");
			currentDialogId = _dialogId;
			dialogPending = true;
			dialogComplete = false;

			// Start when dialog history is closed
			UnityAction _startWhenClosed = () =>
			{
				Assert.IsTrue(GameConfig.DefinitionExists(DatabaseType.Dialogs, _dialogId), "Dialog Id " + _dialogId + " was not found in database");
				JumpToDialog(_dialogId);

				// Re-activate after stop has been called
				enabled = true;

				OnDialogStarted?.Invoke();
			};

			if (OnDialogStartedOrResumed != null)
				OnDialogStartedOrResumed(_startWhenClosed);
			else
				_startWhenClosed();
		}
		private void OnDestroy()
		{
			StopAllCoroutines();
			CleanDialogListeners();
		}
		public void ClearDialogInProgress()
		{
			if (!string.IsNullOrEmpty(currentDialogId))
			{
				// make sure the current dialog is closed (if it was really in progress)
				// otherwise we try to complete an already completed dialog after closing (resuming, if the audio is off)
				if (!dialogComplete)
				{
					OnDialogCompletedCb();
				}

				CurrentDialog = null;
				dialogComplete = false;
				currentDialogId = null;
				dialogPending = false;
				WaitingType = DialogWaitingType.None;

				// hide all views (roll back animation)
				foreach (DialogView view in viewByKey.Values)
				{
					view.Hide(true);
				}
			}
		}
		public void ResetCurrentDialog()
		{
			dialogPending = false;
			JumpToDialog(currentDialogId);
			// The freshly built model is reset and flagged complete, so Update does not advance it
			// until a new start.
			CurrentDialog.Reset();
			WaitingType = DialogWaitingType.None;
			dialogComplete = true;
		}
		private void JumpToDialog(string _dialogId)
		{
			dialogPending = false;

			foreach (DialogView _view in viewByKey.Values)
			{
				_view.Clear();
			}
			// Listeners are removed before CurrentDialog is replaced. Otherwise the old model
			// would keep calling into this controller.
			CleanDialogListeners();
			dialogComplete = false;

			currentDialogId = _dialogId;
			Assert.IsNotNull(DialogDefinition, string.Format("Dialog definition must not be null. Probable invalid Id ({0})", currentDialogId));
			CurrentDialog = new DialogModel(DialogDefinition, randomizer, charactersPerSecond);
			SetupDialogListeners();

			// What is a dialog without the custom triggers
			if (customTriggerController != null)
			{
				// The custom-trigger controller is re-initialised for every new model.
				customTriggerController.Init(CurrentDialog, _dialogController: this);
			}
		}
		/// <summary>
		/// Set up listeners to current dialog
		/// </summary>
		protected virtual void SetupDialogListeners()
		{
			if (CurrentDialog != null)
			{
				CurrentDialog.OnEntryStarted += OnEntryStartedCb;
				CurrentDialog.OnEntryUpdated += OnEntryUpdatedCb;
				CurrentDialog.OnEntryCompleted += OnEntryCompletedCb;
				CurrentDialog.OnCustomTrigger += OnCustomTriggerCb;
				CurrentDialog.OnOutcomeTrigger += OnOutcomeTriggerCb;
				CurrentDialog.OnFightTrigger += OnFightTriggerCb;
				CurrentDialog.OnDialogStarted += OnDialogStartedCb;
				CurrentDialog.OnDialogCompleted += OnDialogCompletedCb;
				CurrentDialog.OnDialogTrigger += OnDialogTriggerCb;
			}
		}
		/// <summary>
		/// Clean up listeners to current dialog
		/// </summary>
		protected virtual void CleanDialogListeners()
		{
			if (CurrentDialog != null)
			{
				CurrentDialog.OnEntryStarted -= OnEntryStartedCb;
				CurrentDialog.OnEntryUpdated -= OnEntryUpdatedCb;
				CurrentDialog.OnEntryCompleted -= OnEntryCompletedCb;
				CurrentDialog.OnCustomTrigger -= OnCustomTriggerCb;
				CurrentDialog.OnOutcomeTrigger -= OnOutcomeTriggerCb;
				CurrentDialog.OnFightTrigger -= OnFightTriggerCb;
				CurrentDialog.OnDialogStarted -= OnDialogStartedCb;
				CurrentDialog.OnDialogCompleted -= OnDialogCompletedCb;
				CurrentDialog.OnDialogTrigger -= OnDialogTriggerCb;
			}
		}
		public void TriggerEventOnViews(string _event)
		{
			foreach (DialogView _view in views)
			{
				if (_view.SpeakerVisual != null)
				{
					_view.SpeakerVisual.TriggerEvent(_event, true);
				}
			}
			if (defaultView != null)
			{
				if (!views.Contains(defaultView) && defaultView.SpeakerVisual != null)
				{
					defaultView.SpeakerVisual.TriggerEvent(_event, true);
				}
			}
		}
		private void OnDialogStartedCb()
		{
			TriggerEventOnViews("startDialog");
			OnDialogIsActiveChanged?.Invoke(true);
		}
		private void Update()
		{
			if (CurrentDialog != null)
			{
				// Update chain only when nothing is prompting the dialog and the views have finished updating
				if (!Waiting && !dialogComplete && !ProcessingDialogViewDisplay)
				{
					if (GameOptions.TypewritingEnabled)
					{
						CurrentDialog.Update(Time.deltaTime);
					}
					else
					{
						// Without typewriting, the model is advanced by the entry's total time, so
						// the entry finishes in a single Update.
						CurrentDialog.Update(CurrentDialog.ComputeCurrenEntryTotalTime());
					}
				}
			}
		}
		protected virtual bool UserCanContinue()
		{
			return ContinueIsPossible() && !ProcessingDialogViewDisplay;
		}
		protected virtual bool ContinueIsPossible()
		{
			return CurrentDialog != null && !dialogComplete;
		}
		[ContextMenu("Continue Dialog")]
		public void Continue(bool _fromDeferredTrigger = false)
		{
			UnityAction _proceed = () =>
			{
				// call from deferred proceed to next entry when dialog is waiting for a deferred action
				// call from anywhere if user wants to proceed is from player input
				bool _userCanContinue = false;

				// The view-queue check is skipped for deferred calls. Those calls can come from a
				// queue-processed callback, such as after the persistent window closes.
				if (_fromDeferredTrigger)
				{
					_userCanContinue = ContinueIsPossible();
					Assert.IsTrue(_userCanContinue, $"Continue from deferred was not possible, something odd is going on");
				}
				else
				{
					_userCanContinue = UserCanContinue();
				}

				if (_userCanContinue)
				{
					// Deferred calls advance only when a deferred action is awaited. Player calls
					// advance only when acknowledgement is awaited. A player call while text is
					// still running speeds it up by skipSpeedMultiplier. A player call during a
					// deferred wait only refreshes feedback.
					bool callBecauseWaitingBack = (WaitingForDeferred && _fromDeferredTrigger) || (WaitingForUser && !_fromDeferredTrigger);
					bool callBecauseSkip = !_fromDeferredTrigger && !WaitingForDeferred;

					if (callBecauseWaitingBack)
					{
						WaitingType = DialogWaitingType.None;
						CurrentDialog.AdvanceToNextEntry(_fromDeferredTrigger);
					}
					else if (callBecauseSkip)
					{
						CurrentDialog.SpeedMultiplier = skipSpeedMultiplier;
						WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogFastForwardStart);
					}

					RefreshUserFeedback();
				}
			};

			// Wait for closing of history
			if (OnDialogStartedOrResumed != null && _fromDeferredTrigger)
				OnDialogStartedOrResumed(_proceed);
			else
				_proceed();
		}
		public void GoToBookmark(string _bookmark)
		{
			UnityAction _gotoBookmark = () =>
			{
				CurrentDialog.JumpToBookmarkedEntry(_bookmark, true);
				// The waiting state is cleared only after the jump, and only once the history has
				// closed.
				WaitingType = DialogWaitingType.None;
			};

			// Wait for closing of history
			if (OnDialogStartedOrResumed != null)
				OnDialogStartedOrResumed(_gotoBookmark);
			else
				_gotoBookmark();
		}

		public DialogView GetDialogBubbleForKey(string _key, string _skillRequired = null)
		{
			// transform the selected officer key to the officer key if not in AWAY
			DialogView selectedDialogView = null;

			OfficerState _selectedOfficer = GameState.HasCurrentRunState ? GameState.PlayerState.SelectedHero : null;
			// "HERO" and "HEROAWAY" both reduce to "HERO" here.
			bool _isPlayerOfficerKey = _key.Replace(AWAY_KEYWORD, "") == SELECTED_OFFICER_KEY;

			if (_isPlayerOfficerKey && _selectedOfficer != null)
			{
				OfficerState _officerAway = CommandCenterView.Instance.OfficerAway == null ? null : CommandCenterView.Instance.OfficerAway.LinkedOfficerState;
				bool _playerIsInAway = _key.Contains(AWAY_KEYWORD);
				bool _sameAsOfficerAway = _officerAway != null && _officerAway.Name == _selectedOfficer.Name;

				UnityAction _selectOfficerForDialog = () =>
				{
					CommandCenterView.Instance.SelectOfficerForDialog(GameState.PlayerState.SelectedHero);
					// selectedOfficerBubble is set to null when a dialog completes. In that case
					// the key lookup below still runs.
					selectedDialogView = selectedOfficerBubble;
				};

				// Player Officer must be unlocked
				if (_playerIsInAway && !_sameAsOfficerAway)
				{
					// the officer does not appear in command center, but in an exploration or something
					// we are looking for his bubble in case it's open
					_selectOfficerForDialog();
				}
				else if (_playerIsInAway || _sameAsOfficerAway)
				{
					// The real officer does not speak in room (is absent or captain is speaking FOR him in a specific mission)
					_key = DEFAULT_SPEAKER_KEY;
				}
				else
				{
					// He is in common room, and he talks as himself (most common case)
					_selectOfficerForDialog();
				}
			}

			// If the speaker is the officer selected in room, key is already set to that
			// UNLESS speaker remained absent but a view was initialized for display with key like "HERO_AWAY"
			if (selectedDialogView == null)
			{
				foreach (var viewKVP in viewByKey)
				{
					if (viewKVP.Key == _key)
					{
						selectedDialogView = viewKVP.Value;
						break;
					}
				}
			}
			// Have we found suitable dialog bubble so far
			if (selectedDialogView == null)
			{
				// Only officer keys with a picture, outside AWAY, get a new bubble. It is cached
				// under the key, and because the lookup above missed, Add cannot hit a duplicate.
				// Everything else falls back to defaultView, which may itself be null.
				bool hasRoomOfficerKey = _key.Contains(OFFICER_KEY_PREFIX);
				bool displayOfficerKeyInAway = _key.Contains(AWAY_KEYWORD);
				Sprite officerPicture = DialogSpeakerPictures.PickRandomPictureForKey(_key, true);
				bool hasValidOfficerPicture = officerPicture != null;

				// Officer Visual DialogView are instantiated and can be added to dictionnary
				if (hasRoomOfficerKey && hasValidOfficerPicture && !displayOfficerKeyInAway)
				{
					DialogView createdOfficerDialog = Instantiate(crewDialogViewPrefab, crewDialogViewHolder);
					createdOfficerDialog.LoadPictureAndName(officerPicture, _key);
					// cache it to prevent multiple new entries
					viewByKey.Add(_key, createdOfficerDialog);
					selectedDialogView = createdOfficerDialog;
				}
				// No special instanciation to do for the other cases
				else
				{
					selectedDialogView = defaultView;
				}
			}

			return selectedDialogView;
		}
		private void CloseAllDialogView()
		{
			foreach (DialogView _view in viewByKey.Values)
			{
				AddDialogViewDisplayInfo(_view, false);
			}

			ProcessDialogViewDisplayQueue();
		}

		#region Dialog Event Callbacks
		protected virtual void OnEntryStartedCb(DialogEntry _entry)
		{
			RefreshUserFeedback();

			DialogView _speakerView = GetDialogBubbleForKey(_entry.Speaker);

			// Find and apply closing operation on other views
			foreach (DialogView _view in viewByKey.Values)
			{
				// Do not close the current view
				bool _sameView = _speakerView == _view;
				bool _differentViewKey = _view.SpeakerKey != _entry.Speaker;
				// Schedule the close of center window persistants windows with different Speaker Key
				bool _closePersistantWindow = _view.Visible && _view.PersistantWindow && _speakerView.PersistantWindow && _differentViewKey;
				// Remove reset old bubbles attached to speakers no longer prompting text or choices
				bool _closeOtherBubbles = _view.Visible && !_entry.HasChoiceEntries && !_view.PersistantWindow && !_sameView;
				// Display speaker if not displayed or if player can go to another dialog speakign the non prompting speaker (mind games are common)
				bool _openCurrentView = _sameView && (!_view.Visible && !_closePersistantWindow || _entry.HasChoiceEntries);

				if (_closePersistantWindow)
				{
					AddDialogViewDisplayInfo(_view, _show: true, _prepend: true, _force: true);
					AddDialogViewDisplayInfo(_view, _show: false, _prepend: true);
				}
				else if (_closeOtherBubbles)
				{
					AddDialogViewDisplayInfo(_view, _show: false, _prepend: true);
				}
				else if (_openCurrentView)
				{
					AddDialogViewDisplayInfo(_view, _show: true, _prepend: false);
				}
			}

			currentDialogView = _speakerView;
			if (currentDialogView.Key == KALIBAN_SPEAKER_KEY
				|| ( currentDialogView.Key == IDAHO_SPEAKER_KEY && CommandCenterController.IsCommandCenterDisplayed ))
			{
				currentDialogView.CheckAndApplyDialogAdaptation();
			}

			OnEntryStarted?.Invoke(_entry);

			// Clear non prompting entried for animation sake
			foreach (DialogView _view in viewByKey.Values)
			{
				// Every view but the speaker's is cleared, so its old text does not stay on screen
				// while animations run.
				if (_view != currentDialogView)
				{
					_view.Clear();
				}
			}

			playSoundOnNextUpdate = true;
			// HideEmptyBubbles is a one-shot handler run once the queued show and hide requests
			// finish. The text is set before processing starts.
			DialogViewDisplayQueueProcessed += HideEmptyBubbles;
			currentDialogView.SetText(_entry.InitialTextInfo);
			ProcessDialogViewDisplayQueue();

			TriggerSpeakerAttitude(currentDialogView, "talk", _blocking: false);
			currentDialogView.ShowBubble(null);
		}
		private void OnCustomTriggerCb(string _customTriggerData)
		{
			WaitingType = DialogWaitingType.DeferredAction;
			OnCustomTrigger?.Invoke(_customTriggerData);
		}
		private void OnFightTriggerCb(string _fightTriggerData)
		{
			ResetViews();
		}
		private void OnDialogTriggerCb(string _nextDialogId)
		{
			// Example: "INTRO" becomes "INTRO_localizer". An id that already contains "_localizer"
			// or is empty is kept as is.
			if (!string.IsNullOrEmpty(_nextDialogId) && !_nextDialogId.Contains("_localizer"))
				_nextDialogId += "_localizer";
			NextDialogId = _nextDialogId;
		}
		private void OnOutcomeTriggerCb(OutcomeResult _outcomeResult)
		{
			ResetViews();
        }
		protected virtual void OnEntryUpdatedCb(DialogModelTextInfo _info)
		{
			DialogView _speakerView = GetDialogBubbleForKey(_info.speaker);
			_speakerView.SetText(_info);

			// fort the first update, go ahead and play the sound
			if (playSoundOnNextUpdate)
			{
				playSoundOnNextUpdate = false;
				if (_info.speaker == IDAHO_SPEAKER_KEY)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogIdahoTextStart);
				}
				else if (_info.speaker == KALIBAN_SPEAKER_KEY)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogKalibanTextStart);
				}
				else if (_info.speaker == OMNI_KEY)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dialog_Omni_Text_Start);
				}
				else if (_info.speaker == OBERON_KEY)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dialog_Oberon_Text_Start);
				}
				else if (_info.speaker == IDAHO_B_KEY)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogIdahoTextStart);
				}
				else if (_info.speaker.Contains(OFFICER_KEY_PREFIX))
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogOfficerComTextStart);
				}
				else if (PRISONERS_KEYS.EContains(_info.speaker))
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dialog_Prisoner_Text_Start);
				}
				else if (FINAL_BOSS_KEYS.EContains(_info.speaker))
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dialog_Final_Boss_Text_Start);
				}
				else if (_info.speaker.Contains(BOSS_SPEAKER_KEY))
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dialog_Boss_Text_Start);
				}
				else if (_speakerView.PersistantWindow)
				{
					// narration is a persistantWindow view controlled by the defaultView so gets special treatment
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogExternalCommunicationTextStart);
				}
				else
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogTextStart);
				}
			}
		}

		private IEnumerator DelayedDialogTextStop()
		{
			yield return new WaitForSeconds(0.2f);
			WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogTextStop);
		}

		protected virtual void OnEntryCompletedCb(DialogEntry _entry, DialogWaitingType _wait)
		{
			CurrentDialog.ResetSpeedMultiplier();
			WaitingType = _wait;

			RefreshUserFeedback();

			// Without typewriting, the text-stop event is sent 0.2 s later (scaled time) instead
			// of in the same frame as completion.
			if (!GameOptions.TypewritingEnabled)
			{
				StartCoroutine(DelayedDialogTextStop());
			}
			else
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogTextStop);
			}
			WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogFastForwardStop);

			TriggerSpeakerAttitude(currentDialogView, "stopTalk", _blocking: false);

			// Clear non prompting entried for animation sake
			foreach (DialogView _view in viewByKey.Values)
			{
				if (_view != currentDialogView)
				{
					_view.Clear();
				}

				// This value does not depend on _view, but it is recomputed for every view in the
				// loop.
				bool _definesJumpToOfficer = false;
				DialogTrigger _bookmarkTriggerInEntry = _entry.GetFirstTriggerOfType(DialogTriggerType.GoToBookmark);
				if (_bookmarkTriggerInEntry != null)
				{
					DialogEntry _dialogEntryRedirect = CurrentDialog.GetDialogEntryFromBookmark(_bookmarkTriggerInEntry.TriggerData);
					_definesJumpToOfficer = _dialogEntryRedirect != null && _entry.Speaker.Contains(OFFICER_KEY_PREFIX) && _dialogEntryRedirect.Speaker == _entry.Speaker;
				}
				else if (_entry.nextEntry != null)
				{
					_definesJumpToOfficer = _entry.Speaker.Contains(OFFICER_KEY_PREFIX) && _entry.nextEntry.Speaker == _entry.Speaker;
				}

				// Close and open center window is player can go to another dialog speaking the non prompting speaker (mind games are common) for officer except for transition
				bool _openOnSameEntry = _view.Visible && !_entry.EndsDialog && (_entry.HasChoiceEntries || _view.PersistantWindow || _definesJumpToOfficer);
				// Remove reset old bubbles attached to speakers no longer prompting text or choices
				bool _isNotInteractive = _view.Visible;
				// The view is visible here, so this unforced show request is dropped when queued.
				// Its effect is only to stop the view from being hidden below.
				if (_openOnSameEntry)
				{
					AddDialogViewDisplayInfo(_view, _show: true, _prepend: true);
				}
				else if (_isNotInteractive)
				{
					AddDialogViewDisplayInfo(_view, _show: false, _prepend: true);
				}
			}
		}
		private void HideEmptyBubbles()
		{
			DialogViewDisplayQueueProcessed -= HideEmptyBubbles;

			// Clean non prompting MonoBehaviour Dialog Wnidow
			foreach (DialogView _dialogView in viewByKey.Values)
			{
				bool _dialogViewIsNotPrompting = currentDialogView == null || _dialogView != currentDialogView;
				if (_dialogViewIsNotPrompting)
				{
					_dialogView.CleanBubble(true);
				}
			}
		}
		protected virtual void OnDialogCompletedCb()
		{
			// Anim triggers are reset 3 s later in realtime, unaffected by time scale.
			ResetAllAnimTriggerAfter(3);

			TriggerEventOnViews("endDialog");
			// Setting dialogComplete stops Update from advancing the model while the closing
			// animations play.
			dialogComplete = true;
			currentDialogView = null;
			selectedOfficerBubble = null;

			if (GameState.HasPlayerState)
			{
				GameState.PlayerState.ResetOfficerWithSkill();
			}

			// making sure views are hidden
			// wait for anim to complete to clean up controller and call event
			foreach (DialogView _view in viewByKey.Values)
			{
				if (_view.Visible)
				{
					AddDialogViewDisplayInfo(_view, _show: false);
				}
			}

			DialogViewDisplayQueueProcessed += OnDialogCompletedDisplayQueueProcessed;
			ProcessDialogViewDisplayQueue();

			if (CommandCenterView.Instance != null)
			{
				CommandCenterView.Instance.RetrieveOfficerFromMission(_forceReturn: true);
			}

			OnDialogIsActiveChanged?.Invoke(false);
		}

		private void OnDialogCompletedDisplayQueueProcessed()
		{
			DialogViewDisplayQueueProcessed -= OnDialogCompletedDisplayQueueProcessed;

			if (CurrentDialog != null && CurrentDialog.CurrentClonedDefinition.HasQuestAndStoryTag)
			{
				// Remove Localizer from key
				GameState.CurrentSaveState.StoryProgression.MarkStoryQuestAsSeen(currentDialogId.Replace("_EN", "_event").Replace("_localizer", "_event"));
			}

			HideEmptyBubbles();

			// Listeners fire while CurrentDialog is still set. It is cleared right after.
			OnDialogCompletedEvent.Invoke();
			CurrentDialog = null;
			currentDialogView = null;

			if (!string.IsNullOrEmpty(NextDialogId))
			{
				// Outside exploration and navigation, the next dialog is stored as a cutscene for
				// later. Otherwise it starts right away.
				if (!GameState.IsInScene(SceneName.Exploration) && !GameState.IsInScene(SceneName.Navigation))
					GameState.CurrentRunState.NextCutsceneDialogId = NextDialogId;
				else
					StartWithDialogId(NextDialogId);
				NextDialogId = null;
			}
		}

		public void ResetAllAnimTriggerAfter(float _delay)
		{
			StartCoroutine(ResetAllAnimTriggerCoroutine(_delay));
		}
		public IEnumerator ResetAllAnimTriggerCoroutine(float _delay)
		{
			yield return new WaitForSecondsRealtime(_delay);

			SendAnimTrigger("EnsureReset", _blocking: false);

			yield return new WaitForEndOfFrame();

			// The per-visual trigger reset runs one frame after EnsureReset is sent.
			foreach (var viewKVP in viewByKey)
			{
				if (viewKVP.Value.SpeakerVisual != null)
				{
					viewKVP.Value.SpeakerVisual.ResetAllAnimTrigger();
				}
			}
		}

		public void ClearDialogBubbles()
		{
			foreach (var viewKVP in viewByKey)
			{
				if (viewKVP.Value != null)
				{
					viewKVP.Value.CleanBubble(true);
				}
			}
		}

		public bool SendAnimTrigger(string _attitude, bool _blocking)
		{
			DialogEntry _currentEntry = CurrentEntry;
			bool _success = false;
			foreach (var viewKVP in viewByKey)
			{
				// True if at least one view played the attitude.
				_success |= TriggerSpeakerAttitude(viewKVP.Value, _attitude, _blocking);
			}
			return _success;
		}

		private bool TriggerSpeakerAttitude(DialogView _view, string _attitude, bool _blocking)
		{
			bool _success = false;

			if (_view != null && _view.SpeakerVisual != null)
			{
				UnityAction<CharacterBehaviour, string> _onAttitudePlayed = null;

				// prepare blocking callback
				if (_blocking)
				{
					// create blocking callback
					_onAttitudePlayed = OnSpeakerAttitudeCompletedFactory(_attitude);
					// register temporarily
					_view.SpeakerVisual.OnAttitudeCompleted += _onAttitudePlayed;
				}

				// get trigger result
				_success = _view.SpeakerVisual.TriggerEvent(_attitude, true);

				if (!_success && _blocking)
				{
					// remove animation callback if no animation will be played
					_view.SpeakerVisual.OnAttitudeCompleted -= _onAttitudePlayed;
				}
			}

			return _success;
		}

		private UnityAction<CharacterBehaviour, string> OnSpeakerAttitudeCompletedFactory(string _attitude)
		{
			// create a new callback
			UnityAction<CharacterBehaviour, string> callback = null;

			// register it
			// when an animation is triggered, the dialog will wait for it to end before continuing
			callback = (CharacterBehaviour _behaviour, string _attitudeCompleted) =>
			{
				// A null completed attitude matches any pending one. The dialog continues only
				// once the last callback has left OnAttitudeCompleted.
				if (_attitudeCompleted == null || _attitude == _attitudeCompleted)
				{
					_behaviour.OnAttitudeCompleted -= callback;
					if (_behaviour.OnAttitudeCompleted == null)
					{
						Continue(true);
					}
				}
			};

			return callback;
		}
		#endregion

		#region Dialog Views animation callback queue
		// when a dialogView is displayed or closed, it's going to take anywhere from zero to n seconds (6, actually there's no exception for now, but I want it to be future proof)
		// to guarantee clean behaviour, all animations from UI have to be serialized
		// when game logic asks a view to hide or show, it will be pushed to a queue. The process will advance once all the animations are completed

		private DialogViewDisplayInfo currentDisplayInfo;

		private List<DialogViewDisplayInfo> dialogViewDisplayQueue = new List<DialogViewDisplayInfo>();

		/// <summary>
		/// Callback used to know when the entire queue has finished processing. Useful to reset the dialog from outside
		/// </summary>
		private event UnityAction DialogViewDisplayQueueProcessed;

		private bool ProcessingDialogViewDisplay
		{ get { return currentDisplayInfo != null; } }

		/// <summary>
		/// Add an info, telling the given view should be shown (or hidden if _show == false)
		/// </summary>
		/// <param name="_dialogView"></param>
		/// <param name="_show"></param>
		/// <param name="_prepend"></param>
		/// <param name="_force"></param>
		public void AddDialogViewDisplayInfo(DialogView _dialogView, bool _show = true, bool _prepend = false, bool _force = false)
		{
			// The visibility check happens when the request is queued, not when it plays. A
			// request that matches the current state is dropped unless forced.
			if (_force || _dialogView.Visible != _show)
			{
				DialogViewDisplayInfo _displayInfo = new DialogViewDisplayInfo(_dialogView, _show);
				if (_prepend)
				{
					dialogViewDisplayQueue.Insert(0, _displayInfo);
				}
				else
				{
					dialogViewDisplayQueue.Add(_displayInfo);
				}
			}
		}

		/// <summary>
		/// If not processing, start the processing. Will keep going until the queue is processed or the entity is stopped
		/// </summary>
		private void ProcessDialogViewDisplayQueue()
		{
			// Requests are played strictly one at a time. Each finished request recurses through
			// OnDialogViewDisplayEntryProcessed until the queue is empty, and only then does
			// DialogViewDisplayQueueProcessed fire.
			if (!ProcessingDialogViewDisplay)
			{
				SanitizeDisplayQueue();
				if (dialogViewDisplayQueue.Count > 0)
				{
					currentDisplayInfo = dialogViewDisplayQueue[0];
					dialogViewDisplayQueue.RemoveAt(0);
					currentDisplayInfo.ProcessFinished += OnDialogViewDisplayEntryProcessed;
					currentDisplayInfo.Process();
				}
				else
				{
					DialogViewDisplayQueueProcessed?.Invoke();
				}
			}
		}

		private void SanitizeDisplayQueue()
		{
			// Iterated backwards so RemoveAt does not skip entries. Destroyed views compare equal
			// to null in Unity.
			for (int i = dialogViewDisplayQueue.Count - 1; i >= 0; --i)
			{
				if (dialogViewDisplayQueue[i].dialogView == null)
				{
					dialogViewDisplayQueue.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// One queued show or hide of a view. It listens to the matching Shown or Hidden event and
		/// detaches from that same event when the animation ends.
		/// </summary>
		private class DialogViewDisplayInfo
		{
			public DialogView dialogView;

			public bool show;

			public event UnityAction ProcessFinished;

			public DialogViewDisplayInfo(DialogView _dialogView, bool _show)
			{
				dialogView = _dialogView;
				show = _show;
			}

			public void Process()
			{
				if (show)
				{
					dialogView.Shown += OnShownOrHidden;
					dialogView.Show();
				}
				else
				{
					dialogView.Hidden += OnShownOrHidden;
					dialogView.Hide(_instantly: false);
				}
			}
			private void OnShownOrHidden(DialogView _view)
			{
				if (show)
				{
					dialogView.Shown -= OnShownOrHidden;
				}
				else
				{
					dialogView.Hidden -= OnShownOrHidden;
				}

				ProcessFinished?.Invoke();
			}
		}
		private void OnDialogViewDisplayEntryProcessed()
		{
			// The handler is detached and the slot cleared before the next request starts, so
			// ProcessingDialogViewDisplay reads false again.
			currentDisplayInfo.ProcessFinished -= OnDialogViewDisplayEntryProcessed;
			currentDisplayInfo = null;
			ProcessDialogViewDisplayQueue();
		}
		#endregion
		#endregion
	}
}
