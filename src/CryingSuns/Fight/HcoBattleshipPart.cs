/*
 * A battleship room placed on the battlefield as an attackable, armoured and blocking hex object
 * of its team. It finds its team's battleship state through the battlefield singleton to decide
 * immunity to battleship weapons. Each damage source it records is spread to every part of the
 * same battleship.
 */
using CryingSuns.PlayerStatus;

namespace CryingSuns.Fight {
  public class HcoBattleshipPart : HexCellObject {
    private BattleshipRoom battleshipRoom;

    public override bool ShouldBeRemoved => State == HcoState.beingRemoved;
    public BattleshipRoom BattleshipRoom => battleshipRoom;
    /// <summary>
    /// This is null when no battlefield exists, so callers must check it before using it.
    /// </summary>
    public BattleshipStateForFight BattleshipStateForFight => Battlefield.Instance != null ? Battlefield.Instance.GetBattleship(Team) : null;

    public HcoBattleshipPart(Team _team, BattleshipRoom _room) : base(_team, "battleship-part") {
      canBeAttacked = true;
      isTakingSpace = true;
      isArmoured = true;

      battleshipRoom = _room;
      isBlocking = true;
    }

    public override string ToString() {
      return "HcoBattleshipPart" + Id + "_" + battleshipRoom + "_" + Team;
    }

    public override bool IsImmuneToBattleshipWeaponDamage() {
      return Battlefield.Instance != null && BattleshipStateForFight.IsImmuneToBattleshipWeapon();
    }


    protected override void AddDamageLog(IDamageSource _source) {
      // The loop below calls every part again with the same source, this one included. This check
      // is the only thing that ends that recursion once the source has been logged within the
      // buffer time.
      if(!WasDamagedDuringBufferTime(_source)) {
        base.AddDamageLog(_source);

        if(BattleshipStateForFight != null) {

          foreach(HcoBattleshipPart bsPart in BattleshipStateForFight.BattleshipParts) {
            bsPart.AddDamageLog(_source);
          }
        }
      }
    }
  }
}
