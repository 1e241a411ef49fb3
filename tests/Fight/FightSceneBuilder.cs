using CryingSuns.Battleships;
using CryingSuns.Fight;
using CryingSuns.Fight.AI;
using CryingSuns.PlayerStatus;
using CryingSuns.Rendering;
using CryingSuns.Tests.Content;
using CryingSuns.Tools;
using CryingSuns.Tests.NewGame;
using CryingSuns.Space;
using CryingSuns.UI;
using CryingSuns.UITools;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Tests.Fight
{
	// The CommandCenter scene's stellar system view (the part FightController's Awake reads: the system camera, the anchors of
	// the points of interest, the sun's and planet's holders) and the Fight scene's objects as the scene holds them
	// (FightController with its FSM over the battlefield UI, the player's controller, the AI, the hex grid, the battleships'
	// anchors and state panels), then the fight set up from the run's current fight descriptor in the steps of the game's
	// FightBuilder.SetupNewFight and FightController's states. By default FightController's FSM is not driven (it rests in
	// Hidden). With the command center's scene, it starts in its Fight state, whose entry (BattlefieldUI.ShowUIElements) and
	// the Victory state after it (ShowVictoryDialog, then the way back to exploration) read the command center's controller
	// and views. Its FightSetup state (which runs FightBuilder.SetupNewFight and draws the fight's outcome), Showing state
	// (the cameras' move to the battlefield) and Tutorial state (which needs a TutorialController) are not run.
	internal sealed class FightScene
	{
		public FightController Controller { get; private set; }
		public CommandCenterScene CommandCenter { get; private set; }
		public PlayerController Player { get; private set; }
		public AIController Ai { get; private set; }
		public BattlefieldUI BattlefieldUI { get; private set; }
		public BattleshipTopViz PlayerViz { get; private set; }
		public BattleshipTopViz EnemyViz { get; private set; }
		public BattleshipStateForFight PlayerShip => Battlefield.Instance.PlayerBattleship;
		public BattleshipStateForFight EnemyShip => Battlefield.Instance.EnemyBattleship;

		// _views: the battlefield UI follows the battlefield (BattlefieldUI.InitBeforeFightBuilt, as FightBuilder.SetupNewFight
		// does): the squadrons', projectiles' and feedbacks' views, and its hooks on the fight's end, which stop the AI, then
		// read the point of interest's event for the end music; on a victory they first hide the command center's views, not
		// built here.
		// _commandCenter: the command center's scene is built too, with the parts the fight's states read, and FightController's
		// FSM starts in its Fight state (its setup, showing and tutorial states are the steps done here), from which the end of
		// the fight leads it on.
		public static FightScene Build(bool _views = true, bool _commandCenter = false)
		{
			FightScene scene = new FightScene();
			BuildStellarSystem();
			if (_commandCenter)
			{
				scene.CommandCenter = BuildCommandCenter();
			}
			GameObject root = new GameObject("Fight");
			root.SetActive(false);
			PlayMakerFSM fsm = root.AddComponent<PlayMakerFSM>();
			fsm.graphName = "FightController";
			if (_commandCenter)
			{
				fsm.Fsm.StartState = "Fight";
			}
			FightController controller = scene.Controller = root.AddComponent<FightController>();
			FightBuilder builder = root.AddComponent<FightBuilder>();
			Engine.SetSerialized(controller, "fightBuilder", builder);
			Engine.SetSerialized(controller, "cameraAngleViewPosition", Child(root, "CameraAngleView"));
			GameObject light = Child(root, "DirectionalLight").gameObject;
			FightDirectionalLightSetup lightSetup = light.AddComponent<FightDirectionalLightSetup>();
			Engine.SetSerialized(lightSetup, "directionalLight", light.AddComponent<FakeLight>());
			Engine.SetSerialized(controller, "directionalLightSetup", lightSetup);

			GameObject player = new GameObject("PlayerController");
			player.transform.SetParent(root.transform);
			player.AddComponent<PlayMakerFSM>().graphName = "PlayerController";
			scene.Player = player.AddComponent<PlayerController>();

			GameObject ai = new GameObject("AIController");
			ai.transform.SetParent(root.transform);
			ai.AddComponent<PlayMakerFSM>().graphName = "AIController";
			scene.Ai = ai.AddComponent<AIController>();

			GameObject battlefield = new GameObject("Battlefield");
			battlefield.transform.SetParent(root.transform);
			scene.BattlefieldUI = battlefield.AddComponent<BattlefieldUI>();
			Engine.SetSerialized(scene.BattlefieldUI, "aiController", scene.Ai);
			Engine.SetSerialized(scene.BattlefieldUI, "hcoHolder", Child(battlefield, "Hcos"));
			RectTransform canvas = Scenes.Ui<RectTransform>("Canvas", battlefield.transform);
			Engine.SetSerialized(scene.BattlefieldUI, "hcoUIHolder", Scenes.Ui<RectTransform>("HcoUIs", canvas));
			Engine.SetSerialized(scene.BattlefieldUI, "hcoUIHudHolder", Scenes.Ui<RectTransform>("HcoHuds", canvas));
			Engine.SetSerialized(scene.BattlefieldUI, "notificationHolder", Scenes.Ui<RectTransform>("Notifications", canvas));
			Transform appearing = Resources.Load<Transform>("Prefabs/SquadronAppearingEffect");
			Engine.SetSerialized(scene.BattlefieldUI, "hcoPlayerAppearingEffectPrefab", appearing);
			Engine.SetSerialized(scene.BattlefieldUI, "hcoEnemyAppearingEffectPrefab", appearing);
			Engine.SetSerialized(scene.BattlefieldUI, "enemyUnitInfoPopupUI", Object.Instantiate(Resources.Load<UnitInfoPopupUI>("Prefabs/UnitInfoPopup"), battlefield.transform));
			UnitInfoPopupUI playerPopup = Object.Instantiate(Resources.Load<UnitInfoPopupUI>("Prefabs/UnitInfoPopup"), root.transform);
			playerPopup.name = "PlayerUnitInfoPopup";
			Engine.SetSerialized(scene.BattlefieldUI, "playerUnitInfoPopupUI", playerPopup);
			FightSpeedController speed = Group("FightSpeed", canvas).gameObject.AddComponent<FightSpeedController>();
			foreach (string image in new[] { "pauseImage", "playImage", "fastForwardImage" })
			{
				Engine.SetSerialized(speed, image, Scenes.Ui<Image>(image, speed.transform));
			}
			Engine.SetSerialized(scene.BattlefieldUI, "fightSpeedController", speed);
			Engine.SetSerialized(builder, "battlefieldUI", scene.BattlefieldUI);
			Engine.SetSerialized(builder, "aiController", scene.Ai);
			GameObject criticalWarning = Child(battlefield, "VictoryCriticalWarning").gameObject;
			criticalWarning.AddComponent<CanvasGroup>();
			Engine.SetSerialized(scene.BattlefieldUI, "victoryCriticalWarning", criticalWarning.AddComponent<UIGroupManager>());
			GameObject grid = new GameObject("HexGrid");
			grid.transform.SetParent(root.transform);
			HexGridUI gridUI = grid.AddComponent<HexGridUI>();
			Engine.SetSerialized(gridUI, "nbCellH", FightDefinition.GRID_WIDTH);
			Engine.SetSerialized(gridUI, "nbCellV", FightDefinition.GRID_HEIGHT);
			Engine.SetSerialized(gridUI, "halfCellSize", 1f);
			Engine.SetSerialized(gridUI, "cellPrefab", Resources.Load<GameObject>("Prefabs/HexCellUI"));
			Engine.SetSerialized(gridUI, "cellUis", new List<HexCellUI>());
			root.SetActive(true);
			Transform playerAnchor = Child(root, "PlayerAnchor");
			Transform enemyAnchor = Child(root, "EnemyAnchor");
			Engine.SetSerialized(builder, "playerVisualAnchor", playerAnchor);
			Engine.SetSerialized(builder, "enemyVisualAnchor", enemyAnchor);

			// CommandCenterController.SetFightMode, then the FightSetup state (FightController.SetupNewFight).
			GameState.SetCurrentScene(SceneName.Fight);
			Battlefield.CreateInstance();
			gridUI.AttachTo(Battlefield.Instance.HexGrid);
			if (_views)
			{
				scene.BattlefieldUI.InitBeforeFightBuilt();
			}
			FightDescriptor descriptor = GameState.PlayerState.CurrentFightDescriptor;
			Battlefield.Instance.randomizer = descriptor.FightRandomizer.CreateChild(0);
			Battlefield.Instance.randomizerForAi = descriptor.FightRandomizer.CreateChild(1);

			BattleshipStateForFight playerShip = new BattleshipStateForFight(GameState.PlayerState.Battleship);
			scene.PlayerViz = builder.playerBattleshipTopViz = Visual(playerAnchor, GameState.PlayerState.Battleship.BattleshipDef.FirstAvailableCosmetic, playerShip);
			Battlefield.Instance.BattleshipCreated(playerShip);
			playerShip.shouldSetDockReady = descriptor.PlayerIsReady;

			BattleshipState enemyState = BattleshipState.CreateFromDefinition(descriptor.EnemyBattleshipDefinition, Team.enemy, Battlefield.Instance.randomizer);
			BattleshipStateForFight enemyShip = new BattleshipStateForFight(enemyState);
			scene.EnemyViz = builder.enemyBattleshipTopViz = Visual(enemyAnchor, descriptor.EnemyCosmetics, enemyShip);
			Battlefield.Instance.BattleshipCreated(enemyShip);
			scene.Ai.SetConfigId(descriptor.FightDefinition.AiConfiguration.Id);
			enemyShip.shouldSetDockReady = descriptor.EnemyIsReady;

			Battlefield.Instance.CreateSquadrons(descriptor.FightDefinition.playerSquadronsAtStart, playerShip);
			Battlefield.Instance.CreateSquadrons(descriptor.FightDefinition.enemySquadronsAtStart, enemyShip);
			descriptor.BattlegroundDefinition.SetupPatternItems(Battlefield.Instance);
			descriptor.BattlegroundDefinition.SetupRandomItems(Battlefield.Instance);
			scene.Ai.Init();
			scene.Ai.MakeMultipleActionChoices(descriptor.FightDefinition.enemySquadronsAtStart.Count + enemyShip.SquadronDocks.Count + enemyShip.WeaponDocks.Count + 3);
			scene.BattlefieldUI.InitAfterFightBuilt();
			GameState.CurrentRunState.SavePreFightState();

			// The grid shown (FightController.OnHexGridUIShownCb: the ships' state panels set for the fight), then the Fight state
			// (FightController.OnFightEntered), which the FSM enters itself when it starts there.
			scene.Player.Init();
			BattleshipStateUI playerUI = _commandCenter ? scene.CommandCenter.View.PlayerBattleshipStateUI : StateUI(root, "PlayerBattleshipStateUI", playerShip.BattleshipState);
			BattleshipStateUI enemyUI = StateUI(root, "EnemyBattleshipStateUI", enemyShip.BattleshipState);
			Engine.SetSerialized(builder, "playerBattleshipStateUI", playerUI);
			Engine.SetSerialized(builder, "enemyBattleshipStateUI", enemyUI);
			Engine.SetSerialized(scene.BattlefieldUI, "enemyStateUI", enemyUI);
			playerUI.InitForFight(Child(root, "PlayerOfficersGabarit").gameObject.AddComponent<HexGabaritUI>());
			enemyUI.InitForFight(Child(root, "EnemyOfficersGabarit").gameObject.AddComponent<HexGabaritUI>());
			playerShip.InitForFight();
			enemyShip.InitForFight();
			if (!_commandCenter)
			{
				scene.Player.InitPlayerControllerForFight(null, null, null, null);
				Battlefield.ChangeState(Battlefield.FightState.InProgress);
			}
			Battlefield.SetNormalSpeed();
			return scene;
		}

		// The stellar system view of the CommandCenter scene: its system camera, the anchors its points of interest are laid on
		// around the sun, and the holders of the sun, the planet and the point of interest's objects.
		private static void BuildStellarSystem()
		{
			GameObject root = new GameObject("StellarSystem");
			root.SetActive(false);
			StellarSystemController system = root.AddComponent<StellarSystemController>();
			GameObject camera = Child(root, "SystemCamera").gameObject;
			camera.AddComponent<Camera>();
			Engine.SetSerialized(system, "systemCamera", camera.AddComponent<PerspectiveCameraFieldMaintainer>());
			Engine.SetSerialized(system, "spaceCameraPostProcessingController", camera.AddComponent<PostProcessingController>());
			// the command center's cameras (its wall, its officers, its pods), whose fields of view open when it is shown again
			foreach (string wall in new[] { "wallCamera", "charaCamera", "podCamera" })
			{
				GameObject wallCamera = Child(root, wall).gameObject;
				wallCamera.AddComponent<Camera>();
				Engine.SetSerialized(system, wall, wallCamera.AddComponent<PerspectiveCameraFieldMaintainer>());
			}
			Engine.SetSerialized(system, "particleInterstice", Child(root, "ParticleInterstice").gameObject);
			Engine.SetSerialized(system, "stellarAmbianceConsumers", new List<AbstractStellarAmbianceConsumer>());
			Transform content = Child(root, "POIContent");
			Engine.SetSerialized(system, "poiContentHolderTransform", content);
			foreach (string holder in new[] { "poiMiddleGroundHolder", "poiMiddleGroundHolder2", "poiMiddlegroundMainAnchorTransform", "poiMiddlegroundSecondaryAnchorTransform",
				"planetMainAnchorTransform", "planetSecondaryAnchorTransform" })
			{
				Engine.SetSerialized(system, holder, Child(content.gameObject, holder));
			}
			system.poiBattleshipHolder = Child(content.gameObject, "poiBattleshipHolder");
			Transform planet = Child(content.gameObject, "PlanetHolder");
			Engine.SetSerialized(system, "planetHolderTransform", planet);
			Engine.SetSerialized(system, "planetTransform", Child(planet.gameObject, "Planet"));
			Engine.SetSerialized(system, "planetReplacementPrefabHolder", Child(planet.gameObject, "PlanetReplacement"));
			Engine.SetSerialized(system, "sunHolder", Child(root, "Sun"));
			Engine.SetSerialized(system, "sunReplacementPrefabHolder", Child(root, "SunReplacement"));
			Engine.SetSerialized(system, "sunCameraAnchorTransform", Child(root, "SunCameraAnchor"));
			// the anchors' layout: a grid of angles around the sun, at distances between the two bounds
			Engine.SetSerialized(system, "anchorAngleDistance", 10f);
			Engine.SetSerialized(system, "maxAngle", 90f);
			Engine.SetSerialized(system, "verticalIndexDispersion", 1);
			Engine.SetSerialized(system, "horizontalMinIndexDistance", 1);
			Engine.SetSerialized(system, "minPoiSunDistance", 1000f);
			Engine.SetSerialized(system, "maxPoiSunDistance", 2000f);
			root.SetActive(true);
		}

		private static Transform Child(GameObject _parent, string _name)
		{
			GameObject child = new GameObject(_name);
			child.transform.SetParent(_parent.transform);
			return child.transform;
		}

		// A UI group (UIGroupManager over its canvas group).
		private static UIGroupManager Group(string _name, Transform _parent)
		{
			return Scenes.Ui<CanvasGroup>(_name, _parent).gameObject.AddComponent<UIGroupManager>();
		}

		// A ship's state panel (BattleshipStateUI), which steps its ship's state each frame; only the ship it shows and its
		// recovery counters and its candidate panels are bound, and its squadrons' dock group, empty (its docks, rooms and life
		// bars are not built).
		private static BattleshipStateUI StateUI(GameObject _parent, string _name, BattleshipState _state)
		{
			GameObject go = new GameObject(_name);
			go.SetActive(false);
			go.transform.SetParent(_parent.transform);
			go.AddComponent<CanvasGroup>();
			go.AddComponent<UIGroupManager>();
			BattleshipStateUI ui = go.AddComponent<BattleshipStateUI>();
			Engine.SetSerialized(ui, "squadronsDockUIGroup", Child(go, "SquadronDocks").gameObject.AddComponent<DockUIGroup>());
			Engine.SetSerialized(ui, "battleshipState", _state);
			Engine.SetSerialized(ui, "weaponCriticalRecoveryText", Child(go, "WeaponRecovery").gameObject.AddComponent<TextMeshProUGUI>());
			Engine.SetSerialized(ui, "squadronCriticalRecoveryText", Child(go, "SquadronRecovery").gameObject.AddComponent<TextMeshProUGUI>());
			foreach (string panel in new[] { "officerCandidatesPanelUI", "weaponCandidatesPanelUI", "squadronCandidatesPanelUI" })
			{
				Engine.SetSerialized(ui, panel, Child(go, panel).gameObject.AddComponent<DeployableCandidatesPanelUI>());
			}
			Engine.SetSerialized(ui, "hullCriticalRecoveryTexts", new List<TMP_Text> { Child(go, "HullRecovery").gameObject.AddComponent<TextMeshProUGUI>() });
			go.SetActive(true);
			return ui;
		}

		// The command center's scene (tests/Content) with the parts the fight's states read: the auxiliary systems' list with
		// its command center and fight places, the player's state panel, the unit info popup, the command center's outer UI,
		// the star map's button and the overlay that blocks the player while the views change (left asleep: nothing of these
		// goes through their start), and the cinema mode, off.
		private static CommandCenterScene BuildCommandCenter()
		{
			CommandCenterScene scene = CommandCenterScene.Build();
			Transform root = scene.Root.transform;
			UIGroupManager auxiliary = Group("AuxiliarySystems", root);
			AuxiliarySystemsListUI auxiliaryList = auxiliary.gameObject.AddComponent<AuxiliarySystemsListUI>();
			Engine.SetSerialized(auxiliaryList, "auxiliarySystemsUI", new AuxiliarySystemUI[0]);
			Engine.SetSerialized(auxiliaryList, "ccPosition", Scenes.Ui<RectTransform>("AuxiliaryCCPosition", root));
			Engine.SetSerialized(auxiliaryList, "fightPosition", Scenes.Ui<RectTransform>("AuxiliaryFightPosition", root));
			Engine.SetSerialized(scene.View, "auxSystemsUI", auxiliary);
			Engine.SetSerialized(scene.Controller, "auxiliarySystemsListUI", auxiliaryList);
			BattleshipStateUI stateUI = StateUI(scene.Root, "PlayerBattleshipStateUI", GameState.PlayerState.Battleship);
			Engine.SetSerialized(scene.View, "playerBattleshipStateUI", stateUI);
			Engine.SetSerialized(scene.Controller, "battleshipStateUI", stateUI);
			Engine.SetSerialized(scene.View, "unitInfoPopupUI", Object.Instantiate(Resources.Load<UnitInfoPopupUI>("Prefabs/UnitInfoPopup"), root));
			Engine.SetSerialized(scene.View, "commandCenterOUT", Group("CommandCenterOut", root));
			Engine.SetSerialized(scene.View, "shownHiddenElements", new GameObject[0]);
			Group("StarMapToggle", root).gameObject.AddComponent<ToggleStarMap>().enabled = false;
			GameObject overlay = Scenes.Ui<RectTransform>("BlockingOverlay", root).gameObject;
			overlay.SetActive(false);
			Engine.SetSerialized(scene.Controller, "blockingOverlay", overlay);
			CinemaMode cinema = Scenes.Ui<CinemaMode>("CinemaMode", root);
			cinema.enabled = false;
			Engine.SetSerialized(scene.Controller, "cinemaModeController", cinema);
			return scene;
		}

		// FightBuilder.BuildBattleShipVisual: the cosmetic's ship prefab under the side's anchor.
		private static BattleshipTopViz Visual(Transform _anchor, BattleshipCosmeticsDefinition _cosmetic, BattleshipStateForFight _ship)
		{
			BattleshipTopViz visual = Object.Instantiate(_cosmetic.ShipPrefab3D, _anchor);
			visual.Init(_ship.BattleshipState, _cosmetic);
			return visual;
		}
	}
}
