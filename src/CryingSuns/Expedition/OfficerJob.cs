/*
 * Declares officer jobs and skills as two separate enums, so a job value cannot stand in for a
 * skill.
 */
namespace CryingSuns.Expedition
{
    public enum OfficerJob
    {
        Soldier,
        Scientist,
        Spy
    }

    /// <summary>
    /// Nine skills, numbered 0 to 8 with Piloting first.
    /// </summary>
    public enum OfficerSkill
    {
        Piloting,
        Demolition,
        Fight,
        Hack,
        Engineering,
        Erudition,
        Persuasion,
        SharpSenses,
        Discretion
    }
}
