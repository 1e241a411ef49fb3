/*
 * Central controller for the command center screen, reached through a lazily found static
 * instance. It finds scene controllers on demand and shows or hides UI groups. It keeps the refuel
 * panel and star-map glow in step with fuel and scene changes, which Start subscribes to and
 * OnDestroy unsubscribes from. A small glass state machine drives a single DOTween sequence that
 * recolors the glass, lights and reflections. Sending an officer away and bringing them back both
 * hinge on the fade effect's fade-to-black event.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CryingSuns.Exploration;
using CryingSuns.UITools;
using UnityEngine.Events;
using CryingSuns.Fight;
using CryingSuns.UI;
using CryingSuns.Navigation;
using CryingSuns.Dialogs;
using CryingSuns.Rendering;
using CryingSuns.PlayerStatus;
using CryingSuns.Space;
using CryingSuns.Tools;

namespace CryingSuns
{
	public class CommandCenterView : MonoBehaviour
	{
		/// <summary>
		/// Guards the tint methods against repeating a transition. Once BrokeCommandCenter sets
		/// broken, the three tint methods return early, and nothing in this class sets it back.
		/// </summary>
		private GlassState glassState = GlassState.none;
		private static CommandCenterView instance;
		SystemViewController systemViewController;
		FightController fightController;
		NavigationControllerBehaviour navigationMap;
		ToggleStarMap starmapButton;
		[SerializeField] FadingImageEffects[] fadingImageEffects;
		[SerializeField] UIGroupManager resourcesUI;
		[SerializeField] UIGroupManager auxSystemsUI;
		[SerializeField] UnitInfoPopupUI unitInfoPopupUIMovable;
		[SerializeField] UnitInfoPopupUI unitInfoPopupUI;
		public Color ambianceColor;

		[Header("Lights")]
		[SerializeField] Transform[] lightsHolders;

		[Header("Command Center")]
		[SerializeField] UIGroupManager commandCenterOUT;
		[SerializeField] RawImage glassImage;
		[SerializeField] RawImage reflexionImage;
		[SerializeField] GameObject[] shownHiddenElements;	
		[SerializeField] AllCharactersController allCharacterController;
		[SerializeField] DialogController dialogController;
		[SerializeField] UpgradeUI upgradeUI;
		[SerializeField] CommandCenterLightsController lightsController;
		[SerializeField] UIGroupManager anomalyIndicatorUIGroup;
		[SerializeField] GameObject brokenCC;

		[Header("Battleship UI")]
		[SerializeField] BattleshipStateUI playerBattleshipStateUI;
		[SerializeField] ToggleStarMap toggleStarMap;
		[SerializeField] ResourcesUI ressourceUI;
		[SerializeField] RectTransform resourceUICCAnchor;
		[SerializeField] RectTransform resourceUIFightAnchor;
		[SerializeField] Transform glowingMessage;
		Sequence screenOpacityChangeSequence;

		/// <summary>
		/// Searches the scene only while the cached reference is null, which, by Unity's null
		/// check, includes a destroyed instance. It returns null if no instance exists.
		/// </summary>
		public static CommandCenterView Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<CommandCenterView>();
				}
				
				return instance;
			}
		}

		/// <summary>
		/// Like the other lookups below, this caches the first scene search result and searches
		/// again on each access while none is found.
		/// </summary>
		public SystemViewController SystemViewController
		{
			get
			{
				if (systemViewController == null)
				{
					systemViewController = FindObjectOfType<SystemViewController>();
				}

				return systemViewController;
			}
		}

		public FightController FightController
		{
			get
			{
				if (fightController == null)
				{
					fightController = FindObjectOfType<FightController>();
				}
				
				return fightController;
			}
		}

		public NavigationControllerBehaviour NavigationMap
		{
			get
			{
				if (navigationMap == null)
				{
					navigationMap = FindObjectOfType<NavigationControllerBehaviour>();
				}
				
				return navigationMap;
			}
		}

		public ToggleStarMap StarMapToggle
		{
			get
			{
				if (starmapButton == null)
				{
					starmapButton = FindObjectOfType<ToggleStarMap>();
				}
				
				return starmapButton;
			}
		}

		/// <summary>
		/// Falls back to a scene search only when the serialized array is empty and returns the
		/// first effect found. An empty search leaves the array empty, so the next access searches
		/// again.
		/// </summary>
		public FadingImageEffects FadingImageEffect
		{
			get
			{
				if (fadingImageEffects == null || fadingImageEffects.Length == 0)
				{
					fadingImageEffects = FindObjectsOfType<FadingImageEffects>();
				}

				if (fadingImageEffects.Length == 0)
				{
					return null;
				}
				return fadingImageEffects[0];
			}
		}

		public static void TurnLightsOn()
		{
			ChangeLightSettings(true);
		}

		public static void TurnLightsOff()
		{
			ChangeLightSettings(false);
		}

		static void ChangeLightSettings(bool _lightOsOn)
		{
			Instance.GetComponentInChildren<CommandCenterLightsController>(_lightOsOn);
			// Lights are switched by activating or deactivating every holder object.
			foreach (Transform lightHolder in Instance.lightsHolders)
			{
				lightHolder.gameObject.SetActive(_lightOsOn);
			}
		}

		public ResourcesUI ResourcesUI
		{
			// Fetched with GetComponent on every access rather than cached.
			get { return resourcesUI.GetComponent<ResourcesUI>(); }
		}

		public AuxiliarySystemsListUI AuxiliarySystemsListUI
		{
			get { return auxSystemsUI.GetComponent<AuxiliarySystemsListUI>(); }
		}

		public UnitInfoPopupUI UnitInfoPopupUIMovable
		{
			get { return unitInfoPopupUIMovable; }
		}
		
		public UnitInfoPopupUI UnitInfoPopupUI
		{
			get { return unitInfoPopupUI; }
		}

		public UpgradeUI UpgradeUI
		{
			get { return upgradeUI; }
		}

		public UIGroupManager AnomalyIndicatorUIGroup
		{
			get { return anomalyIndicatorUIGroup; }
		}

		public AnomalyIndicator AnomalyIndicator
		{
			get { return AnomalyIndicatorUIGroup.GetComponentInChildren<AnomalyIndicator>(); }
		}

		public BattleshipStateUI PlayerBattleshipStateUI
		{
			get { return playerBattleshipStateUI; }
		}

		void Start()
		{
			// Paired with the unsubscriptions in OnDestroy. The fuel handler is removed there only
			// when a player state still exists.
			dialogController.OnDialogStarted += HideCurrentPopups;
			GameState.OnMainSceneChanged += OnSceneLoadedCb;
			GameState.PlayerState.OnFuelChanged += OnFuelChangedCb;
			PlayerController.Instance.Init();
			upgradeUI.AttachTo(GameState.PlayerState.Battleship.UpgradeModel);
		}

		void OnDestroy()
		{
			dialogController.OnDialogStarted -= HideCurrentPopups;
			GameState.OnMainSceneChanged -= OnSceneLoadedCb;
			if (GameState.HasPlayerState == true)
			{
				GameState.PlayerState.OnFuelChanged -= OnFuelChangedCb;
			}
			// false kills any running tint without firing its completion callbacks during
			// teardown.
			CleanScreenOpacityChangeSequence(false);
			CleanWaitAndRefuelTween();
		}

		public AllCharactersController AllCharactersController
		{
			get { return allCharacterController; }
		}

		public CommandCenterOfficerVizPrefab OfficerAway { get; private set; }

		public void HideCurrentPopups()
		{
			UnitInfoPopupUIMovable.Hide();
			UnitInfoPopupUI.Hide();
		}

		/// <summary>
		/// Both handlers ignore their arguments and simply recompute the refuel UI.
		/// </summary>
		void OnSceneLoadedCb(SceneName _previousScene, SceneName _newScene)
		{
			UpdateRefuellingInfo();
		}
		
		void OnFuelChangedCb(int _unused, int _unused2)
		{
			UpdateRefuellingInfo();
		}

		public void Hide()
		{
			commandCenterOUT.Hide(0, .25f);
			StarMapToggle.GetComponent<UIGroupManager>().Hide(0, .25f);
			AnomalyIndicatorUIGroup.Hide(0, .25f);
			// The listed elements are deactivated only in the callback passed to HideCCWall, not
			// straight away. Show, by contrast, activates them before the wall appears.
			StellarSystemController.Instance.HideCCWall(() =>
			{
				foreach (var element in shownHiddenElements)
				{
					element.SetActive(false);
				}
			});
		}

		public void HideAuxiliarySystems()
		{
			auxSystemsUI.Hide(0);
		}
		
		public void ShowAuxiliarySystems(float _delay = 0)
		{
			auxSystemsUI.Show(_delay);
		}

		public void HideResources(float _delay = 0)
		{
			resourcesUI.Hide(_delay);
		}

		public void ShowResources()
		{
			resourcesUI.Show();
		}

		public void ShowResourceForSurrender()
		{
			(resourcesUI.transform as RectTransform).anchoredPosition = resourceUIFightAnchor.anchoredPosition;
			ShowResources();
		}

		public void HideResourceFromSurrender()
		{
			// Declared null first so the lambda can remove itself. It runs once, after the hide
			// finishes, so the panel returns to the command center anchor without jumping while it
			// fades.
			UnityAction<UIGroupManager> onGroupHiddenCb = null;
			onGroupHiddenCb = (_ui) => {
				_ui.OnGroupHidden -= onGroupHiddenCb;
				(resourcesUI.transform as RectTransform).anchoredPosition = resourceUICCAnchor.anchoredPosition;
			};
			resourcesUI.OnGroupHidden += onGroupHiddenCb;
			resourcesUI.Hide(0, .15f);
		}

		bool refuelBlockedByPropagation;
		public bool RefuelBlockedByPropagation
		{
			get { return refuelBlockedByPropagation; }
			// Refreshes the resources display because the refuel state it shows depends on this
			// flag.
			set
			{
				refuelBlockedByPropagation = value;
				ressourceUI.RefreshDisplay();
			}
		}
		/// <summary>
		/// Lets the exploration glow and blinking message appear. The refuel panel itself ignores
		/// it.
		/// </summary>
		bool refuellingElementCanBeDisplayed = false;
		public void HideRefuellingElements()
		{
			refuellingElementCanBeDisplayed = false;
			UpdateRefuellingInfo();
		}

		public void ShowRefuellingElements()
		{
			refuellingElementCanBeDisplayed = true;
			UpdateRefuellingInfo();
		}

		public void Show(bool _instant = true)
		{
			commandCenterOUT.Show();
			StarMapToggle.GetComponent<UIGroupManager>().Show();
			foreach (var element in shownHiddenElements)
			{
				element.SetActive(true);
			}
			StellarSystemController.Instance.ShowCCWall(_instant);
		}

		public void ShowNavPictos()
		{
			if (NavigationMap != null)
			{
				NavigationMap.ShowNavPictos();
			}
		}

		public void HideNavPictos()
		{
			if (RootScene.GameInConfinedMode == false)
			{
				NavigationMap.HideNavPictos();
			}
		}
		Tween waitAndRefuelButtonTween;
		/// <summary>
		/// Does nothing without a player state, in confined mode, or without a navigation map. It
		/// first kills any running panel fade and hides the message so a new fade never competes
		/// with an old one.
		/// </summary>
		void UpdateRefuellingInfo()
		{
			bool hasNavigationSystem = NavigationMap != null;
			bool shouldDisplayRefuelUI = (GameState.PlayerState != null && RootScene.GameInConfinedMode == false) && hasNavigationSystem;
			if (shouldDisplayRefuelUI == true)
			{
				// Out of fuel means fuel at or below zero while refuelling is not blocked. For
				// example, fuel 0 with the block off shows the panel, but the same fuel with the
				// block on takes the branch that hides it.
				bool notEnoughFuel = RefuelBlockedByPropagation == false && GameState.PlayerState.Fuel <= 0;
				glowingMessage.gameObject.SetActive(false);
				CleanWaitAndRefuelTween();
				if (notEnoughFuel == true)
				{
					if (GameState.MainScene == SceneName.Navigation)
					{
						// Fades in from alpha 0 over 0.5 s only if the panel is inactive, so
						// repeated updates do not restart the fade.
						if (NavigationMap.RefuelPanel.gameObject.activeSelf == false)
						{
							NavigationMap.RefuelPanel.alpha = 0;
							NavigationMap.RefuelPanel.gameObject.SetActive(true);
							waitAndRefuelButtonTween = NavigationMap.RefuelPanel.DOFade(1f, .5f);
						}
					}
					else
					{
						NavigationMap.RefuelPanel.gameObject.SetActive(false);
					}

					if (GameState.MainScene == SceneName.Exploration
						&& refuellingElementCanBeDisplayed == true)
					{
						toggleStarMap.StartGlowing();
						glowingMessage.gameObject.SetActive(true);
						glowingMessage.GetComponent<UIGraphicColorBlink>().StartBlinking();
					}
				}
				else
				{
					if (GameState.MainScene == SceneName.Navigation)
					{
						if (NavigationMap.RefuelPanel.gameObject.activeSelf == true)
						{
							NavigationMap.RefuelPanel.alpha = 1;
							// Deactivates the panel only when the fade-out finishes. Killing this
							// tween early leaves it active.
							waitAndRefuelButtonTween = NavigationMap.RefuelPanel.DOFade(0f, .5f).OnComplete(() =>
								NavigationMap.RefuelPanel.gameObject.SetActive(false));
						}
					}
					else
					{
						NavigationMap.RefuelPanel.gameObject.SetActive(false);
					}
					toggleStarMap.StopGlowing();
				}
			}
		}

		public void OnTransitingBetweenPOI()
		{
			HideRefuellingElements();
			HideCurrentPopups();
			PlayerBattleshipStateUI.SetDockVisibility(false);
			AnomalyIndicatorUIGroup.Hide();
		}
		
		public void RefreshAnomalyIndicator(bool _shouldShowIndicator)
		{
			if (_shouldShowIndicator)
			{
				AnomalyIndicatorUIGroup.Show();
			}
			else
			{
				AnomalyIndicatorUIGroup.Hide();
			}
		}

		void CleanScreenOpacityChangeSequence(bool _complete = true)
		{
			// When _complete is true, onComplete is called by hand before Kill, so callbacks of an
			// interrupted tint still run. Killing alone does not run them.
			if (screenOpacityChangeSequence != null && screenOpacityChangeSequence.IsActive())
			{
				if (screenOpacityChangeSequence.onComplete != null && _complete == true)
				{
					screenOpacityChangeSequence.onComplete();
				}
				screenOpacityChangeSequence.Kill();
			}
			screenOpacityChangeSequence = null;
		}

		void CleanWaitAndRefuelTween()
		{
			if (waitAndRefuelButtonTween != null && waitAndRefuelButtonTween.IsActive() == true)
			{
				waitAndRefuelButtonTween.Kill();
			}
			waitAndRefuelButtonTween = null;
		}

		public void OnWaitAndRefuelButtonClicked()
		{
			GameState.PlayerState.needToWaitForRefuel = true;

			if (GameState.MainScene == SceneName.Exploration)
			{
				toggleStarMap.OnStarmapButtonClick();
			}
		}

		public void TintCommandCenterGlass(Color _color, params UnityAction[] _callbacks)
		{
			// The previous sequence is finished first, firing its callbacks, before this one
			// replaces it.
			CleanScreenOpacityChangeSequence();
			screenOpacityChangeSequence = DOTween.Sequence();
			screenOpacityChangeSequence
				.Append(glassImage.DOColor(_color, .3f));
			// Callers set glassState before calling, so clearing tweens darkeningRatio to 0 and
			// both tinting and darkening tween it to 1.
			float getClear = glassState == GlassState.clearingOrCleared ? 0 : 1;
			screenOpacityChangeSequence
				.Insert(0, DOTween.To(() =>
				{
					return lightsController.darkeningRatio;
				}, (_f) =>
				{
					lightsController.darkeningRatio = _f;
					// At ratio 1 the reflection gray is 0.035 with zero alpha. The character
					// reflection tint moves from ambianceColor toward the darkened primary color.
					float val = _f * .035f;
					CommandCenterCharacterReflectionDyer.tintColor = Color.Lerp(CommandCenterView.Instance.ambianceColor, GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EDarken(.75f), _f);
					reflexionImage.color = new Color(val, val, val, 0);
				}, getClear, .3f));
			screenOpacityChangeSequence
				.OnComplete(() =>
				{
					// Null entries are skipped, which covers the default null callback. Callers
					// pass event delegates by their value at call time, so handlers subscribed
					// later are not called for this sequence.
					foreach (var callback in _callbacks)
						if (callback != null)
							callback();
				});
			// The sequence is passed to TimeManager under the command-center origin.
			TimeManager.Instance.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.commandCenter, screenOpacityChangeSequence);
		}

		[ContextMenu("Darken Command Center")]
		public void DarkenCommandCenterInMenu()
		{
			DarkenCommandCenter();
		}

		public void DarkenCommandCenter(UnityAction _callback = null)
		{
			// A broken glass returns without calling _callback at all.
			if (glassState == GlassState.broken)
			{
				return;
			}

			// Already in this state: the callback runs immediately and no tween starts. This
			// pattern repeats in TintCommandCenter and LightenCommandCenter.
			if (glassState == GlassState.darkeningOrDarkened)
			{
				if (_callback != null)
				{
					_callback();
				}
			}
			else
			{
				glassState = GlassState.darkeningOrDarkened;
				TintCommandCenterGlass(GameConfig.Configuration.ColorsConfiguration.CommandCenterDarkerGlass, _callback, OnGlassDarkened);
			}
		}

		[ContextMenu("Tint Command Center")]
		public void TintCommandCenterInMenu()
		{
			TintCommandCenter();
		}

		public void TintCommandCenter(UnityAction _callback = null)
		{
			if (glassState == GlassState.broken)
			{
				return;
			}

			if (glassState == GlassState.tintingOrTinted)
			{
				if (_callback != null)
				{
					_callback();
				}
			}
			else
			{
				glassState = GlassState.tintingOrTinted;
				TintCommandCenterGlass(GameConfig.Configuration.ColorsConfiguration.CommandCenterTintedGlass, _callback, OnGlassTinted);
			}
		}

		[ContextMenu("Lighten Command Center")]
		public void LightenCommandCenterInMenu()
		{
			LightenCommandCenter();
		}

		public void LightenCommandCenter(UnityAction _callback = null)
		{
			if (glassState == GlassState.broken)
			{
				return;
			}

			if (glassState == GlassState.clearingOrCleared)
			{
				if (_callback != null)
				{
					_callback();
				}
			}
			else
			{
				glassState = GlassState.clearingOrCleared;
				TintCommandCenterGlass(GameConfig.Configuration.ColorsConfiguration.CommandCenterClearGlass, _callback, OnGlassLigtened);
			}
		}

		public event UnityAction OnGlassDarkened;
		public event UnityAction OnGlassTinted;
		public event UnityAction OnGlassLigtened;
		
		[ContextMenu("Break Command Center")]
		public void BrokeCommandCenter()
		{
			// Sets the broken colors directly without a tween and hides the characters in favor of
			// the broken command center object.
			glassState = GlassState.broken;
			var broken = new Color(.1f, 0f, 0f, 1f);
			reflexionImage.color = new Color(.035f, .035f, .035f, 0);
			CommandCenterCharacterReflectionDyer.tintColor = Color.red;
			glassImage.color = broken;
			lightsController.ApplyBrokenLight(glassImage);
			allCharacterController.gameObject.SetActive(false);
			brokenCC.SetActive(true);
		}

		public void ToggleUpgradeView(UnityAction _callBack)
		{
			upgradeUI.Toggle(_callBack);
		}

		public void ToggleUpgradeView()
		{
			upgradeUI.Toggle();
		}

		public void SelectOfficerForDialog(OfficerState _officer)
		{
			GameState.PlayerState.SelectHeroForDialog(_officer);
			dialogController.selectedOfficerBubble = allCharacterController.GetOfficerVizFromState(_officer);
		}

		public void SendOfficerInMission(OfficerState _officerSentInMission = null)
		{
			// With no officer given, the first character of Characters becomes the one away.
			if (_officerSentInMission == null)
			{
				foreach (var officer in allCharacterController.Characters)
				{
					OfficerAway = officer;
					break;
				}
			}
			else
			{
				OfficerAway = allCharacterController.GetOfficerVizFromState(_officerSentInMission);
			}

			// The handler removes itself when it runs, so each send hides the officer once, at
			// fade-to-black, while the screen is dark.
			FadingImageEffect.OnFadeToBlackFinished += HideOfficerFromCommandCenter;
			FadingImageEffect
				.Ellipsis(1.5f, 1.5f, 1.5f,
				null, null, Ease.OutQuad, Ease.OutQuad);
		}

		[ContextMenu("Retrieve Officer From Mission")]
		void RetrieveOfficerFromMissionContextMenu()
		{
			RetrieveOfficerFromMission();
		}

		public void RetrieveOfficerFromMission(bool _forceReturn = false)
		{
			// Returns the officer only if one is away. _forceReturn just suppresses the warning
			// when none is.
			if (OfficerAway != null)
			{
				FadingImageEffect.OnFadeToBlackFinished += ShowOfficerInCommandCenter;
				FadingImageEffect
					.Ellipsis(1.5f, 1.5f, 1.5f,
					null, null, Ease.OutQuad, Ease.OutQuad);
			}
			else if (_forceReturn == false)
			{
				Debug.LogWarning("No officer is away... How could (s)he return ?");
			}
		}

		/// <summary>
		/// Public delegate fields rather than events, so any caller can replace or invoke them.
		/// </summary>
		public UnityAction<CommandCenterOfficerVizPrefab> OnOfficerGone;
		public void HideOfficerFromCommandCenter()
		{
			FadingImageEffect.OnFadeToBlackFinished -= HideOfficerFromCommandCenter;
			OfficerAway.HideOfficerVisual();
			if (OnOfficerGone != null)
			{
				OnOfficerGone.Invoke(OfficerAway);
			}
		}

		public UnityAction<CommandCenterOfficerVizPrefab> OnOfficerReturned;
		public void ShowOfficerInCommandCenter()
		{
			FadingImageEffect.OnFadeToBlackFinished -= ShowOfficerInCommandCenter;
			OfficerAway.ShowOfficerVisual();
			// OfficerAway is cleared before listeners run, so they see no officer away, and a
			// second retrieve only warns.
			var returnedOfficer = OfficerAway;
			OfficerAway = null;
			if (OnOfficerReturned != null)
			{
				OnOfficerReturned.Invoke(returnedOfficer);
			}
		}
	}
}
