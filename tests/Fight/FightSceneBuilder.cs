using CryingSuns.Battleships;
using CryingSuns.Fight;
using CryingSuns.Fight.AI;
using CryingSuns.PlayerStatus;
using CryingSuns.UITools;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace CryingSuns.Tests.Fight
{
	// The Fight scene's objects as the scene holds them (the player's controller, the AI, the battlefield UI, the hex grid,
	// the battleships' anchors and state panels), then the fight set up from the run's current fight descriptor in the steps
	// of the game's FightBuilder.SetupNewFight and FightController's states. Not built: FightController itself, whose Awake
	// needs the command center's stellar system view (cameras, sun, anchors), so the squadrons' and projectiles' vizzes that
	// BattlefieldUI places through it, and the command center's views.
	internal sealed class FightScene
	{
		public PlayerController Player { get; private set; }
		public AIController Ai { get; private set; }
		public BattlefieldUI BattlefieldUI { get; private set; }
		public BattleshipTopViz PlayerViz { get; private set; }
		public BattleshipTopViz EnemyViz { get; private set; }
		public BattleshipStateForFight PlayerShip => Battlefield.Instance.PlayerBattleship;
		public BattleshipStateForFight EnemyShip => Battlefield.Instance.EnemyBattleship;

		public static FightScene Build()
		{
			FightScene scene = new FightScene();
			GameObject root = new GameObject("Fight");
			root.SetActive(false);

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
