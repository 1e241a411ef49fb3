/*
 * Ten shop item kinds, numbered 0 to 9, with Fuel first.
 */
namespace CryingSuns
{
    public enum ShopItemType
    {
        Fuel,
        Commandos,
        BattleshipRepair,
        SquadronRepair,
        OfficerHeal,
        Officer,
        Squadron,
        BattleshipWeapon,
        AuxiliarySystem,
        Scrap
    }
}
