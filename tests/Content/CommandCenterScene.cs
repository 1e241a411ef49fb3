using System.Collections.Generic;
using System.Linq;
using CryingSuns.Battleships;
using CryingSuns.Dialogs;
using CryingSuns.Navigation;
using CryingSuns.Rendering;
using CryingSuns.Tests.Fight;
using CryingSuns.Tests.Internationalization;
using CryingSuns.Tools;
using CryingSuns.Tutorial;
using CryingSuns.Exploration;
using CryingSuns.Fight;
using CryingSuns.Space;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static CryingSuns.Tests.NewGame.Scenes;

namespace CryingSuns.Tests.Content
{
	// The command center's scene as the Unity scene holds it (Unity's part). Build(): the parts its content screens read (its
	// canvas with the event system and the mouse feedback, the command center's controller and view left unstarted, the
	// resources' display, the outcome screen, the shop's screen). Register(): the whole scene, built when the root FSM loads
	// it (Current), every controller started as Unity starts them (see BuildHub). The prefabs come from the game's data.
	public class CommandCenterScene
	{
		public GameObject Root;
		public ShopUI Shop;
		public ShopPreviewUI ShopPreview;
		public OutcomeResultUI Outcome;
		public GenericButton OutcomeContinue;
		public DialogChoiceController Dialog;
		public DialogClickListener DialogClick;
		public TextMeshProUGUI DialogText;
		public RectTransform Choices;
		public CommandCenterView View;
		public CommandCenterController Controller;

		public static CommandCenterScene Build()
		{
			// This builds only the content screens' parts. The whole scene is built through
			// Register.
			return Build(false);
		}

		// _whole: the scene as Unity loads it, every controller awake (see BuildHub); otherwise the content screens' parts only.
		private static CommandCenterScene Build(bool _whole)
		{
			CommandCenterScene scene = new CommandCenterScene();
			GameObject root = scene.Root = new GameObject("CommandCenter");
			// The root stays inactive while its components are added and their fields are set.
			// Unity runs no Awake or OnEnable on an inactive object, so every component here first
			// wakes at the end of Build, with all its serialized fields already in place. Anything
			// added below must be set before the root is activated, or its Awake will not see it.
			root.SetActive(false);
			root.AddComponent<RectTransform>();
			root.AddComponent<Canvas>();
			root.AddComponent<GraphicRaycaster>();
			// An EventSystem becomes EventSystem.current when it is enabled. Here that happens
			// when the root is activated, and the click helpers below go through it.
			Ui<EventSystem>("EventSystem", root.transform);

			MouseFeedback mouse = Ui<MouseFeedback>("MouseFeedback", root.transform);
			Engine.SetSerialized(mouse, "additionalText", Ui<TextMeshProUGUI>("Text", mouse.transform));
			Engine.SetSerialized(mouse, "costContainer", Ui<RectTransform>("Cost", mouse.transform).gameObject);

			CommandCenterView view = Ui<CommandCenterView>("CommandCenterView", root.transform);
			// A disabled component still gets Awake when its object activates, but Unity never
			// calls its Start or Update. The content screens' parts therefore hold a view and a
			// controller that are awake and never started.
			view.enabled = _whole;
			scene.View = view;
			Engine.SetSerialized(view, "resourcesUI", BuildResources(root.transform));
			// The glass between the command center and space, tinted under the outcome screen; its lights and its officers
			// (the 3D part, asleep here: no officer is shown).
			Engine.SetSerialized(view, "glassImage", Ui<RawImage>("Glass", root.transform));
			Engine.SetSerialized(view, "reflexionImage", Ui<RawImage>("Reflexion", root.transform));
			GameObject space = new GameObject("CommandCenter3D");
			// This stays inactive unless _whole is true. In that case the lights controller and
			// the officers under it never wake.
			space.SetActive(_whole);
			space.transform.SetParent(root.transform);
			Engine.SetSerialized(view, "lightsController", space.AddComponent<CommandCenterLightsController>());
			AllCharactersController officers = Child(space, "Characters").gameObject.AddComponent<AllCharactersController>();
			CommandCenterController controller = Ui<CommandCenterController>("CommandCenterController", root.transform);
			controller.enabled = _whole;
			scene.Controller = controller;
			Engine.SetSerialized(controller, "commandCenterView", view);
			Engine.SetSerialized(controller, "allCharacterController", officers);
			scene.Outcome = BuildOutcome(root.transform, out scene.OutcomeContinue);
			Engine.SetSerialized(controller, "outcomeResultUI", scene.Outcome);
			scene.Shop = BuildShop(root.transform, out scene.ShopPreview);
			// One dialog controller serves the view, the controller and, in the whole scene, the
			// officers.
			scene.Dialog = scene.BuildDialog(root.transform);
			Engine.SetSerialized(view, "dialogController", scene.Dialog);
			Engine.SetSerialized(controller, "dialogController", scene.Dialog);
			if (_whole)
			{
				// BuildHub runs while the root is still inactive, so the hub's components wake
				// together with the rest when the root is activated below.
				scene.BuildHub(space);
			}

			// The root is activated last, once every field is set and, for the whole scene, the
			// hub is built. From here the components wake, children included. Objects that were
			// made inactive themselves stay asleep: the 3D part when _whole is false, Hidden's
			// objects, and Child's objects made with _active false.
			root.SetActive(true);
			return scene;
		}

		// The scene as a run has it (Unity's part), built when the root FSM loads it once Register() was called: Current.
		public static CommandCenterScene Current { get; private set; }
		public StellarSystemController Stellar;
		public StellarAmbianceManager Ambiance;
		public CommandCenterLightsController Lights;
		public AllCharactersController Officers;
		public NavigationControllerBehaviour StarMap;
		public SystemViewController SystemView;
		public ToggleStarMap StarMapToggle;
		public UpgradeUI Upgrade;
		public ResourcesUI ResourceCounters;
		public BattleshipStateUI StateUI;

		public static void Register()
		{
			// The builder ignores the scene it is given and replaces Current on every load. Each
			// load of CommandCenter therefore builds a new scene.
			Engine.SceneBuilders[SceneName.CommandCenter.ToString()] = _scene => Current = Build(true);
		}

		public static void Leave()
		{
			// After Leave, a load of CommandCenter builds nothing here, and Current stays null
			// until the next Register.
			Engine.SceneBuilders.Remove(SceneName.CommandCenter.ToString());
			Current = null;
		}

		// A new run from the main menu, over the whole scene, of a player who has reached that chapter (_seed: as StartNewRun's);
		// Current once its star map awaits the player, else null.
		public static CommandCenterScene StartRun(int _chapter, int _seed = RunSeedConfig.SPECIFIC_SEED_PROD_VALUE)
		{
			// The chapter is set and saved, and the builder registered, before the root restarts,
			// so that both are in place when the restarted root runs.
			StartAtMenu();
			GameState.SetChapter(_chapter);
			GameState.ImmediateSave();
			Register();
			PlayMakerFSM root = Restart();
			// The seed goes onto the root's RunSeedConfig before NewRun starts the run.
			root.GetComponent<RunSeedConfig>().specificSeed = _seed;
			NewRun(root);
			// This is null when RunUntil gives up before the game is in navigation with the star
			// map's FSM in "Idle".
			return RunUntil(() => GameState.MainScene == SceneName.Navigation && Current.StarMap.CurrentStateStr == "Idle") ? Current : null;
		}

