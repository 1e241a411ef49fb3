using CryingSuns.Battleships;
using CryingSuns.Expedition;
using CryingSuns.Fight;
using CryingSuns.Fight.AI;
using CryingSuns.PlayerStatus;
using CryingSuns.Rendering;
using CryingSuns.Tests.Content;
using CryingSuns.Tests.Internationalization;
using CryingSuns.Tools;
using CryingSuns.Tutorial;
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
	// anchors). With the command center's scene, the fight then runs through FightController's FSM from its first state: the
	// command center's call shows it, its FightSetup state runs FightController.SetupNewFight (FightBuilder.SetupNewFight, the
	// reward's draw), its Showing state moves the cameras and fills the state panels, its Tutorial state passes the fight's
	// tutorials, and its Fight state starts the fight. Without it, the FSM is not driven (it rests in Hidden) and the fight is
	// set up here in the steps of FightBuilder.SetupNewFight and of those states.
	internal sealed class FightScene
	{
		public FightController Controller { get; private set; }
		public FightBuilder Builder { get; private set; }
		public FightSpeedController Speed { get; private set; }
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
		// _commandCenter: the command center's scene is built too, with the parts the fight's states read, and each fight runs
		// through FightController's FSM from its first state once shown (Show: the fight is set up when the FSM runs).
		public static FightScene Build(bool _views = true, bool _commandCenter = false)
		{
			FightScene scene = new FightScene();
			// The stellar system is built first: FightController's Awake reads its camera and
			// anchors.
			StellarSystemController stellar = CommandCenterScene.BuildStellarSystem();
			// its fade to black, which a lost fight goes through (CommandCenterView.FadingImageEffect finds it)
			stellar.GetComponentInChildren<Camera>(true).gameObject.AddComponent<FadingImageEffects>();
			stellar.gameObject.SetActive(true);
			if (_commandCenter)
			{
				scene.CommandCenter = BuildCommandCenter();
			}
			// null: the scene makes its own player controller, under its root.
			GameObject root = scene.BuildObjects(null);
			FightBuilder builder = scene.Builder;
			HexGridUI gridUI = root.GetComponentInChildren<HexGridUI>();
			Transform playerAnchor = root.transform.Find("PlayerAnchor");
			Transform enemyAnchor = root.transform.Find("EnemyAnchor");
			// With the command center, the build stops before the battlefield exists. The FSM's
			// FightSetup state makes it once Show is called.
			if (_commandCenter)
			{
				// the fight's state panels and views that FightBuilder.SetupNewFight and the Showing state read; the fight starts
				// on the command center's call (Show)
				BuildFightPanels(root, builder, scene);
				// the player's controller set on the player's ship, as the command center's view does on its start (left unstarted)
				scene.Player.Init();
				return scene;
			}

			// CommandCenterController.SetFightMode, then the FightSetup state (FightController.SetupNewFight).
			GameState.SetCurrentScene(SceneName.Fight);
			Battlefield.CreateInstance();
			gridUI.AttachTo(Battlefield.Instance.HexGrid);
			if (_views)
			{
				scene.BattlefieldUI.InitBeforeFightBuilt();
			}
			FightDescriptor descriptor = GameState.PlayerState.CurrentFightDescriptor;
			// Two children of the fight's randomizer, 0 for the battlefield and 1 for the AI, so
			// the AI's draws and the battlefield's run apart.
			Battlefield.Instance.randomizer = descriptor.FightRandomizer.CreateChild(0);
			Battlefield.Instance.randomizerForAi = descriptor.FightRandomizer.CreateChild(1);

			// The player's ship is wrapped for the fight and its visual made before the
			// battlefield is told of it.
			BattleshipStateForFight playerShip = new BattleshipStateForFight(GameState.PlayerState.Battleship);
			scene.PlayerViz = builder.playerBattleshipTopViz = Visual(playerAnchor, GameState.PlayerState.Battleship.BattleshipDef.FirstAvailableCosmetic, playerShip);
			Battlefield.Instance.BattleshipCreated(playerShip);
			// A ship not ready starts with its docks undeployed.
			playerShip.shouldSetDockReady = descriptor.PlayerIsReady;

			// The enemy's ship is drawn from the battlefield's randomizer, set just above.
			BattleshipState enemyState = BattleshipState.CreateFromDefinition(descriptor.EnemyBattleshipDefinition, Team.enemy, Battlefield.Instance.randomizer);
			BattleshipStateForFight enemyShip = new BattleshipStateForFight(enemyState);
			scene.EnemyViz = builder.enemyBattleshipTopViz = Visual(enemyAnchor, descriptor.EnemyCosmetics, enemyShip);
			Battlefield.Instance.BattleshipCreated(enemyShip);
			// The AI's configuration is set before its Init below.
			scene.Ai.SetConfigId(descriptor.FightDefinition.AiConfiguration.Id);
			enemyShip.shouldSetDockReady = descriptor.EnemyIsReady;

			Battlefield.Instance.CreateSquadrons(descriptor.FightDefinition.playerSquadronsAtStart, playerShip);
			Battlefield.Instance.CreateSquadrons(descriptor.FightDefinition.enemySquadronsAtStart, enemyShip);
			// The battleground's pattern items are laid before its random ones.
			descriptor.BattlegroundDefinition.SetupPatternItems(Battlefield.Instance);
			descriptor.BattlegroundDefinition.SetupRandomItems(Battlefield.Instance);
			scene.Ai.Init();
			// The AI's first choices: one per squadron at start and per enemy squadron or weapon
			// dock, plus 3. With 2 squadrons, 2 squadron docks and 3 weapon docks, that is 10.
			scene.Ai.MakeMultipleActionChoices(descriptor.FightDefinition.enemySquadronsAtStart.Count + enemyShip.SquadronDocks.Count + enemyShip.WeaponDocks.Count + 3);
			scene.BattlefieldUI.InitAfterFightBuilt();
			// Saved once the fight is built, before the panels are set.
			GameState.CurrentRunState.SavePreFightState();

			// The grid shown (FightController.OnHexGridUIShownCb: the ships' state panels set for the fight), then the Fight state
			// (FightController.OnFightEntered), which the FSM enters itself when it starts there.
			scene.Player.Init();
			BattleshipStateUI playerUI = _commandCenter ? scene.CommandCenter.View.PlayerBattleshipStateUI : StateUI(root, "PlayerBattleshipStateUI", playerShip.BattleshipState);
			BattleshipStateUI enemyUI = StateUI(root, "EnemyBattleshipStateUI", enemyShip.BattleshipState, false);
			Engine.SetSerialized(builder, "playerBattleshipStateUI", playerUI);
			Engine.SetSerialized(builder, "enemyBattleshipStateUI", enemyUI);
			Engine.SetSerialized(scene.BattlefieldUI, "enemyStateUI", enemyUI);
			// Each panel is given its side's officers' gabarit.
			playerUI.InitForFight(Child(root, "PlayerOfficersGabarit").gameObject.AddComponent<HexGabaritUI>());
			enemyUI.InitForFight(Child(root, "EnemyOfficersGabarit").gameObject.AddComponent<HexGabaritUI>());
			// The ships are set for the fight once their panels are.
			playerShip.InitForFight();
			enemyShip.InitForFight();
			if (!_commandCenter)
			{
				scene.Player.InitPlayerControllerForFight(null, null, null, null);
				Battlefield.ChangeState(Battlefield.FightState.InProgress);
			}
			// The fight starts at normal speed.
			Battlefield.SetNormalSpeed();
			return scene;
		}

		// The Fight scene's objects loaded with the whole CommandCenter scene when the root FSM loads it (CommandCenterScene.Register),
		// where the command center finds them (CommandCenterView.FightController), with the command center's player controller:
		// Current. The command center's controllers then start, show and hide each fight.
		public static FightScene Current { get; private set; }

		public static void Register()
		{
			CommandCenterScene.Register();
			string name = SceneName.CommandCenter.ToString();
			// The command center's builder is kept and run first, so its root and player
			// controller exist when the fight's objects are added.
			System.Action<UnityEngine.SceneManagement.Scene> commandCenter = Engine.SceneBuilders[name];
			Engine.SceneBuilders[name] = _scene =>
			{
				commandCenter(_scene);
				FightScene scene = Current = new FightScene { CommandCenter = CommandCenterScene.Current };
				// The command center's player controller, found even inactive, is shared with the
				// fight.
				BuildFightPanels(scene.BuildObjects(scene.CommandCenter.Root.GetComponentInChildren<PlayerController>(true)), scene.Builder, scene);
			};
		}

		// The Fight scene's objects: FightController with its FSM over the fight's builder, the light, the AI, the battlefield UI
		// with its canvas, the fight's speed and the hex grid; the player's controller given, or its own.
		private GameObject BuildObjects(PlayerController _player)
		{
			GameObject root = new GameObject("Fight");
			// The root stays inactive while its components are added and their fields set, and is
			// activated once they are.
			root.SetActive(false);
			PlayMakerFSM fsm = root.AddComponent<PlayMakerFSM>();
			fsm.graphName = "FightController";
			FightController controller = Controller = root.AddComponent<FightController>();
			FightBuilder builder = Builder = root.AddComponent<FightBuilder>();
			Engine.SetSerialized(controller, "fightBuilder", builder);
			Engine.SetSerialized(controller, "cameraAngleViewPosition", Child(root, "CameraAngleView"));
			GameObject light = Child(root, "DirectionalLight").gameObject;
			FightDirectionalLightSetup lightSetup = light.AddComponent<FightDirectionalLightSetup>();
			Engine.SetSerialized(lightSetup, "directionalLight", light.AddComponent<FakeLight>());
			Engine.SetSerialized(controller, "directionalLightSetup", lightSetup);

			// Without a given controller, one of its own is made, with its FSM graph, under the
			// root.
			if (_player == null)
			{
				GameObject player = new GameObject("PlayerController");
				player.transform.SetParent(root.transform);
				player.AddComponent<PlayMakerFSM>().graphName = "PlayerController";
				_player = player.AddComponent<PlayerController>();
			}
			Player = _player;

			GameObject ai = new GameObject("AIController");
			ai.transform.SetParent(root.transform);
			ai.AddComponent<PlayMakerFSM>().graphName = "AIController";
			Ai = ai.AddComponent<AIController>();

			GameObject battlefield = new GameObject("Battlefield");
			battlefield.transform.SetParent(root.transform);
			BattlefieldUI = battlefield.AddComponent<BattlefieldUI>();
			Engine.SetSerialized(BattlefieldUI, "aiController", Ai);
			Engine.SetSerialized(BattlefieldUI, "hcoHolder", Child(battlefield, "Hcos"));
			RectTransform canvas = Scenes.Ui<RectTransform>("Canvas", battlefield.transform);
			Engine.SetSerialized(BattlefieldUI, "hcoUIHolder", Scenes.Ui<RectTransform>("HcoUIs", canvas));
			Engine.SetSerialized(BattlefieldUI, "hcoUIHudHolder", Scenes.Ui<RectTransform>("HcoHuds", canvas));
			Engine.SetSerialized(BattlefieldUI, "notificationHolder", Scenes.Ui<RectTransform>("Notifications", canvas));
			// One appearing effect serves both sides.
			Transform appearing = Resources.Load<Transform>("Prefabs/SquadronAppearingEffect");
			Engine.SetSerialized(BattlefieldUI, "hcoPlayerAppearingEffectPrefab", appearing);
			Engine.SetSerialized(BattlefieldUI, "hcoEnemyAppearingEffectPrefab", appearing);
			// The enemy's popup goes under the battlefield; the player's goes under the root and
			// is renamed so the two are told apart.
			Engine.SetSerialized(BattlefieldUI, "enemyUnitInfoPopupUI", Object.Instantiate(Resources.Load<UnitInfoPopupUI>("Prefabs/UnitInfoPopup"), battlefield.transform));
			UnitInfoPopupUI playerPopup = Object.Instantiate(Resources.Load<UnitInfoPopupUI>("Prefabs/UnitInfoPopup"), root.transform);
			playerPopup.name = "PlayerUnitInfoPopup";
			Engine.SetSerialized(BattlefieldUI, "playerUnitInfoPopupUI", playerPopup);
			FightSpeedController speed = Speed = Group("FightSpeed", canvas).gameObject.AddComponent<FightSpeedController>();
			foreach (string image in new[] { "pauseImage", "playImage", "fastForwardImage" })
			{
				Engine.SetSerialized(speed, image, Scenes.Ui<Image>(image, speed.transform));
			}
			Engine.SetSerialized(BattlefieldUI, "fightSpeedController", speed);
			Engine.SetSerialized(builder, "battlefieldUI", BattlefieldUI);
			Engine.SetSerialized(builder, "aiController", Ai);
			GameObject criticalWarning = Child(battlefield, "VictoryCriticalWarning").gameObject;
			// The canvas group comes first: the UIGroupManager works over it.
			criticalWarning.AddComponent<CanvasGroup>();
			Engine.SetSerialized(BattlefieldUI, "victoryCriticalWarning", criticalWarning.AddComponent<UIGroupManager>());
			GameObject grid = new GameObject("HexGrid");
			grid.transform.SetParent(root.transform);
			HexGridUI gridUI = grid.AddComponent<HexGridUI>();
			// The grid is as wide and high as a fight's definition, with each half cell 1 unit.
			Engine.SetSerialized(gridUI, "nbCellH", FightDefinition.GRID_WIDTH);
			Engine.SetSerialized(gridUI, "nbCellV", FightDefinition.GRID_HEIGHT);
			Engine.SetSerialized(gridUI, "halfCellSize", 1f);
			Engine.SetSerialized(gridUI, "cellPrefab", Resources.Load<GameObject>("Prefabs/HexCellUI"));
			// The grid starts with an empty list of cell views.
			Engine.SetSerialized(gridUI, "cellUis", new List<HexCellUI>());
			root.SetActive(true);
			// The anchors are added after activation; Build finds them by name under the root.
			Engine.SetSerialized(builder, "playerVisualAnchor", Child(root, "PlayerAnchor"));
			Engine.SetSerialized(builder, "enemyVisualAnchor", Child(root, "EnemyAnchor"));
			return root;
		}

		// The Fight scene's parts that FightBuilder.SetupNewFight and the Showing state read: the ships' critical effects' UIs,
		// the enemy's auxiliary systems' list, the environment's, the boss's power's and the reinforcements' views, the enemy's
		// full state panel and the officers' gabarits.
		private static void BuildFightPanels(GameObject _root, FightBuilder _builder, FightScene _scene)
		{
			CriticalUIManager playerCriticals = Criticals(_root, "PlayerCriticals");
			CriticalUIManager enemyCriticals = Criticals(_root, "EnemyCriticals");
			Engine.SetSerialized(_builder, "criticalUIManager", playerCriticals);
			Engine.SetSerialized(_builder, "enemyCriticalUIManager", enemyCriticals);
			// shown with the fight only, hidden until then as the controller hides them on its start
			Engine.SetSerialized(_scene.Controller, "fightOnlyItems", new List<GameObject> { playerCriticals.gameObject, enemyCriticals.gameObject });
			Child(_root, "Raycaster").gameObject.AddComponent<Raycaster>();
			AuxiliarySystemsListUI auxiliary = Child(_root, "EnemyAuxiliarySystems").gameObject.AddComponent<AuxiliarySystemsListUI>();
			// its slots: as many as a battleship holds by default (BattleshipDefinition's maxAuxiliarySystemCount)
			AuxiliarySystemUI[] slots = new AuxiliarySystemUI[2];
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i] = Scenes.Ui<Image>("Slot" + i, auxiliary.transform).gameObject.AddComponent<AuxiliarySystemUI>();
				Engine.SetSerialized(slots[i], "icon", Scenes.Ui<Image>("Icon", slots[i].transform));
				Engine.SetSerialized(slots[i], "number", Scenes.Ui<RectTransform>("Number", slots[i].transform).gameObject);
			}
			Engine.SetSerialized(auxiliary, "auxiliarySystemsUI", slots);
			Engine.SetSerialized(_builder, "enemyAuxiliarySystemsListUI", auxiliary);
			Engine.SetSerialized(_builder, "environmentViz", Child(_root, "Environment").gameObject.AddComponent<EnvironmentViz>());
			GameObject boss = Child(_root, "BossSuperPower").gameObject;
			// Inactive while its content is set, then shown again; the reinforcements' view below
			// is built the same way.
			boss.SetActive(false);
			BossSuperPowerViz bossViz = boss.AddComponent<BossSuperPowerViz>();
			Engine.SetSerialized(bossViz, "content", Child(boss, "Content").gameObject);
			boss.SetActive(true);
			Engine.SetSerialized(_builder, "bossSuperPowerViz", bossViz);
			GameObject reinforcements = Child(_root, "Reinforcements").gameObject;
			reinforcements.SetActive(false);
			SquadronReinforcementViz reinforcementsViz = reinforcements.AddComponent<SquadronReinforcementViz>();
			Engine.SetSerialized(reinforcementsViz, "allContent", Group("Content", reinforcements.transform));
			reinforcements.SetActive(true);
			Engine.SetSerialized(_builder, "squadronReinforcementViz", reinforcementsViz);
			Engine.SetSerialized(_builder, "officerPlayerGabaritUI", Child(_root, "PlayerOfficersGabarit").gameObject.AddComponent<HexGabaritUI>());
			Engine.SetSerialized(_builder, "officerEnemyGabaritUI", Child(_root, "EnemyOfficersGabarit").gameObject.AddComponent<HexGabaritUI>());
			// the enemy's panel, until the fight's ship is shown in it, holds a bare state, as Unity fills the panel's serialized
			// state with an empty one (the panel steps it each frame and unbinds it on its Init)
			BattleshipState empty = BattleshipState.CreateSavedPlayerBattleship(GameState.PlayerState.Battleship.BattleshipDef);
			BattleshipStateUI enemyUI = StateUI(_root, "EnemyBattleshipStateUI", empty, false);
			Engine.SetSerialized(_builder, "enemyBattleshipStateUI", enemyUI);
			Engine.SetSerialized(_scene.BattlefieldUI, "enemyStateUI", enemyUI);
		}

		// A ship's critical effects' UI, with the holders of its rooms' effects.
		private static CriticalUIManager Criticals(GameObject _root, string _name)
		{
			CriticalUIManager criticals = Scenes.Ui<CriticalUIManager>(_name, _root.transform);
			// Hidden until the fight shows it through fightOnlyItems.
			criticals.gameObject.SetActive(false);
			foreach (string holder in new[] { "squadronCriticalHolder", "weaponCriticalHolder", "lifeCriticalHolder" })
			{
				Engine.SetSerialized(criticals, holder, Scenes.Ui<RectTransform>(holder, criticals.transform));
			}
			return criticals;
		}

		// The command center's call on a fight (CommandCenterController.SetFightMode, ShowFight): the fight's FSM goes from its
		// hidden state through its setup, showing and tutorial states to the fight.
		public FightScene Show()
		{
			GameState.SetCurrentScene(SceneName.Fight);
			// The scene is set to the fight before the FSM starts showing.
			Controller.StartShowing();
			return this;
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

		// A ship's state panel (BattleshipStateUI), which steps its ship's state each frame: its bars and places, its recovery
		// counters, its weapons' and squadrons' dock groups (their docks from the game's dock prefab), its three rooms (their
		// headers and heat gauges, their critical effects' and support docks' holders), its hull's life bar (from the game's
		// prefab), its candidate panels and its tutorial button; _shortcuts: its docks' shortcut keys (the player's panel's).
		internal static BattleshipStateUI StateUI(GameObject _parent, string _name, BattleshipState _state, bool _shortcuts = true)
		{
			GameObject go = new GameObject(_name);
			// The panel stays inactive while its parts are filled and is activated once they are,
			// so it starts with them set.
			go.SetActive(false);
			go.transform.SetParent(_parent.transform);
			go.AddComponent<RectTransform>();
			go.AddComponent<CanvasGroup>();
			go.AddComponent<UIGroupManager>();
			BattleshipStateUI ui = go.AddComponent<BattleshipStateUI>();
			foreach (string place in new[] { "leftBarTransform", "docksHolderTransform", "transformForCommandCenter", "transformForFight", "lifeContainer",
				"weaponCriticalRecoveryHolder", "squadronCriticalRecoveryHolder", "unitInfoPopupFightPosition", "unitInfoPopupCommandCenterPosition" })
			{
				Engine.SetSerialized(ui, place, Scenes.Ui<RectTransform>(place, go.transform));
			}
			// The state the panel steps until its Init binds another.
			Engine.SetSerialized(ui, "battleshipState", _state);
			Engine.SetSerialized(ui, "weaponCriticalRecoveryText", Scenes.Ui<TextMeshProUGUI>("WeaponRecovery", go.transform));
			Engine.SetSerialized(ui, "squadronCriticalRecoveryText", Scenes.Ui<TextMeshProUGUI>("SquadronRecovery", go.transform));
			Engine.SetSerialized(ui, "hullCriticalRecoveryHolders", new List<RectTransform> { Scenes.Ui<RectTransform>("HullRecoveryHolder", go.transform) });
			Engine.SetSerialized(ui, "hullCriticalRecoveryTexts", new List<TMP_Text> { Scenes.Ui<TextMeshProUGUI>("HullRecovery", go.transform) });
			foreach (string panel in new[] { "officerCandidatesPanelUI", "weaponCandidatesPanelUI", "squadronCandidatesPanelUI" })
			{
				DeployableCandidatesPanelUI candidates = Scenes.Ui<DeployableCandidatesPanelUI>(panel, go.transform);
				GridLayoutGroup holder = Scenes.Ui<GridLayoutGroup>("Holder", candidates.transform);
				Scenes.Ui<TextMeshProUGUI>("Title", holder.transform);
				Engine.SetSerialized(candidates, "candidateUIHolderTransform", holder.transform);
				Engine.SetSerialized(candidates, "holderLayout", holder);
				Engine.SetSerialized(ui, panel, candidates);
			}
			foreach (string group in new[] { "weaponDockUIGroup", "squadronsDockUIGroup" })
			{
				DockUIGroup docks = Scenes.Ui<DockUIGroup>(group, go.transform);
				// Each dock group builds its docks from the game's prefab.
				Engine.SetSerialized(docks, "dockUIPrefab", Resources.Load<DockUI>("Prefabs/DockUI"));
				Engine.SetSerialized(docks, "docksTopHolder", Scenes.Ui<RectTransform>("Top", docks.transform));
				Engine.SetSerialized(docks, "docksParent", Scenes.Ui<GridLayoutGroup>("Docks", docks.transform).transform);
				// the docks' shortcut keys, one for each dock a battleship can hold: the player's only (InputManager)
				if (_shortcuts)
				{
					GridLayoutGroup shortcuts = Scenes.Ui<GridLayoutGroup>("Shortcuts", docks.transform);
					for (int i = 0; i < 6; i++)
					{
						Scenes.Ui<TextMeshProUGUI>("Shortcut" + i, shortcuts.transform);
					}
					Engine.SetSerialized(docks, "docksShortcuts", shortcuts);
				}
				Engine.SetSerialized(ui, group, docks);
			}
			Engine.SetSerialized(ui, "hullRoom", Room(go.transform, BattleshipRoom.Hull));
			Engine.SetSerialized(ui, "squadronsRoom", Room(go.transform, BattleshipRoom.Squadrons));
			Engine.SetSerialized(ui, "weaponsRoom", Room(go.transform, BattleshipRoom.Weapons));
			Engine.SetSerialized(ui, "lifePrefab", Resources.Load<BattleshipLifeUI>("Prefabs/BattleshipLifeUI"));
			Scenes.Ui<TutorialShowButton>("TutorialButton", go.transform);
			go.SetActive(true);
			return ui;
		}

		// A room of a state panel: its header with its heat gauge, the holders of its critical effects and support docks, its support docks' prefab.
		private static RoomUI Room(Transform _panel, BattleshipRoom _room)
		{
			// Named after the room, as "HullRoom" for BattleshipRoom.Hull.
			RoomUI room = Scenes.Ui<RoomUI>(_room + "Room", _panel);
			RoomHeaderUI header = Scenes.Ui<Image>("Header", room.transform).gameObject.AddComponent<RoomHeaderUI>();
			Engine.SetSerialized(header, "room", _room);
			Engine.SetSerialized(header, "warningSign", Group("Warning", header.transform));
			foreach (string image in new[] { "upDownSign", "lineImage", "supportBack" })
			{
				Engine.SetSerialized(header, image, Scenes.Ui<Image>(image, header.transform));
			}
			RoomHeatUI heat = Scenes.Ui<RoomHeatUI>("Heat", header.transform);
			GaugeFiller gauge = Scenes.Ui<GaugeFiller>("Gauge", heat.transform);
			Engine.SetSerialized(gauge, "gaugeImage", Scenes.Ui<Image>("Fill", gauge.transform));
			Engine.SetSerialized(heat, "heatGauge", gauge);
			Image target = Scenes.Ui<Image>("Target", heat.transform);
			Scenes.Ui<Image>("Ping", target.transform);
			Engine.SetSerialized(heat, "target", target);
			Engine.SetSerialized(heat, "background", Scenes.Ui<Image>("Background", heat.transform));
			Engine.SetSerialized(header, "roomHeatUI", heat);
			Engine.SetSerialized(room, "headerUI", header);
			room.criticalHolder = Scenes.Ui<RectTransform>("Criticals", room.transform);
			room.supportDockUIHolder = Scenes.Ui<RectTransform>("SupportDocks", room.transform);
			Engine.SetSerialized(room, "supportDockUIPrefab", Resources.Load<SupportDockUI>("Prefabs/SupportDockUI"));
			return room;
		}

		// The command center's scene (tests/Content) with the parts the fight's states read: the auxiliary systems' list with
		// its command center and fight places, the player's state panel, the unit info popup, the command center's outer UI,
		// the star map's button and the overlay that blocks the player while the views change (left asleep: nothing of these
		// goes through their start), and the cinema mode, off.
		internal static CommandCenterScene BuildCommandCenter()
		{
			CommandCenterScene scene = CommandCenterScene.Build();
			Transform root = scene.Root.transform;
			UIGroupManager auxiliary = Group("AuxiliarySystems", root);
			AuxiliarySystemsListUI auxiliaryList = auxiliary.gameObject.AddComponent<AuxiliarySystemsListUI>();
			// No slots in the command center's list.
			Engine.SetSerialized(auxiliaryList, "auxiliarySystemsUI", new AuxiliarySystemUI[0]);
			Engine.SetSerialized(auxiliaryList, "ccPosition", Scenes.Ui<RectTransform>("AuxiliaryCCPosition", root));
			Engine.SetSerialized(auxiliaryList, "fightPosition", Scenes.Ui<RectTransform>("AuxiliaryFightPosition", root));
			Engine.SetSerialized(scene.View, "auxSystemsUI", auxiliary);
			Engine.SetSerialized(scene.Controller, "auxiliarySystemsListUI", auxiliaryList);
			BattleshipStateUI stateUI = StateUI(scene.Root, "PlayerBattleshipStateUI", GameState.PlayerState.Battleship);
			Engine.SetSerialized(scene.View, "playerBattleshipStateUI", stateUI);
			Engine.SetSerialized(scene.Controller, "battleshipStateUI", stateUI);
			UnitInfoPopupUI popup = Object.Instantiate(Resources.Load<UnitInfoPopupUI>("Prefabs/UnitInfoPopup"), root);
			Engine.SetSerialized(scene.View, "unitInfoPopupUI", popup);
			Engine.SetSerialized(stateUI, "unitInfoPopup", popup);
			Engine.SetSerialized(scene.View, "commandCenterOUT", Group("CommandCenterOut", root));
			Engine.SetSerialized(scene.View, "shownHiddenElements", new GameObject[0]);
			Group("StarMapToggle", root).gameObject.AddComponent<ToggleStarMap>().enabled = false;
			GameObject overlay = Scenes.Ui<RectTransform>("BlockingOverlay", root).gameObject;
			overlay.SetActive(false);
			Engine.SetSerialized(scene.Controller, "blockingOverlay", overlay);
			// the tutorial panel, with its window and texts; it holds no item for the fight's tutorials, which are then passed
			TutorialTests.BuildTutorialPanel(root);
			CinemaMode cinema = Scenes.Ui<CinemaMode>("CinemaMode", root);
			cinema.enabled = false;
			Engine.SetSerialized(scene.Controller, "cinemaModeController", cinema);
			// the player's ship shown in its panel, as the command center's controller does when it starts
			stateUI.Init(GameState.PlayerState.Battleship);
			return scene;
		}

		// The tutorial panel (TutorialController) over its dialog window and texts.
		// FightBuilder.BuildBattleShipVisual: the cosmetic's ship prefab under the side's anchor.
		private static BattleshipTopViz Visual(Transform _anchor, BattleshipCosmeticsDefinition _cosmetic, BattleshipStateForFight _ship)
		{
			// The ship's prefab is made as a child of the side's anchor, then given its fight's
			// state and cosmetic.
			BattleshipTopViz visual = Object.Instantiate(_cosmetic.ShipPrefab3D, _anchor);
			visual.Init(_ship.BattleshipState, _cosmetic);
			return visual;
		}
	}
}
