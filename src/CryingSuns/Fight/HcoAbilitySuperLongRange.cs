/*
 * An action ability that, when its timer fires, shoots one projectile at a randomly picked part of
 * the opposing battleship. The damage is read from configuration by the holder's tier. The timer
 * restarts whenever the holder takes damage, through the damage handler hooked on add and unhooked
 * on remove, and ShouldResetTimer reports true while the holder has a path to follow.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;

namespace CryingSuns.Fight {
  public class HcoAbilitySuperLongRange : HcoAbility {
    public override float TimerDuration {
      get => GameConfig.Configuration.FightConfiguration.HcoAbilities.SuperLongRangeDelay;
    }

    public HcoAbilitySuperLongRange(HexCellObject _hco) : base(HcoAbilityKind.Action, HcoAbilityName.SuperLongRange, _hco) { }

    protected override void OnAbilityAdded() {
      hco.OnTakingDamages += OnTakingDamagesCb;
    }

    protected override void OnAbilityRemoved() {
      hco.OnTakingDamages -= OnTakingDamagesCb;
    }

    private void OnTakingDamagesCb(HexCellObject _hco, float _amount, IDamageSource _source) {
      ResetTimer();
    }

    protected override bool ShouldResetTimer() {
      return hco.HasAPathToFollow();
    }

    protected override void Act() {
      // Only a player-team holder targets the enemy; any other team targets the player.
      PlayerStatus.Team enemyTeam = hco.Team == PlayerStatus.Team.player ? PlayerStatus.Team.enemy : PlayerStatus.Team.player;

      HcoBattleshipPart target = Battlefield.Instance.GetBattleship(enemyTeam).BattleshipParts.EPickOne(Battlefield.Instance.randomizer);

      HcoAbilitySettings hcoAbilitySettings = GameConfig.Configuration.FightConfiguration.HcoAbilities;
      // Tiers are 1-based here: tier 1 reads index 0 of the per-tier array and tier 3 reads index
      // 2, so the tier must lie between 1 and the array's length.
      float damages = hcoAbilitySettings.SuperLongRangedamagePerTier[hco.Tier - 1];
      ProjectileData projectileData = hcoAbilitySettings.SuperLongRangeProjectileData;
      projectileData.damages = damages;

      Projectile projectile = new Projectile(hco, target, projectileData, 1f);

      Battlefield.Instance.ProjectileCreated(null, projectile);
      
      // The firing sound reuses the contextual audio link of the "basic-3" battleship weapon
      // definition.
      WwiseEventLinks.TriggerContextualLink(GameConfig.GetDefinition<BattleshipWeaponDefinition>(DatabaseType.BattleshipWeapons, "basic-3"), "weapon");
    }


  }
}