		// The hub's parts that the command center's controller and view start: the stellar system with its ambiance (the
		// lights of space and of the command center), the officers, the star map with its FSM, the system view with its FSM,
		// the star map's button, the upgrade panel, the ship's state panel and auxiliary systems, the popups, the anomaly
		// indicator, the cinema mode, the tutorial panel and the fight's player controller.
		private void BuildHub(GameObject _space)
		{
			Transform root = Root.transform;
			ResourceCounters = View.ResourcesUI;
			Engine.SetSerialized(View, "ressourceUI", ResourceCounters);
			Engine.SetSerialized(View, "resourceUICCAnchor", Ui<RectTransform>("ResourcesCCAnchor", root));
			Engine.SetSerialized(View, "resourceUIFightAnchor", Ui<RectTransform>("ResourcesFightAnchor", root));
			FadingImageEffects fading = Child(_space, "FadingCamera").gameObject.AddComponent<FadingImageEffects>();
			Engine.SetSerialized(fading, "fadingShader", Shader.Find("FadingImageEffects"));
			Engine.SetSerialized(View, "fadingImageEffects", new[] { fading });
			Engine.SetSerialized(View, "lightsHolders", new[] { Child(_space, "Lights") });
			// Officers is set here, before BuildOfficers and BuildLights read it. It is the
			// AllCharactersController that Build added under "Characters", found with inactive
			// children included.
			Engine.SetSerialized(View, "allCharacterController", Officers = _space.GetComponentInChildren<AllCharactersController>(true));
			Engine.SetSerialized(View, "brokenCC", Child(_space, "BrokenCC", false).gameObject);
			Engine.SetSerialized(View, "anomalyIndicatorUIGroup", BuildAnomalyIndicator(root));
			Engine.SetSerialized(View, "commandCenterOUT", Group("CommandCenterOut", root));
			// An empty array: this scene has no such elements. The same holds for the other empty
			// arrays set below.
			Engine.SetSerialized(View, "shownHiddenElements", new GameObject[0]);
			RectTransform glowing = Ui<RectTransform>("GlowingMessage", root);
			glowing.gameObject.AddComponent<Image>();
			glowing.gameObject.AddComponent<UIGraphicColorBlink>();
			Engine.SetSerialized(View, "glowingMessage", glowing);
			Engine.SetSerialized(Controller, "holoMaterialSwitchers", new MaterialSwitcher[0]);
			GameObject cameras = Child(_space, "Cameras").gameObject;
			Engine.SetSerialized(Controller, "cameras", cameras);
			// Setting a tag throws unless the project defines that tag. "UICam",
			// "CharactersCamera" and "MainCamera" must stay defined tags.
			Root.GetComponent<Canvas>().worldCamera = Child(cameras, "UICamera").gameObject.AddComponent<Camera>();
			// (the UI camera, which places the expedition's situations on screen)
			Root.GetComponent<Canvas>().worldCamera.tag = "UICam";
			// The overlay starts inactive.
			Engine.SetSerialized(Controller, "blockingOverlay", Hidden<RectTransform>("BlockingOverlay", root).gameObject);
			CinemaMode cinema = Ui<CinemaMode>("CinemaMode", root);
			Engine.SetSerialized(cinema, "cinemaAnimator", cinema.gameObject.AddComponent<Animator>());
			Engine.SetSerialized(Controller, "cinemaModeController", cinema);
			// (an item for each tutorial the game starts while the scene stands: the command center's controller's and its system
			// view's, the fight's, and the expedition's simulation's)
			TutorialTests.BuildTutorialPanel(root, TutorialKey.navigation_all, TutorialKey.navigation_legend, TutorialKey.navigation_alert, TutorialKey.seconddock,
				TutorialKey.refuel, TutorialKey.first_expedition, TutorialKey.starmap,
				TutorialKey.officer_deploy, TutorialKey.squadron_deploy, TutorialKey.weapon_deploy, TutorialKey.pause, TutorialKey.squadron_strong_against,
				TutorialKey.weapon_ready, TutorialKey.heat, TutorialKey.hull, TutorialKey.critical, TutorialKey.squadron_wrecked, TutorialKey.officer_fight_hurt,
				TutorialKey.officer_fight_death, TutorialKey.squadron_control_point, TutorialKey.squadron_undocking,
				TutorialKey.xpcommando, TutorialKey.xpartefact, TutorialKey.xpthreat, TutorialKey.xpretreat, TutorialKey.xpofficer_survival,
				TutorialKey.xpresource, TutorialKey.xpcommando_survival);

			UIGroupManager auxiliary = Group("AuxiliarySystems", root);
			AuxiliarySystemsListUI auxiliaryList = auxiliary.gameObject.AddComponent<AuxiliarySystemsListUI>();
			Engine.SetSerialized(auxiliaryList, "ccPosition", Ui<RectTransform>("AuxiliaryCCPosition", root));
			Engine.SetSerialized(auxiliaryList, "fightPosition", Ui<RectTransform>("AuxiliaryFightPosition", root));
			Engine.SetSerialized(View, "auxSystemsUI", auxiliary);
			Engine.SetSerialized(Controller, "auxiliarySystemsListUI", auxiliaryList);
			// (its state, until the controller shows the player's ship in it, an empty one as Unity fills the serialized field)
			StateUI = FightScene.StateUI(Root, "PlayerBattleshipStateUI", BattleshipState.CreateSavedPlayerBattleship(GameState.PlayerState.Battleship.BattleshipDef));
			Engine.SetSerialized(View, "playerBattleshipStateUI", StateUI);
			Engine.SetSerialized(Controller, "battleshipStateUI", StateUI);
			// One popup serves several owners: the view under both of its fields, the ship's state
			// panel, and the auxiliary systems' slots.
			UnitInfoPopupUI popup = Object.Instantiate(Resources.Load<UnitInfoPopupUI>("Prefabs/UnitInfoPopup"), root);
			Engine.SetSerialized(View, "unitInfoPopupUI", popup);
			Engine.SetSerialized(View, "unitInfoPopupUIMovable", popup);
			Engine.SetSerialized(StateUI, "unitInfoPopup", popup);
			AuxiliarySlots(auxiliaryList, popup);
			GameObject player = new GameObject("PlayerController");
			player.transform.SetParent(root);
			// The player controller's FSM is added to its object before the controller itself.
			player.AddComponent<PlayMakerFSM>().graphName = "PlayerController";
			Engine.SetSerialized(player.AddComponent<PlayerController>(), "PlayerBattleshipStateUi", StateUI);

			StarMapToggle = BuildStarMapToggle(root);
			Engine.SetSerialized(View, "toggleStarMap", StarMapToggle);
			Upgrade = BuildUpgrade(root);
			Engine.SetSerialized(View, "upgradeUI", Upgrade);
			// Order matters from here. BuildOfficers and BuildLights read Officers, set above.
			// BuildLights sets Ambiance and returns Lights, and BuildStellarSystem takes both. The
			// lights' reference camera is read from the stellar system, so it comes last.
			BuildOfficers(_space);
			Lights = BuildLights(_space);
			StarMap = BuildStarMap(root);
			// BuildSystemView reads Shop, set in Build, and View.UnitInfoPopupUI. The popup is set
			// on the view above, so this call must stay after it.
			SystemView = BuildSystemView(root);
			// Ambiance and Lights, both set by BuildLights, are the consumers of the system's
			// ambiance.
			Stellar = BuildStellarSystem(Ambiance, Lights);
			Stellar.transform.SetParent(root);
			BuildShuttle(Stellar);
			// The stellar system's root was created inactive. Activating it here wakes nothing
			// yet, because it now sits under the command center's root, which is still inactive.
			// Its shuttle stays inactive on its own.
			Stellar.gameObject.SetActive(true);
			Engine.SetSerialized(Controller, "stellarSystemController", Stellar);
			CanvasGroup reticle = Hidden<CanvasGroup>("IntersticeReticle", root);
			reticle.gameObject.AddComponent<Animator>();
			Engine.SetSerialized(Stellar, "intersticeReticle", reticle);
			// The stellar system's camera serves as the lights' reference for space, so the
			// stellar system must exist before this line.
			Engine.SetSerialized(Lights, "spaceReferenceCamera", Stellar.SystemCamera);
		}

		/// <summary>
		/// This makes a plain Transform, not a UI one, for objects outside the UI. SetParent keeps
		/// world placement here, and _active false leaves the object inactive.
		/// </summary>
		private static Transform Child(GameObject _parent, string _name, bool _active = true)
		{
			GameObject child = new GameObject(_name);
			child.SetActive(_active);
			child.transform.SetParent(_parent.transform);
			return child.transform;
		}

