/*
 * Fixes the attachable base to officers, so subclasses get an IOfficer as their attached object.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;

namespace CryingSuns.Expedition
{
    public abstract class OfficerStateAttachable : AbstractAttachable<IOfficer>
    {
    }
}
