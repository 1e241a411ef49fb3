/*
 * Declares two expedition modifier enums; the field modifier enum has only none.
 */
namespace CryingSuns.Expedition
{
    public enum ExpeditionFieldModifierType
    {
        none
    }

    public enum ExpeditionModifierType
    {
        none,
        Predicament,
        Artefact,
        Field
    }


}
