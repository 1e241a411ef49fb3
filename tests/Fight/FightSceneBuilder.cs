using CryingSuns.Battleships;
using CryingSuns.Fight;
using CryingSuns.Fight.AI;
using CryingSuns.PlayerStatus;
using CryingSuns.Rendering;
using CryingSuns.Tests.NewGame;
using CryingSuns.Space;
using CryingSuns.UI;
using CryingSuns.UITools;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace CryingSuns.Tests.Fight
{
	// The CommandCenter scene's stellar system view (the part FightController's Awake reads: the system camera, the anchors of
	// the points of interest, the sun's and planet's holders) and the Fight scene's objects as the scene holds them
	// (FightController with its FSM over the battlefield UI, the player's controller, the AI, the hex grid, the battleships'
	// anchors and state panels), then the fight set up from the run's current fight descriptor in the steps of the game's
	// FightBuilder.SetupNewFight and FightController's states. FightController's FSM is not driven (it rests in Hidden): its
	// FightSetup state runs FightBuilder.SetupNewFight, and its Fight state (BattlefieldUI.ShowUIElements), like its Victory
	// state (ShowVictoryDialog), reads the CommandCenter scene's controllers and views (CommandCenterController with its
	// dialog controller, officers, outcome panel; CommandCenterView; the navigation map), which are not built.
	internal sealed class FightScene
	{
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
		public static FightScene Build(bool _views = true)
		{
			FightScene scene = new FightScene();
			BuildStellarSystem();
			GameObject root = new GameObject("Fight");
			root.SetActive(false);
			root.AddComponent<PlayMakerFSM>().graphName = "FightController";
			FightController controller = root.AddComponent<FightController>();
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
			Object.Instantiate(Resources.Load<UnitInfoPopupUI>("Prefabs/UnitInfoPopup"), root.transform).name = "PlayerUnitInfoPopup";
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
			scene.PlayerViz = Visual(playerAnchor, GameState.PlayerState.Battleship.BattleshipDef.FirstAvailableCosmetic, playerShip);
			Battlefield.Instance.BattleshipCreated(playerShip);
			playerShip.shouldSetDockReady = descriptor.PlayerIsReady;

			BattleshipState enemyState = BattleshipState.CreateFromDefinition(descriptor.EnemyBattleshipDefinition, Team.enemy, Battlefield.Instance.randomizer);
			BattleshipStateForFight enemyShip = new BattleshipStateForFight(enemyState);
			scene.EnemyViz = Visual(enemyAnchor, descriptor.EnemyCosmetics, enemyShip);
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

			// The grid shown (FightController.OnHexGridUIShownCb), then the Fight state (FightController.OnFightEntered).
			scene.Player.Init();
			StateUI(root, "PlayerBattleshipStateUI", playerShip.BattleshipState);
			StateUI(root, "EnemyBattleshipStateUI", enemyShip.BattleshipState);
			playerShip.InitForFight();
			enemyShip.InitForFight();
			scene.Player.InitPlayerControllerForFight(null, null, null, null);
			Battlefield.ChangeState(Battlefield.FightState.InProgress);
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

		// A ship's state panel (BattleshipStateUI), which steps its ship's state each frame; only the ship it shows and its
		// recovery counters and its candidate panels are bound (its docks, rooms and life bars are not built).
		private static void StateUI(GameObject _parent, string _name, BattleshipState _state)
		{
			GameObject go = new GameObject(_name);
			go.SetActive(false);
			go.transform.SetParent(_parent.transform);
			BattleshipStateUI ui = go.AddComponent<BattleshipStateUI>();
			Engine.SetSerialized(ui, "battleshipState", _state);
			Engine.SetSerialized(ui, "weaponCriticalRecoveryText", Child(go, "WeaponRecovery").gameObject.AddComponent<TextMeshProUGUI>());
			Engine.SetSerialized(ui, "squadronCriticalRecoveryText", Child(go, "SquadronRecovery").gameObject.AddComponent<TextMeshProUGUI>());
			foreach (string panel in new[] { "officerCandidatesPanelUI", "weaponCandidatesPanelUI", "squadronCandidatesPanelUI" })
			{
				Engine.SetSerialized(ui, panel, Child(go, panel).gameObject.AddComponent<DeployableCandidatesPanelUI>());
			}
			Engine.SetSerialized(ui, "hullCriticalRecoveryTexts", new List<TMP_Text> { Child(go, "HullRecovery").gameObject.AddComponent<TextMeshProUGUI>() });
			go.SetActive(true);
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
