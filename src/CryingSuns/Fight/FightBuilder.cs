/*
 * Builds a fight from the current fight descriptor and wires it to the battle UI. SetupNewFight
 * drives a fixed sequence: it seeds the battlefield randomizers, builds player then enemy
 * battleship state and visuals, trims empty border grid cells, spawns starting squadrons and
 * battleground items, starts music, primes the AI, applies starting criticals, then sets up the
 * environment, boss super power and reinforcement displays. Each step reads or writes
 * Battlefield.Instance, GameState or singleton UI objects, so the order matters: the enemy state
 * draws from randomizers set just before, and the late UI init needs the environment to exist. The
 * remaining public methods are UI init and cleanup and debug win or loss shortcuts.
 */
using CryingSuns.Battleships;
using CryingSuns.Fight.AI;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools.Audio;
using CryingSuns.UI;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace CryingSuns.Fight
{
    public class FightBuilder : MonoBehaviour
    {
        /// <summary>
        /// Fixed extra count added to the number of AI action choices requested at fight start, on
        /// top of starting enemy squadrons and enemy docks.
        /// </summary>
        const int SUPPORT_DOCK_COUNT = 3;
        
        [Header("Test Fight Data"), SerializeField]
        TestFightData testFightData;
        [Header("Battle components")]
        
        [SerializeField]
        private BattlefieldUI battlefieldUI;
        [SerializeField]
        private CriticalUIManager criticalUIManager;
        [SerializeField]
        private CriticalUIManager enemyCriticalUIManager;
        [SerializeField]
        private AuxiliarySystemsListUI enemyAuxiliarySystemsListUI;
        [SerializeField]
        private BattleshipStateUI playerBattleshipStateUI;
        [SerializeField]
        private BattleshipStateUI enemyBattleshipStateUI;
        /// <summary>
        /// Reused across fights: BuildBattleShipVisual instantiates a new prefab only while this is
        /// null, otherwise it re-initialises the existing visual.
        /// </summary>
        public BattleshipTopViz enemyBattleshipTopViz;
        public BattleshipTopViz playerBattleshipTopViz;
        [SerializeField]
        private AIController aiController;
        [SerializeField]
        private EnvironmentViz environmentViz;
        [SerializeField]
        private BossSuperPowerViz bossSuperPowerViz;

        [SerializeField]
        private HexGabaritUI officerEnemyGabaritUI;
        [SerializeField]
        private HexGabaritUI officerPlayerGabaritUI;
        [Header("Anchors")]
        [SerializeField]
        private Transform playerVisualAnchor;
        [SerializeField]
        private Transform enemyVisualAnchor;

        [Header("Debug")] 
        [SerializeField]
        protected FightDefinition readOnlyCurrentFightDefinition;
        [SerializeField]
        protected int currentFightRandomizerSeed = 0;
        [SerializeField]
        private SquadronReinforcementViz squadronReinforcementViz;

        public CriticalUIManager CriticalUIManager => criticalUIManager;
        public BattleshipStateUI EnemyBattleshipStateUI => enemyBattleshipStateUI;
        public BattleshipTopViz PlayerBattleshipTopViz => playerBattleshipTopViz;

        /// <summary>
        /// Holds the enemy state built by the latest BuildEnemySide; InitializeBattleshipStateUIs
        /// passes it to the enemy UI, so it stays null until a fight has been set up.
        /// </summary>
        public BattleshipState EnemyBattleshipState { get; private set; }
        public Transform EnemyVisualAnchor => enemyVisualAnchor;

        /// <summary>
        /// Triggers the story-end event first, then picks the music: end of chapter wins over a
        /// boss event, and anything else gets the default deploy music. In confined mode the
        /// &amp;&amp; short-circuits, so the current POI is never read.
        /// </summary>
        WwiseEventLinkNames SelectAppropriateFightMusic()
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.EventStoryEnd);

            var fightMusic = WwiseEventLinkNames.FightDeploy;
            var bossEvent = RootScene.GameInConfinedMode == false && GameState.PlayerState.CurrentPOI.EventDefinition.IsBossEvent;
            if (GameState.IsEndOfChapter)
            {
                fightMusic = WwiseEventLinkNames.Mus_Battle_Boss_Story_Deployment;
            }
            else if (bossEvent)
            {
                fightMusic = WwiseEventLinkNames.Mus_Battle_Boss_Deployment;
            }

            return fightMusic;
        }
       
        public void SetupNewFight()
        {
            
            // Replaces the serialized player UI reference with the command center's instance at
            // each fight start.
            playerBattleshipStateUI = CommandCenterView.Instance.PlayerBattleshipStateUI;
            if (playerBattleshipStateUI.IsHidden)
                playerBattleshipStateUI.SetDockVisibility(true);
            HexGridUI.Instance.AttachTo(Battlefield.Instance.HexGrid);


            GameConfig.Configuration.ResetDebugInvincibility();
            battlefieldUI.InitBeforeFightBuilt();

            // Passes a default, null test data, so the descriptor comes from the current game
            // state.
            FightDescriptor fightDescriptor = FightDescriptor.GetCurrentFightDescriptor(default(TestFightData));
            // Must run before BuildEnemySide, which creates the enemy state from
            // Battlefield.Instance.randomizer.
            SetFightRandomizer();
            readOnlyCurrentFightDefinition = fightDescriptor.FightDefinition;
            Debug.Log($"Started Fight - Seed: {currentFightRandomizerSeed} Fight Definition: {fightDescriptor.FightDefinition.name}" +
                      $"\nEnemy Battleship: {fightDescriptor.EnemyBattleshipDefinition}");
           


            BattleshipStateForFight playerBattleship = BuildPlayerSide(fightDescriptor);
            BattleshipStateForFight enemyBattleship = BuildEnemySide(fightDescriptor);
            // Runs after both battleships are registered, because a border cell is kept only when
            // it holds a battleship part.
            CleanGridBSLines();
            
            CreateSquadronOfBothSides(fightDescriptor, playerBattleship, enemyBattleship);
            SetupBattleground(fightDescriptor);
            WwiseEventLinks.TriggerNamedLink(SelectAppropriateFightMusic());

            // The AI is initialised before it is asked for choices.
            aiController.Init();
            // Example: 2 starting enemy squadrons, 1 squadron dock and 2 weapon docks give 2 + 1 +
            // 2 + 3 = 8 action choices.
            int calcNbActions = readOnlyCurrentFightDefinition.enemySquadronsAtStart.Count + enemyBattleship.SquadronDocks.Count + enemyBattleship.WeaponDocks.Count + SUPPORT_DOCK_COUNT;
            aiController.MakeMultipleActionChoices(calcNbActions);

            // Works through the battleships registered on the battlefield, so it must follow
            // BuildPlayerSide and BuildEnemySide.
            ApplyStartupCriticals(fightDescriptor);
            SetupFightEnvironmentIfNeeded();
            RefreshBossSuperPower();
            RefreshSquadronReinforcements();

            // Each reinforcement definition is wrapped in a new SquadronReinforcement and queued
            // on the manager that the reinforcement display is already attached to.
            foreach (var squadReinforcement in readOnlyCurrentFightDefinition.enemySquadronReinforcements)
            {
                Battlefield.Instance.squadronReinforcementManager.Add(new SquadronReinforcement(squadReinforcement));
            }


        }

        /// <summary>
        /// An environment is created only for a type other than None. Outside confined mode, in the
        /// first part of sector 1, it is also skipped. When skipped, its display object is
        /// deactivated.
        /// </summary>
        private void SetupFightEnvironmentIfNeeded()
        {
            var environmentType = GameState.PlayerState.CurrentFightDescriptor.EnvironmentType;
            bool createEnvironment = environmentType != EnvironmentType.None;

            if(RootScene.GameInConfinedMode == false && GameState.CurrentRunState.SectorNumber == 1)
            {
                // a POI intro is gonna take care of the environment in part 1 of sector 1 (admin fight)
                createEnvironment = createEnvironment && GameState.CurrentRunState.IsInSectorFirstPart() == false;
            }

            if (createEnvironment)
            {
                Battlefield.Instance.AddEnvironment(environmentType);
                environmentViz.gameObject.SetActive(true);
                environmentViz.AttachTo(Battlefield.Instance.CurrentEnvironment);
            }
            else
            {
                environmentViz.gameObject.SetActive(false);
            }

            // has to be in this order because of PassiveSkillHandler context skills relying on environment
            battlefieldUI.InitAfterFightBuilt();
        }

        /// <summary>
        /// The display is attached even when the enemy has no super power. Removing the handler
        /// before adding it keeps a single subscription if this runs again on the same power.
        /// </summary>
        private void RefreshBossSuperPower()
        {
            bossSuperPowerViz.AttachTo(Battlefield.Instance.EnemyBattleship.BossSuperPower);
            if (Battlefield.Instance.EnemyBattleship.BossSuperPower != null)
            {
                Battlefield.Instance.EnemyBattleship.BossSuperPower.OnHoveredChanged -= OnSuperPowerHoveredCb;
                Battlefield.Instance.EnemyBattleship.BossSuperPower.OnHoveredChanged += OnSuperPowerHoveredCb;
            }
        }
        /// <summary>
        /// Same attach, then unsubscribe-and-subscribe pattern as RefreshBossSuperPower, applied to
        /// the reinforcement manager.
        /// </summary>
        private void RefreshSquadronReinforcements()
        {
            squadronReinforcementViz.AttachTo(Battlefield.Instance.squadronReinforcementManager);
            if (Battlefield.Instance.squadronReinforcementManager != null)
            {
                Battlefield.Instance.squadronReinforcementManager.OnHoveredChanged -= OnReinforcementHoveredCb;
                Battlefield.Instance.squadronReinforcementManager.OnHoveredChanged += OnReinforcementHoveredCb;
            }
        }

        /// <summary>
        /// Shows the unit info popup for the hovered super power, anchored to the super power
        /// display's rect, and hides it when hover ends.
        /// </summary>
        private void OnSuperPowerHoveredCb(Tools.IHoverable _hoveredObject)
        {
            if (_hoveredObject.Hovered)
            {
                CommandCenterView.Instance.UnitInfoPopupUI.Show(_hoveredObject as BossSuperPower, bossSuperPowerViz.transform as RectTransform);
            }
            else
            {
                CommandCenterView.Instance.UnitInfoPopupUI.Hide();
            }
        }

        /// <summary>
        /// Passes the reinforcement display itself to the popup, not the hovered object.
        /// </summary>
        private void OnReinforcementHoveredCb(Tools.IHoverable _hoveredObject)
        {
            if (_hoveredObject.Hovered)
            {
                CommandCenterView.Instance.UnitInfoPopupUI.Show(squadronReinforcementViz, squadronReinforcementViz.transform as RectTransform);
            }
            else
            {
                CommandCenterView.Instance.UnitInfoPopupUI.Hide();
            }
        }

        /// <summary>
        /// Both battlefield randomizers are children of the same fight randomizer: index 0 for
        /// battlefield draws and index 1 for AI draws.
        /// </summary>
        private void SetFightRandomizer()
        {
            this.currentFightRandomizerSeed = GameState.PlayerState.CurrentFightDescriptor.FightRandomizer.Seed;
            Battlefield.Instance.randomizer = GameState.PlayerState.CurrentFightDescriptor.FightRandomizer.CreateChild(0);
            Battlefield.Instance.randomizerForAi = GameState.PlayerState.CurrentFightDescriptor.FightRandomizer.CreateChild(1);
        }

        /// <summary>
        /// Wraps the persistent player battleship in a fight state and builds its top visual when a
        /// cosmetic exists. Without one, the assertion requires confined mode. It then registers
        /// the ship, initialises its critical UI and copies the ready flag.
        /// </summary>
        private BattleshipStateForFight BuildPlayerSide(FightDescriptor _fightDescriptor)
        {
            // The dock is prepared before the fight state is built.
            playerBattleshipStateUI.PrepareDockForFight(battlefieldUI);

            BattleshipStateForFight playerBattleship = new BattleshipStateForFight(GameState.PlayerState.Battleship);

            // player bs visual
            BattleshipCosmeticsDefinition playerCosmetic = GameState.PlayerState.Battleship.BattleshipDef.FirstAvailableCosmetic;
            // Unity object truthiness: this is false for both a null and a destroyed cosmetic
            // asset.
            if (playerCosmetic)
            {
                playerBattleshipTopViz = BuildBattleShipVisual(playerVisualAnchor, playerCosmetic, playerBattleship, Team.player);
            }
            else
            {
                Assert.IsTrue(RootScene.GameInConfinedMode, $"Battleship {GameState.PlayerState.Battleship} has no top visual prefab");
            }

            Battlefield.Instance.BattleshipCreated(playerBattleship);
            criticalUIManager.Init(playerBattleship, battlefieldUI, playerBattleshipStateUI);
            playerBattleship.shouldSetDockReady = _fightDescriptor.PlayerIsReady;
            return playerBattleship;
        }

        /// <summary>
        /// TryAddCriticalEffect is called for each listed effect. Dock availability is refreshed
        /// once per side, only after all of that side's effects have been added.
        /// </summary>
        private void ApplyStartupCriticals(FightDescriptor _fightDescriptor)
        {
            foreach (CriticalEffectType type in _fightDescriptor.startingCriticalsEffectsForPlayer)
            {
                Battlefield.Instance.PlayerBattleship.TryAddCriticalEffect(type);
            }
            Battlefield.Instance.PlayerBattleship.BattleshipState.RefreshDockAvailablity();
            foreach (CriticalEffectType type in _fightDescriptor.startingCriticalsEffectsForEnemy)
            {
                Battlefield.Instance.EnemyBattleship.TryAddCriticalEffect(type);
            }
            Battlefield.Instance.EnemyBattleship.BattleshipState.RefreshDockAvailablity();
        }

        /// <summary>
        /// Uses EnemyBattleshipState, so it is meant for a fight already built by SetupNewFight.
        /// </summary>
        public void InitializeBattleshipStateUIs()
        {
            enemyBattleshipStateUI.Init(EnemyBattleshipState);
            enemyBattleshipStateUI.InitForFight(officerEnemyGabaritUI);
            playerBattleshipStateUI.InitForFight(officerPlayerGabaritUI);
        }

        public void CleanBattleshipStateUIs()
        {
            enemyBattleshipStateUI.CleanAfterFight();
            playerBattleshipStateUI.CleanAfterFight();
        }

        /// <summary>
        /// Builds the enemy state from its definition before the visual is made, then registers the
        /// ship. It initialises the critical and auxiliary system UIs and sets the AI configuration
        /// and ready flag.
        /// </summary>
        private BattleshipStateForFight BuildEnemySide(FightDescriptor _fightDescriptor)
        {
            FightDefinition _fightDefinition = _fightDescriptor.FightDefinition;
            
            // we need to build enemy battleship state before creating the visual to refresh criticals
            BattleshipState enemyBattleshipState = BattleshipState.CreateFromDefinition(
                _fightDescriptor.EnemyBattleshipDefinition,
                Team.enemy,
                Battlefield.Instance.randomizer);

            EnemyBattleshipState = enemyBattleshipState;
            BattleshipStateForFight enemyBattleship = new BattleshipStateForFight(enemyBattleshipState);

            // enemy bs visual
            BattleshipCosmeticsDefinition cosmetic = _fightDescriptor.EnemyCosmetics;
            if (cosmetic)
            {
                enemyBattleshipTopViz = BuildBattleShipVisual(enemyVisualAnchor, cosmetic, enemyBattleship, Team.enemy);
                // Shows the enemy visual as damaged when the current POI flags the foreground
                // battleship that way.
                if (GameState.PlayerState.CurrentPOI.ForegroundBattleshipIsDamaged)
                {
                    enemyBattleshipTopViz.DisplayAsDamaged();
                }
            }
            else
            {
                Assert.IsTrue(RootScene.GameInConfinedMode, $"Battleship {GameState.PlayerState.Battleship} has no top visual prefab");
            }
            Battlefield.Instance.BattleshipCreated(enemyBattleship);

            enemyCriticalUIManager.Init(enemyBattleship, battlefieldUI, enemyBattleshipStateUI);

            enemyAuxiliarySystemsListUI.Init(enemyBattleship.BattleshipState);

            // The config id is set only when the fight definition has an AI configuration;
            // otherwise the controller keeps its previous id.
            if (_fightDefinition.AiConfiguration)
            {
                aiController.SetConfigId(_fightDefinition.AiConfiguration.Id);
            }

            enemyBattleship.shouldSetDockReady = _fightDescriptor.EnemyIsReady;
            return enemyBattleship;
        }

      
        private void CreateSquadronOfBothSides(FightDescriptor _fightDescriptor, BattleshipStateForFight _playerBattleship, BattleshipStateForFight _enemyBattleship)
        {
            Battlefield.Instance.CreateSquadrons(_fightDescriptor.FightDefinition.playerSquadronsAtStart, _playerBattleship);
            Battlefield.Instance.CreateSquadrons(_fightDescriptor.FightDefinition.enemySquadronsAtStart, _enemyBattleship);
        }

        /// <summary>
        /// Pattern items are placed before random items on the battlefield.
        /// </summary>
        private void SetupBattleground(FightDescriptor _currentFightDescriptor)
        {
            var bgDef = _currentFightDescriptor.BattlegroundDefinition;
            bgDef.SetupPatternItems(Battlefield.Instance);
            bgDef.SetupRandomItems(Battlefield.Instance);
        }

        /// <summary>
        /// Debug shortcut that only logs a warning when no battlefield exists.
        /// </summary>
        public void QuickWin()
        {
            if(Battlefield.Instance != null)
                Battlefield.Instance.ObtainFakeVictory();
            else
                Debug.LogWarning("Trying to obtain victory out of fight");
        }

        public void GameOver()
        {
            if(Battlefield.Instance != null)
                Battlefield.Instance.ObtainFakeDefeat();
            else
                Debug.LogWarning("Trying to obtain defeat out of fight");
        }
        
        /// <summary>
        /// Moves the anchor to the cosmetic's team-specific spawn position. A missing visual is
        /// instantiated under the anchor with zeroed local position and rotation. Every call
        /// re-initialises the visual with the new state and cosmetic.
        /// </summary>
        private BattleshipTopViz BuildBattleShipVisual(Transform _anchor, BattleshipCosmeticsDefinition _cosmetic, BattleshipStateForFight _battleshipStateForFight, Team _team)
        {

            BattleshipTopViz visual;
            if (_team == Team.player)
            {
                visual = PlayerBattleshipTopViz;
                _anchor.localPosition = _cosmetic.SpawnPositionForPlayer;
            }
            else
            {
                visual = enemyBattleshipTopViz;
                _anchor.localPosition = _cosmetic.SpawnPositionForEnemy;
            }

            if (visual == null)
            {
                visual = Instantiate(_cosmetic.ShipPrefab3D, _anchor);
                visual.transform.localPosition = Vector3.zero;
                visual.transform.localRotation = Quaternion.identity;
            }
            
            visual.Init(_battleshipStateForFight.BattleshipState, _cosmetic);
            return visual;
        }

        /// <summary>
        /// Resets the battlefield's null-cell count, then for each column checks the top row (y 0)
        /// and the bottom row (y NbCellY - 1). A cell in either row is removed unless it contains a
        /// battleship part. Example: on a 10-column grid whose top row holds parts only in columns
        /// 0 to 2, the top cells of columns 3 to 9 are removed.
        /// </summary>
        private void CleanGridBSLines()
        {
            var gridUI = HexGridUI.Instance;
            var grid = Battlefield.Instance.HexGrid;

            grid.ResetNullCellNb();
            for (int i = 0; i < grid.NbCellX; i++)
            {
                HexCell cell = grid.GetCellAt(i, 0);
                
                bool topLineNoBS = true;
                foreach(HexCellObject hco in cell)
                {
                    if(hco is HcoBattleshipPart)
                    {
                        topLineNoBS = false;
                        break;
                    }
                }

                if(topLineNoBS)
                {
                    grid.RemoveCellAt(cell.CellIndex);
                }

                cell =  grid.GetCellAt(i, grid.NbCellY-1);

                bool botLineNoBS = true;
                foreach(HexCellObject hco in cell)
                {
                    if(hco is HcoBattleshipPart)
                    {
                        botLineNoBS = false;
                        break;
                    }
                }

                if(botLineNoBS)
                {
                    grid.RemoveCellAt(cell.CellIndex);
                }

                
            }
        }
    }
}