		// A UI group (UIGroupManager over its canvas group).
		internal static UIGroupManager Group(string _name, Transform _parent)
		{
			return Ui<CanvasGroup>(_name, _parent).gameObject.AddComponent<UIGroupManager>();
		}

		private static UIGroupManager BuildAnomalyIndicator(Transform _parent)
		{
			UIGroupManager group = Group("AnomalyIndicator", _parent);
			AnomalyIndicator indicator = Ui<AnomalyIndicator>("Indicator", group.transform);
			// Each string is both the name of a serialized field and the name of a child, so
			// renaming one means renaming the other.
			foreach (string image in new[] { "anomalyIndicator1", "anomalyIndicator2", "anomalyMainImage1", "anomalyMainImage2", "background" })
			{
				Engine.SetSerialized(indicator, image, Ui<Image>(image, indicator.transform));
			}
			Engine.SetSerialized(indicator, "everything", Ui<CanvasGroup>("Everything", indicator.transform));
			Engine.SetSerialized(indicator, "endPosition", Ui<RectTransform>("EndPosition", indicator.transform));
			Engine.SetSerialized(indicator, "signalAnomalyContainer", Ui<RectTransform>("Signal", indicator.transform).gameObject);
			Engine.SetSerialized(indicator, "signalAnomalyText", Ui<TextMeshProUGUI>("SignalText", indicator.transform));
			Engine.SetSerialized(indicator, "encounteredAnomalyContainer", Ui<RectTransform>("Encountered", indicator.transform).gameObject);
			TextMeshProUGUI encountered = Ui<TextMeshProUGUI>("EncounteredText", indicator.transform);
			// (coloured as the anomaly met once its scan ends)
			encountered.gameObject.AddComponent<Colorifier>();
			Engine.SetSerialized(indicator, "encounteredAnomalyText", encountered);
			return group;
		}

		// The star map's button of the top bar (its clicks toggle the star map and the system view, as the scene's listener does).
		private static ToggleStarMap BuildStarMapToggle(Transform _parent)
		{
			UIGroupManager group = Group("StarMapToggle", _parent);
			Button button = group.gameObject.AddComponent<Button>();
			ToggleStarMap toggle = group.gameObject.AddComponent<ToggleStarMap>();
			button.onClick.AddListener(toggle.OnStarmapButtonClick);
			Engine.SetSerialized(toggle, "border", Ui<Image>("Border", group.transform));
			Engine.SetSerialized(toggle, "StarMapIcon", Ui<Image>("StarMapIcon", group.transform).gameObject);
			Engine.SetSerialized(toggle, "CloseIcon", Ui<Image>("CloseIcon", group.transform).gameObject);
			Engine.SetSerialized(toggle, "buttonText", Ui<TextMeshProUGUI>("Text", group.transform));
			Image glow = Ui<Image>("Glow", group.transform);
			Engine.SetSerialized(toggle, "colorBlink", glow.gameObject.AddComponent<UIGraphicColorBlink>());
			return toggle;
		}

		// The battleship's upgrade panel: its upgrades' holders (one title each, the sub-systems' two), its info panel.
		private static UpgradeUI BuildUpgrade(Transform _parent)
		{
			UIGroupManager group = Group("UpgradeUI", _parent);
			// The panel starts fully transparent and stays hidden until it is shown.
			group.GetComponent<CanvasGroup>().alpha = 0f;
			UpgradeUI upgrade = group.gameObject.AddComponent<UpgradeUI>();
			Engine.SetSerialized(upgrade, "UpgradeItemPrefab", Resources.Load<UpgradeItemUI>("Prefabs/UpgradeItem"));
			Engine.SetSerialized(upgrade, "upgradeItemHolder", Ui<RectTransform>("Upgrades", group.transform));
			foreach (string holder in new[] { "squadronItemHolder", "weaponsItemHolder", "hullItemHolder", "subsystemsItemHolder" })
			{
				RectTransform items = Ui<RectTransform>(holder, group.transform);
				Ui<TextMeshProUGUI>("Title", items);
				Engine.SetSerialized(upgrade, holder, items);
			}
			// The holder is found by the name the loop gave it. The sub-systems' holder is the
			// only one that gets a subtitle besides its title.
			Ui<TextMeshProUGUI>("Subtitle", upgrade.transform.Find("subsystemsItemHolder"));
			UIGroupManager info = Group("UpgradeInfo", group.transform);
			Engine.SetSerialized(upgrade, "upgradeInfo", info);
			foreach (string text in new[] { "upgradeInfoText", "upgradeInfoCurrentLevelTitleText", "upgradeInfoCurrentLevelText", "upgradeInfoNextLevelTitleText",
				"upgradeInfoNextLevelText", "upgradeInfoNextLevelPriceText", "notEnoughScrap" })
			{
				Engine.SetSerialized(upgrade, text, Ui<TextMeshProUGUI>(text, info.transform));
			}
			Engine.SetSerialized(upgrade, "upgradeInfoNextLevel", Ui<CanvasGroup>("NextLevel", info.transform));
			Engine.SetSerialized(upgrade, "upgradeInfoNextLevelBorder", Ui<Image>("NextLevelBorder", info.transform).gameObject);
			Engine.SetSerialized(upgrade, "upgradeInfoNextLevelTitleBackground", Ui<Image>("NextLevelTitle", info.transform).gameObject.AddComponent<Colorifier>());
			return upgrade;
		}

		// The officers of the command center (one place for each), their dialog bubbles' holder.
		private void BuildOfficers(GameObject _space)
		{
			Engine.SetSerialized(Officers, "officerVizPrefab", Resources.Load<CommandCenterOfficerVizPrefab>("Prefabs/CommandCenterOfficerViz"));
			// There is one slot per officer of the roster, named "Slot0", "Slot1" and so on. A
			// roster count of zero leaves the array empty.
			Transform[] slots = new Transform[GameConfig.Configuration.OfficerConfiguration.OfficerRosterCount];
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i] = Child(Officers.gameObject, "Slot" + i);
			}
			Engine.SetSerialized(Officers, "officerSlots", slots);
			Engine.SetSerialized(Officers, "bubbleHolder", Ui<RectTransform>("Bubbles", Root.transform));
			Engine.SetSerialized(Officers, "dialogController", Dialog);
		}

		// The lights of space (StellarAmbianceManager: back light, sun light and flare, the sun's and planet's views) and of
		// the command center (CommandCenterLightsController), which the system's ambiance sets.
		private CommandCenterLightsController BuildLights(GameObject _space)
		{
			GameObject space = Child(_space, "SpaceLights").gameObject;
			Ambiance = space.AddComponent<StellarAmbianceManager>();
			Engine.SetSerialized(Ambiance, "backLight", Child(space, "BackLight").gameObject.AddComponent<Light>());
			Engine.SetSerialized(Ambiance, "sunLight", Child(space, "SunLight").gameObject.AddComponent<Light>());
			Engine.SetSerialized(Ambiance, "sunFlare", Child(space, "SunFlare").gameObject.AddComponent<LensFlare>());
			foreach (string stellar in new[] { "sun", "planet" })
			{
				Transform viz = Child(space, stellar);
				Child(viz.gameObject, "Renderer").gameObject.AddComponent<MeshRenderer>();
				Engine.SetSerialized(Ambiance, stellar, viz.gameObject.AddComponent<StellarObjectViz>());
			}
			// This reads back the lights controller that Build added to the 3D part; it does not
			// add a second one. BuildLights therefore only works on an object that Build made.
			CommandCenterLightsController lights = _space.GetComponent<CommandCenterLightsController>();
			Engine.SetSerialized(lights, "ambianceManager", Ambiance);
			Engine.SetSerialized(lights, "allCharactersController", Officers);
			Transform inside = Child(_space, "Lights");
			foreach (string light in new[] { "sunRimLight", "sunDiffuseLight", "interiorLight", "interiorLightForWall", "rightPodScreenLight", "wallInDiffuseLight", "centralPodLight" })
			{
				Engine.SetSerialized(lights, light, Child(inside.gameObject, light).gameObject.AddComponent<FakeLight>());
			}
			Engine.SetSerialized(lights, "otherPodLights", new FakeLight[0]);
			Camera characters = Child(_space, "CharactersCamera").gameObject.AddComponent<Camera>();
			characters.tag = "CharactersCamera";
			Engine.SetSerialized(lights, "charactersReferenceCamera", characters);
			Engine.SetSerialized(lights, "charactersRimGenerator", characters.gameObject.AddComponent<RimGenerator>());
			Engine.SetSerialized(lights, "uiImage", Ui<RawImage>("LightsUI", Root.transform));
			Engine.SetSerialized(lights, "glassBottomBorders", new SpriteRenderer[0]);
			Engine.SetSerialized(lights, "systemFailure", Hidden<CanvasGroup>("SystemFailure", Root.transform));
			return lights;
		}

		// The star map with its FSM: the graph's view (its systems', links' and systems' UI prefabs from the game's data), the
		// player's marker, the alert's counter, the hovered system's panel, its texts and the refuel panel.
		private static NavigationControllerBehaviour BuildStarMap(Transform _parent)
		{
			RectTransform map = Ui<RectTransform>("StarMap", _parent);
			map.gameObject.AddComponent<PlayMakerFSM>().graphName = "NavigationControllerBehaviour";
			NavigationControllerBehaviour starMap = map.gameObject.AddComponent<NavigationControllerBehaviour>();
			NavigationSystemHoverController hover = Group("HoverPanel", map).gameObject.AddComponent<NavigationSystemHoverController>();
			Engine.SetSerialized(hover, "poiDescriptions", new PoiDescriptionHover[0]);
			foreach (string text in new[] { "systemName", "alertLevelText", "alertLevelDescriptionText", "questInfoText" })
			{
				Engine.SetSerialized(hover, text, Ui<TextMeshProUGUI>(text, hover.transform));
			}
			foreach (string image in new[] { "alertLevelBackground", "alertLevelIcon", "windowBackground", "windowBorder" })
			{
				Engine.SetSerialized(hover, image, Ui<Image>(image, hover.transform));
			}
			foreach (string place in new[] { "systemDataHolder", "leftPostiion", "rightPosition" })
			{
				Engine.SetSerialized(hover, place, Ui<RectTransform>(place, hover.transform));
			}
			foreach (string part in new[] { "tooFar", "neonCost", "yourehere", "alertLevelHolder", "alertLevelWarning", "questInfo" })
			{
				Engine.SetSerialized(hover, part, Ui<RectTransform>(part, hover.transform).gameObject);
			}
			SystemSpecialsOnHoverPanel specials = Ui<SystemSpecialsOnHoverPanel>("Specials", hover.transform);
			Engine.SetSerialized(specials, "shipCounter", Ui<TextMeshProUGUI>("ShipCounter", specials.transform));
			foreach (string special in new[] { "danger", "anomaly", "trader" })
			{
				Engine.SetSerialized(specials, special, Ui<RectTransform>(special, specials.transform).gameObject);
			}
			Engine.SetSerialized(specials, "localizedText", Translated("Ships", specials.transform, "cs.navigation.systemHover.ships"));
			Engine.SetSerialized(hover, "specials", specials);
			Engine.SetSerialized(starMap, "hoverPanel", hover);
			Engine.SetSerialized(starMap, "starParticles", Child(map.gameObject, "StarParticles").gameObject.AddComponent<ParticleSystem>());
			Engine.SetSerialized(starMap, "bgNebulae", Child(map.gameObject, "Nebulae").gameObject.AddComponent<SpriteRenderer>());
			Engine.SetSerialized(starMap, "holobase", Ui<Image>("Holobase", map));
			Engine.SetSerialized(starMap, "graphCaptions", Ui<RectTransform>("Captions", map).gameObject);
			Engine.SetSerialized(starMap, "pictoExplanations", Ui<RectTransform>("Pictos", map));
			Engine.SetSerialized(starMap, "graphCanvas", Ui<CanvasGroup>("GraphCanvas", map));
			Engine.SetSerialized(starMap, "sectorName", Ui<TextMeshProUGUI>("SectorName", map));
			Engine.SetSerialized(starMap, "systemName", Ui<TextMeshProUGUI>("SystemName", map));
			Engine.SetSerialized(starMap, "refuelPanel", Hidden<CanvasGroup>("RefuelPanel", map));

			Transform stars = Child(map.gameObject, "GraphStars");
			Engine.SetSerialized(starMap, "graphStars", stars);
			stars.gameObject.AddComponent<GraphRotation>();
			NavigationGraphViz graph = Child(stars.gameObject, "Graph").gameObject.AddComponent<NavigationGraphViz>();
			Engine.SetSerialized(graph, "size", new Vector2(16f, 9f));
			Engine.SetSerialized(graph, "systemVizPrefab", Resources.Load<NavigationSystemViz>("Prefabs/NavigationSystemViz"));
			Engine.SetSerialized(graph, "linkVizPrefab", Resources.Load<NavigationSystemLinkViz>("Prefabs/NavigationSystemLinkViz"));
			Engine.SetSerialized(graph, "systemUIPrefab", Resources.Load<NavigationSystemUI>("Prefabs/NavigationSystemUI"));
			Engine.SetSerialized(graph, "systemUIParentTransform", Ui<RectTransform>("SystemsUI", map));
			Engine.SetSerialized(starMap, "graphViz", graph);
			NavigationPlayerControllerViz marker = Child(stars.gameObject, "Player").gameObject.AddComponent<NavigationPlayerControllerViz>();
			Engine.SetSerialized(marker, "circleSprite", Child(marker.gameObject, "Circle").gameObject.AddComponent<SpriteRenderer>());
			Transform arrow = Child(marker.gameObject, "ArrowHolder");
			Engine.SetSerialized(marker, "arrowHolder", arrow);
			Engine.SetSerialized(marker, "arrowSprite", Child(arrow.gameObject, "Arrow"));
			Engine.SetSerialized(starMap, "playerViz", marker);
			NavigationHostileCounter counter = Ui<NavigationHostileCounter>("HostileCounter", map);
			Engine.SetSerialized(counter, "globalTurnCounter", Ui<TextMeshProUGUI>("Turns", counter.transform));
			Engine.SetSerialized(counter, "turnCounterFeedback", Ui<CanvasGroup>("Feedback", counter.transform));
			foreach (string holder in new[] { "incomingHolder", "incomingHolderDescription", "thereHolder", "thereHolderDescription", "delayedHolder" })
			{
				Engine.SetSerialized(counter, holder, Group(holder, counter.transform));
			}
			Engine.SetSerialized(counter, "delayedIcon", Ui<Image>("DelayedIcon", counter.transform).gameObject);
			Engine.SetSerialized(counter, "delayedAmountText", Ui<TextMeshProUGUI>("DelayedAmount", counter.transform));
			Engine.SetSerialized(starMap, "navigationHostileCounter", counter);
			return starMap;
		}

		// The system view with its FSM: its panels (the point of interest's name and actions, the refuel panel, the navigation
		// between the system's points of interest with its map, the drop panel, the upgrade button), over the shop's screen.
		private SystemViewController BuildSystemView(Transform _parent)
		{
			UIGroupManager all = Group("SystemView", _parent);
			SystemViewController system = all.gameObject.AddComponent<SystemViewController>();
			// (hidden, the view turns off its backdrop only: its controller and its FSM, on its object, run on)
			Engine.SetSerialized(all, "optionalContentHolder", Ui<Image>("Backdrop", all.transform).gameObject);
			Engine.SetSerialized(system, "allUIGroup", all);
			Engine.SetSerialized(system, "shopUI", Shop);
			foreach (string group in new[] { "poiActionbuttons", "poiNavigationPanel" })
			{
				Engine.SetSerialized(system, group, Group(group, all.transform));
			}
			// the points' navigation panel's button, which lays out the system's points for the player to pick one
			GenericButton navigate = Ui<GenericButton>("NavigateButton", all.transform.Find("poiNavigationPanel"));
			// The Image gives the canvas's GraphicRaycaster something to hit on this button. The
			// other buttons built here get one for the same reason.
			navigate.gameObject.AddComponent<Image>();
			navigate.onClick.AddListener(system.NavigatePOIClickedCb);
			UIGroupManager upgrade = Group("upgradeButton", all.transform);
			upgrade.gameObject.AddComponent<Image>();
			upgrade.gameObject.AddComponent<GenericButton>().onClick.AddListener(system.OnUpgradeButtonClick);
			Engine.SetSerialized(system, "upgradeButton", upgrade);
			Engine.SetSerialized(system, "poiNavigationButtonsHolder", Group("PoiNavigationButtons", all.transform).transform);
			Engine.SetSerialized(system, "sectorName", Ui<TextMeshProUGUI>("SectorName", all.transform));
			Engine.SetSerialized(system, "systemName", Ui<TextMeshProUGUI>("SystemName", all.transform));
			ShopPreviewUI shop = Ui<ShopPreviewUI>("ShopPanel", all.transform);
			Engine.SetSerialized(shop, "shopTitle", Ui<TextMeshProUGUI>("Title", shop.transform));
			Engine.SetSerialized(shop, "shopDescription", Ui<TextMeshProUGUI>("Description", shop.transform));
			foreach (string icon in new[] { "shopArmyIcon", "shopMercenaryIcon", "shopShipyardIcon", "suspiciousWarning" })
			{
				Engine.SetSerialized(shop, icon, Ui<Image>(icon, shop.transform).gameObject);
			}
			Engine.SetSerialized(system, "shopPanel", shop);
			// the shop panel's button, which opens the shop's screen (its close button toggles it away: BuildShop)
			GenericButton enter = Ui<GenericButton>("ShopButton", shop.transform);
			enter.gameObject.AddComponent<Image>();
			enter.onClick.AddListener(system.OpenShopUI);
			RectTransform expedition = Ui<RectTransform>("ExpeditionPanel", all.transform);
			Engine.SetSerialized(system, "expeditionPanel", expedition);
			ExpeditionInfo expeditionInfo = Ui<ExpeditionInfo>("ExpeditionInfo", expedition);
			Engine.SetSerialized(expeditionInfo, "anomalyTypeText", Ui<TextMeshProUGUI>("AnomalyType", expeditionInfo.transform));
			Engine.SetSerialized(system, "expeditionInfo", expeditionInfo);
			// the expedition panel's button, which launches the point of interest's expedition
			GenericButton launch = Ui<GenericButton>("LaunchExpedition", expedition);
			launch.gameObject.AddComponent<Image>();
			launch.onClick.AddListener(system.StartOfficerSelectionClickCb);

			UIGroupManager poiGroup = Group("PoiInfo", all.transform);
			SystemPOIVis poi = poiGroup.gameObject.AddComponent<SystemPOIVis>();
			Engine.SetSerialized(poi, "uiGroupManager", poiGroup);
			foreach (string text in new[] { "poiNameText", "poiImperialNameText", "poiTypeText" })
			{
				Engine.SetSerialized(poi, text, Ui<TextMeshProUGUI>(text, poi.transform));
			}
			Engine.SetSerialized(poi, "anomalyPresence", Ui<Image>("Anomaly", poi.transform));
			Engine.SetSerialized(poi, "stationPresence", Ui<Image>("Station", poi.transform));
			Engine.SetSerialized(poi, "suspiciousPanel", Group("Suspicious", poi.transform));
			Engine.SetSerialized(poi, "hostilePanel", Group("Hostile", poi.transform));
			Engine.SetSerialized(system, "systemPOIViz", poi);

			UIGroupManager refuelGroup = Group("RefuelPanel", all.transform);
			RefuellingPanel refuel = refuelGroup.gameObject.AddComponent<RefuellingPanel>();
			Engine.SetSerialized(refuel, "uIGroupManager", refuelGroup);
			Engine.SetSerialized(refuel, "rechargeFuelInfo", Ui<TextMeshProUGUI>("Info", refuel.transform));
			GenericButton recharge = Ui<GenericButton>("RechargeButton", refuel.transform);
			recharge.gameObject.AddComponent<Image>();
			Engine.SetSerialized(refuel, "rechargeFuelButton", recharge);
			foreach (string gauge in new[] { "normalScavengeGauge", "upgradeScavengeGauge" })
			{
				NeonUnit unit = Ui<NeonUnit>(gauge, refuel.transform);
				Engine.SetSerialized(unit, "counter", Ui<TextMeshProUGUI>("Counter", unit.transform));
				Engine.SetSerialized(unit, "gauge", Ui<Image>("Gauge", unit.transform));
				// Each gauge has four step images, "Step0" to "Step3", in that order.
				Engine.SetSerialized(unit, "gaugeStep", new[] { Ui<Image>("Step0", unit.transform), Ui<Image>("Step1", unit.transform), Ui<Image>("Step2", unit.transform), Ui<Image>("Step3", unit.transform) });
				Engine.SetSerialized(refuel, gauge, unit);
			}
			Engine.SetSerialized(refuel, "alreadyDepletedOverlay", Ui<Image>("Depleted", refuel.transform));
			Engine.SetSerialized(system, "RefuelPanel", refuel);

			UIGroupManager dropGroup = Group("ItemSelectionPanel", all.transform);
			ItemSelectionPanel drop = dropGroup.gameObject.AddComponent<ItemSelectionPanel>();
			Engine.SetSerialized(drop, "uiGroupPanel", dropGroup);
			Engine.SetSerialized(drop, "titleText", Ui<TextMeshProUGUI>("Title", drop.transform));
			Engine.SetSerialized(drop, "infoText", Ui<TextMeshProUGUI>("Info", drop.transform));
			Engine.SetSerialized(drop, "warningMessage", Ui<TextMeshProUGUI>("Warning", drop.transform));
			Engine.SetSerialized(drop, "selectables", Ui<RectTransform>("Selectables", drop.transform));
			Engine.SetSerialized(drop, "infoPopup", View.UnitInfoPopupUI);
			Engine.SetSerialized(drop, "listButtonPrefab", Resources.Load<ListItemButtonUI>("Prefabs/ListItemButton"));
			Engine.SetSerialized(system, "itemSelectionPanel", drop);

			SystemViz map = Child(all.gameObject, "SystemMap").gameObject.AddComponent<SystemViz>();
			Engine.SetSerialized(map, "poiVizPrefab", Resources.Load<PlanetViz>("Prefabs/PlanetViz"));
			Engine.SetSerialized(map, "poiButtonPrefab", Resources.Load<SystemPOIButton>("Prefabs/SystemPOIButton"));
			Engine.SetSerialized(map, "elipsisVizPrefab", Resources.Load<LineRenderer>("Prefabs/SystemEllipsis"));
			Engine.SetSerialized(map, "planets", Child(map.gameObject, "Planets"));
			Engine.SetSerialized(map, "poiButtonContainer", Ui<RectTransform>("PoiButtons", all.transform));
			Engine.SetSerialized(map, "selectedIndicator", Child(map.gameObject, "Selected").gameObject);
			Engine.SetSerialized(map, "halo", Ui<Image>("Halo", all.transform));
			Engine.SetSerialized(map, "particles", Child(map.gameObject, "Particles").gameObject);
			RectTransform anomaly = Ui<RectTransform>("AnomalyInfo", all.transform);
			anomaly.gameObject.AddComponent<CanvasGroup>();
			Engine.SetSerialized(map, "anomalyInfo", anomaly);
			// A second PlanetViz from the same prefab, placed under the map, stands for the sun's
			// point.
			Engine.SetSerialized(map, "sunPoiViz", Object.Instantiate(Resources.Load<PlanetViz>("Prefabs/PlanetViz"), map.transform).gameObject);
			Engine.SetSerialized(system, "systemNavigationViz", map);
			// the debug tool's panel, off outside the debug configuration
			Engine.SetSerialized(system, "debugEventSelector", Hidden<DebugEventSelector>("DebugEventSelector", all.transform));

			// (its FSM on its object, to which its controller sends its events: SceneHolder.TriggerEvent)
			GameObject fsm = all.gameObject;
			fsm.AddComponent<PlayMakerFSM>().graphName = "SystemViewFsmListener";
			SystemViewFsmListener listener = fsm.AddComponent<SystemViewFsmListener>();
			Engine.SetSerialized(listener, "explorationControllerUI", system);
			// The drop panel is given the listener, which holds the system view's controller, not
			// the controller itself.
			Engine.SetSerialized(drop, "explorationController", listener);
			return system;
		}

		// The stellar system's shuttle, which its animator flies to the planet of an expedition (landing at its clip's end), with
		// its trail, its visual and its landing effect.
		private static void BuildShuttle(StellarSystemController _stellar)
		{
			GameObject shuttle = new GameObject("Shuttle");
			// The shuttle is inactive from the start, and nothing in this file activates it.
			shuttle.SetActive(false);
			shuttle.transform.SetParent(_stellar.transform);
			Animator animator = shuttle.AddComponent<Animator>();
			animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/Shuttle");
			Shuttle component = shuttle.AddComponent<Shuttle>();
			Engine.SetSerialized(component, "animator", animator);
			Engine.SetSerialized(component, "trail", shuttle.AddComponent<TrailRenderer>());
			Engine.SetSerialized(component, "shuttleVisual", Child(shuttle, "Visual").gameObject.AddComponent<MeshRenderer>());
			Engine.SetSerialized(component, "landingEffect", Child(shuttle, "LandingEffect", false).gameObject);
			Engine.SetSerialized(_stellar, "shuttle", component);
		}

		// The stellar system view of the CommandCenter scene: its system camera, the anchors its points of interest are laid on
		// around the sun, the holders of the sun, the planet and the point of interest's objects, and what its ambiance lights.
		public static StellarSystemController BuildStellarSystem(params AbstractStellarAmbianceConsumer[] _consumers)
		{
			GameObject root = new GameObject("StellarSystem");
			root.SetActive(false);
			StellarSystemController system = root.AddComponent<StellarSystemController>();
			GameObject camera = Child(root, "SystemCamera").gameObject;
			// Camera.main returns an enabled camera tagged "MainCamera", so this system camera
			// becomes Camera.main once its object is active.
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			Engine.SetSerialized(system, "systemCamera", camera.AddComponent<PerspectiveCameraFieldMaintainer>());
			Engine.SetSerialized(system, "spaceCameraPostProcessingController", camera.AddComponent<PostProcessingController>());
			SceneSwirl swirl = camera.AddComponent<SceneSwirl>();
			Engine.SetSerialized(swirl, "swirlShader", Shader.Find("SceneSwirl"));
			Engine.SetSerialized(system, "sceneSwirl", swirl);
			// the command center's cameras (its wall, its officers, its pods), whose fields of view open when it is shown again
			foreach (string wall in new[] { "wallCamera", "charaCamera", "podCamera" })
			{
				GameObject wallCamera = Child(root, wall).gameObject;
				wallCamera.AddComponent<Camera>();
				Engine.SetSerialized(system, wall, wallCamera.AddComponent<PerspectiveCameraFieldMaintainer>());
			}
			// The wall camera is found by the name the loop gave it. It is the only one of the
			// three that gets a post-processing controller.
			Engine.SetSerialized(system, "wallCameraPostProcessingController", system.transform.Find("wallCamera").gameObject.AddComponent<PostProcessingController>());
			Engine.SetSerialized(system, "particleInterstice", Child(root, "ParticleInterstice").gameObject.AddComponent<ParticleSystem>().gameObject);
			Engine.SetSerialized(system, "stellarAmbianceConsumers", new List<AbstractStellarAmbianceConsumer>(_consumers));
			Transform content = Child(root, "POIContent");
			Engine.SetSerialized(system, "poiContentHolderTransform", content);
			foreach (string holder in new[] { "poiMiddleGroundHolder", "poiMiddleGroundHolder2", "poiMiddlegroundMainAnchorTransform", "poiMiddlegroundSecondaryAnchorTransform",
				"planetMainAnchorTransform", "planetSecondaryAnchorTransform" })
			{
				Engine.SetSerialized(system, holder, Child(content.gameObject, holder));
			}
			// A public field, so it is set directly rather than through SetSerialized.
			system.poiBattleshipHolder = Child(content.gameObject, "poiBattleshipHolder");
			Transform planet = Child(content.gameObject, "PlanetHolder");
			Engine.SetSerialized(system, "planetHolderTransform", planet);
			Engine.SetSerialized(system, "planetTransform", Child(planet.gameObject, "Planet"));
			Engine.SetSerialized(system, "planetReplacementPrefabHolder", Child(planet.gameObject, "PlanetReplacement"));
			Engine.SetSerialized(system, "sunHolder", Child(root, "Sun"));
			Engine.SetSerialized(system, "sunReplacementPrefabHolder", Child(root, "SunReplacement"));
			Engine.SetSerialized(system, "sunCameraAnchorTransform", Child(root, "SunCameraAnchor"));
			// the camera's ways into the sun's and the planet's folders (which a chapter's end flies through), and their particles
			foreach (string place in new[] { "spaceCameraSunFolderOpeningPosition", "spaceCameraIntoSunFolderPosition", "spaceCameraPlanetFolderOpeningPosition",
				"spaceCameraIntoPlanetFolderPosition" })
			{
				Engine.SetSerialized(system, place, Child(root, place));
			}
			Engine.SetSerialized(system, "particleFolder", Child(root, "ParticleFolder", false).gameObject);
			// the anchors' layout: a grid of angles around the sun, at distances between the two bounds
			Engine.SetSerialized(system, "anchorAngleDistance", 10f);
			Engine.SetSerialized(system, "maxAngle", 90f);
			Engine.SetSerialized(system, "verticalIndexDispersion", 1);
			Engine.SetSerialized(system, "horizontalMinIndexDistance", 1);
			Engine.SetSerialized(system, "minPoiSunDistance", 1000f);
			Engine.SetSerialized(system, "maxPoiSunDistance", 2000f);
			return system;
		}

		private static T Hidden<T>(string _name, Transform _parent) where T : Component
		{
			// The object is inactive from its creation, so its component does not wake until
			// something activates it.
			GameObject hidden = new GameObject(_name);
			hidden.SetActive(false);
			hidden.AddComponent<RectTransform>();
			// Passing false keeps the new object's local position, rotation and scale rather than
			// its world ones.
			hidden.transform.SetParent(_parent, false);
			return hidden.AddComponent<T>();
		}

		// The dialog's controller with the narrator's view (the speaker the events' dialogs name), the choices' holder, the
		// custom triggers' controller, and the full-screen overlay whose clicks go on with the dialog (ClickDialogThrough).
		private DialogChoiceController BuildDialog(Transform _parent)
		{
			RectTransform holder = Ui<RectTransform>("Dialogs", _parent);
			DialogClick = Ui<DialogClickListener>("DialogClickOverlay", holder);
			// The overlay needs a Graphic. The canvas's GraphicRaycaster only hits Graphic
			// components, so without this Image no pointer click would reach the listener.
			Engine.SetSerialized(DialogClick, "fullScreenOverlay", DialogClick.gameObject.AddComponent<Image>());
			DialogView narrator = Ui<DialogView>("Narrator", holder);
			// The narrator is the view for the default speaker key.
			Engine.SetSerialized(narrator, "key", DialogController.DEFAULT_SPEAKER_KEY);
			DialogText = Ui<TextMeshProUGUI>("Text", narrator.transform);
			Choices = Ui<RectTransform>("Choices", holder);
			Choices.gameObject.AddComponent<VerticalLayoutGroup>();
			DialogChoiceController dialog = holder.gameObject.AddComponent<DialogChoiceController>();
			Engine.SetSerialized(dialog, "views", new List<DialogView>());
			Engine.SetSerialized(dialog, "defaultView", narrator);
			Engine.SetSerialized(dialog, "choiceViewsContainer", Choices);
			Engine.SetSerialized(dialog, "customTriggerController", holder.gameObject.AddComponent<CustomTriggerController>());
			Engine.SetSerialized(DialogClick, "dialogController", dialog);
			return dialog;
		}

		// The player clicks on the star map the first system linked to the current one (of those the premises' tutorial does
		// not hide); returns it.
		public NavigationSystem ClickALinkedSystem()
		{
			NavigationSystem destination = GameState.PlayerState.CurrentSystem.ConnectedSystems.Find(_system => !_system.HiddenForTuto);
			NavigationSystemViz system = System.Array.Find(StarMap.GetComponentsInChildren<NavigationSystemViz>(true), _viz => _viz.SystemModel == destination);
			EventSystem.current.Click(system.gameObject);
			return destination;
		}

		// The player clicks the system on the star map.
		public void ClickSystem(NavigationSystem _system)
		{
			EventSystem.current.Click(System.Array.Find(StarMap.GetComponentsInChildren<NavigationSystemViz>(true), _viz => _viz.SystemModel == _system).gameObject);
		}

		// The point of interest's event played as the player plays it until the system view awaits their action: its dialog
		// clicked on, its first choice that can be picked clicked, its outcome acknowledged.
		public bool PlayEvent()
		{
			return RunUntil(() =>
			{
				// The choice is looked up again at each step. Choices whose canvas group is not
				// interactable are skipped, and the result is null when none is left.
				DialogChoiceView choice = Choices.GetComponentsInChildren<DialogChoiceView>().FirstOrDefault(_choice => _choice.GetComponent<CanvasGroup>().interactable);
				// Only one click is made per step, in this priority: a waiting dialog before the
				// choices, and the choices before a shown outcome.
				if (Dialog.WaitingForUser)
				{
					EventSystem.current.Click(DialogClick.gameObject);
				}
				else if (choice != null)
				{
					EventSystem.current.Click(choice.gameObject);
				}
				else if (Outcome.State == UIGroupManagerState.shown)
				{
					EventSystem.current.Click(OutcomeContinue.gameObject);
				}
				// This succeeds once the system view's FSM is in "AwaitingAction". PlayEvent
				// returns false if that state is not reached within RunUntil's bound.
				return SystemView.explorationControllerBehaviour.CurrentStateStr == "AwaitingAction";
			}, 3000);
		}

		// The player clicks the dialog through, each entry once it waits for them, until _until holds.
		public bool ClickDialogThrough(System.Func<bool> _until)
		{
			return RunUntil(() =>
			{
				if (Dialog.WaitingForUser)
				{
					EventSystem.current.Click(DialogClick.gameObject);
				}
				// The condition is checked after the click of the same step.
				return _until();
			}, 3000);
		}

		// What the command center does with a dialog's outcome (CommandCenterController.DisplayDialogOutcome): the outcome
		// screen shows it, and once the player acknowledges it the dialog goes on, unless it brought a fight.
		public void ShowDialogOutcomes()
		{
			// Each call adds one more handler. Call this once per scene, or each outcome is shown
			// and acknowledged once per call.
			Dialog.OnOutcomeGenerated += _outcome =>
			{
				// The local is declared null first so that the lambda can name itself in order to
				// unsubscribe. C# does not let a local be read inside its own initializer.
				UnityEngine.Events.UnityAction<OutcomeResult> acknowledged = null;
				acknowledged = _result =>
				{
					// The handler unsubscribes on its first call, so each outcome continues the
					// dialog at most once.
					Outcome.OnOutcomeAcknowledged -= acknowledged;
					if (!_result.HasGeneratedFight)
					{
						Dialog.Continue();
					}
				};
				Outcome.OnOutcomeAcknowledged += acknowledged;
				// A fight outcome opens the screen in the pre-fight context and any other outcome
				// in the event context. The dialog goes on only after a non-fight outcome.
				Outcome.Init(_outcome, _outcome.HasGeneratedFight ? OutcomeContext.PrepareToFight : OutcomeContext.EventOutcome);
			};
		}

		private static UIGroupManager BuildResources(Transform _parent)
		{
			UIGroupManager group = Ui<UIGroupManager>("ResourcesUI", _parent);
			ResourcesUI resources = group.gameObject.AddComponent<ResourcesUI>();
			foreach (string resource in new[] { "fuelUI", "scrapUI", "commandosUI" })
			{
				ResourceElementUI element = Ui<ResourceElementUI>(resource, group.transform);
				Engine.SetSerialized(element, "countText", Ui<TextMeshProUGUI>("Count", element.transform));
				Engine.SetSerialized(element, "background", Ui<Image>("Background", element.transform));
				Engine.SetSerialized(element, "icon", Ui<Image>("Icon", element.transform));
				Engine.SetSerialized(resources, resource, element);
			}
			Engine.SetSerialized(resources, "temporaryUIElementsHolder", Ui<RectTransform>("Feedbacks", group.transform));
			return group;
		}

		// The outcome screen: its panel's texts, its summary panels (resources and objects) and its continue button.
		private static OutcomeResultUI BuildOutcome(Transform _parent, out GenericButton _continue)
		{
			OutcomeResultUI outcome = Ui<OutcomeResultUI>("OutcomeResultUI", _parent);
			// What the screen turns off when hidden is its backdrop: its panel is only faded, so that it is filled while hidden.
			Engine.SetSerialized(outcome, "optionalContentHolder", Ui<Image>("Backdrop", outcome.transform).gameObject);
			RectTransform panel = Ui<RectTransform>("Panel", outcome.transform);
			foreach (string text in new[] { "outcomePanelTitle", "outcomeHeaderTitle", "outcomeHeaderContentText" })
			{
				Engine.SetSerialized(outcome, text, Ui<TextMeshProUGUI>(text, panel));
			}
			Engine.SetSerialized(outcome, "panelBackgroundImage", Ui<Image>("Background", panel));
			RectTransform summary = Ui<RectTransform>("Summary", panel);
			Engine.SetSerialized(outcome, "outcomeSummaryPanel", summary);
			Engine.SetSerialized(outcome, "outcomeSummaryPanelBackground", Ui<Image>("SummaryBackground", panel).gameObject);
			// Each prefab is loaded once and shared by the three summary panels.
			OutcomeItemUI resourcePrefab = Resources.Load<OutcomeItemUI>("Prefabs/OutcomeResourceItem");
			OutcomeItemUI objectPrefab = Resources.Load<OutcomeItemUI>("Prefabs/OutcomeObjectItem");
			foreach (string kind in new[] { "positive", "warning", "negative" })
			{
				// This yields "positiveOutcomesHolder", "warningOutcomesHolder" and
				// "negativeOutcomesHolder", the names of both the children and the screen's
				// fields.
				RectTransform holder = Ui<RectTransform>(kind + "OutcomesHolder", summary);
				Engine.SetSerialized(outcome, kind + "OutcomesHolder", holder);
				OutcomeSummaryPanelUI summaryPanel = Ui<OutcomeSummaryPanelUI>("Panel", holder);
				Engine.SetSerialized(summaryPanel, "resourcesItemsHolder", Ui<RectTransform>("Resources", summaryPanel.transform));
				Engine.SetSerialized(summaryPanel, "objectsItemsHolder", Ui<RectTransform>("Objects", summaryPanel.transform));
				Engine.SetSerialized(summaryPanel, "resourceItemPrefab", resourcePrefab);
				Engine.SetSerialized(summaryPanel, "objectItemPrefab", objectPrefab);
				Engine.SetSerialized(outcome, kind + "OutcomePanel", summaryPanel);
			}
			// the fight's modifiers, listed before a fight
			FightModifierListUI modifiers = Ui<FightModifierListUI>("FightModifiers", panel);
			Engine.SetSerialized(modifiers, "itemHolder", Ui<RectTransform>("Items", modifiers.transform));
			Engine.SetSerialized(modifiers, "fightModifierItemUIPrefab", Resources.Load<FightModifierItemUI>("Prefabs/FightModifierItem"));
			Engine.SetSerialized(outcome, "fightModifierListUI", modifiers);
			_continue = Ui<GenericButton>("ContinueButton", panel);
			_continue.gameObject.AddComponent<Image>();
			_continue.onClick.AddListener(outcome.OnContinueButtonClickedCb);
			return outcome;
		}

		// The shop's screen, hidden until a shop is entered: its preview (title, description, the shop kinds' icons), the
		// buy and sell panels with their item holders, the force-sell panel, and the buttons.
		private static ShopUI BuildShop(Transform _parent, out ShopPreviewUI _preview)
		{
			ShopUI shop = Ui<ShopUI>("ShopUI", _parent);
			shop.gameObject.AddComponent<UIGroupManager>();
			// The screen starts fully transparent and stays hidden until a shop is entered.
			shop.GetComponent<CanvasGroup>().alpha = 0f;
			Engine.SetSerialized(shop, "shopItemPrefab", Resources.Load<ShopItemUI>("Prefabs/ShopItem"));
			// One prefab serves all three kinds of shop item.
			Engine.SetSerialized(shop, "repairHealShopItemPrefab", Resources.Load<ShopItemUI>("Prefabs/ShopItem"));
			Engine.SetSerialized(shop, "sellShopItemPrefab", Resources.Load<ShopItemUI>("Prefabs/ShopItem"));
			RectTransform container = Ui<RectTransform>("ShopContainer", shop.transform);
			Engine.SetSerialized(shop, "shopContainer", container);

			_preview = Ui<ShopPreviewUI>("Preview", container);
			Engine.SetSerialized(_preview, "shopTitle", Ui<TextMeshProUGUI>("Title", _preview.transform));
			Engine.SetSerialized(_preview, "shopDescription", Ui<TextMeshProUGUI>("Description", _preview.transform));
			foreach (string icon in new[] { "shopArmyIcon", "shopMercenaryIcon", "shopShipyardIcon", "suspiciousWarning" })
			{
				Engine.SetSerialized(_preview, icon, Ui<Image>(icon, _preview.transform).gameObject);
				// There are two sets of icons: one in the preview and one on the container, each
				// its own Image.
				Engine.SetSerialized(shop, icon, Ui<Image>(icon, container).gameObject);
			}
			Engine.SetSerialized(shop, "shopPreview", _preview);

			CanvasGroup buy = Ui<CanvasGroup>("BuyPanel", container);
			Engine.SetSerialized(shop, "buyElements", new[] { buy });
			CanvasGroup sell = Ui<CanvasGroup>("SellPanel", container);
			Engine.SetSerialized(shop, "sellElements", new[] { sell });
			Transform buyable = Ui<RectTransform>("Buyable", buy.transform);
			Engine.SetSerialized(shop, "buyableHolder", buyable);
			foreach (string holder in new[] { "ressourcesItemHolder", "squadronItemHolder", "weaponsItemHolder", "officerItemHolder",
				"healItemHolder", "auxSystemsItemHolder", "hullItemHolder" })
			{
				Engine.SetSerialized(shop, holder, Ui<RectTransform>(holder, buyable));
			}
			RectTransform repair = Ui<RectTransform>("repairItemHolder", buyable);
			Engine.SetSerialized(shop, "repairItemHolder", repair);
			Engine.SetSerialized(shop, "repairItemHolderList", Ui<RectTransform>("List", repair));
			Engine.SetSerialized(shop, "repairItemHolderEmpty", Ui<RectTransform>("Empty", repair).gameObject);
			Engine.SetSerialized(shop, "healItemHolderEmpty", Ui<RectTransform>("HealEmpty", buyable).gameObject);
			Engine.SetSerialized(shop, "repairCount", Ui<TextMeshProUGUI>("RepairCount", repair));
			Engine.SetSerialized(shop, "healCount", Ui<TextMeshProUGUI>("HealCount", buyable));
			foreach (string holder in new[] { "squadronSellItemHolder", "weaponsSellItemHolder", "officerSellItemHolder", "auxSystemsSellItemHolder" })
			{
				// Each sell list: its title, with its overflow warning, over its items' holder.
				RectTransform list = Ui<RectTransform>(holder + "List", sell.transform);
				Engine.SetSerialized(shop, holder, Ui<RectTransform>(holder, list));
				Image title = Ui<Image>("Title", list);
				Ui<RectTransform>("Warning", title.transform);
				// The auxiliary systems' title goes into a field named
				// "auxSystemsSellItemHolderBackground". Every other list uses its holder's name
				// plus "TitleBackground".
				Engine.SetSerialized(shop, holder == "auxSystemsSellItemHolder" ? "auxSystemsSellItemHolderBackground" : holder + "TitleBackground", title);
			}

			Toggle buyToggle = Ui<Toggle>("BuyToggle", container);
			buyToggle.onValueChanged.AddListener(shop.OpenBuyingPanel);
			Engine.SetSerialized(shop, "buyButton", buyToggle);
			Toggle sellToggle = Ui<Toggle>("SellToggle", container);
			sellToggle.onValueChanged.AddListener(shop.OpenSellingPanel);
			Engine.SetSerialized(shop, "sellButton", sellToggle);
			CanvasGroup warning = Ui<CanvasGroup>("WarningMessage", container);
			Engine.SetSerialized(shop, "warningMessage", warning);
			Engine.SetSerialized(shop, "warningMessageText", Ui<TextMeshProUGUI>("Text", warning.transform));
			// (the close button toggles the screen away: its hiding calls back whoever opened it, SystemViewController)
			GenericButton close = Ui<GenericButton>("CloseButton", container);
			close.onClick.AddListener(shop.Toggle);
			Engine.SetSerialized(shop, "closeShopButton", close);
			// The panel describing the hovered item: the units' info panels (hidden) and the resources' plain one.
			UIGroupManager info = Ui<UIGroupManager>("ItemInfo", shop.transform);
			Engine.SetSerialized(shop, "itemInfo", info);
			// The officers' panel as the unit popup holds it, the squadrons' one with its parts.
			OfficerInfoUI officerInfo = Object.Instantiate(Resources.Load<UnitInfoPopupUI>("Prefabs/UnitInfoPopup").GetComponentInChildren<OfficerInfoUI>(true), info.transform);
			officerInfo.gameObject.SetActive(false);
			Engine.SetSerialized(shop, "officerInfoUI", officerInfo);
			SquadronInfoUI squadronInfo = Object.Instantiate(Resources.Load<SquadronInfoUI>("Prefabs/SquadronInfo"), info.transform);
			squadronInfo.gameObject.SetActive(false);
			Engine.SetSerialized(shop, "squadronInfoUI", squadronInfo);
			Engine.SetSerialized(shop, "weaponInfoUI", Hidden<WeaponInfoUI>("WeaponInfo", info.transform));
			Engine.SetSerialized(shop, "auxiliarySystemInfoUI", Hidden<AuxiliarySystemInfoUI>("AuxiliarySystemInfo", info.transform));
			RectTransform defaultInfo = Ui<RectTransform>("DefaultInfo", info.transform);
			Engine.SetSerialized(shop, "defaultInfoUI", defaultInfo.gameObject);
			Engine.SetSerialized(shop, "defaultInfoUITitle", Ui<TextMeshProUGUI>("Title", defaultInfo));
			Engine.SetSerialized(shop, "defaultInfoUIDescription", Ui<TextMeshProUGUI>("Description", defaultInfo));
			RectTransform forceSell = Ui<RectTransform>("ForceSellPanel", container);
			Engine.SetSerialized(shop, "forceSellPanel", forceSell.gameObject);
			Engine.SetSerialized(shop, "forceSellPanelText", Ui<TextMeshProUGUI>("Text", forceSell));
			return shop;
		}
	}
}
