/*
 * Kinds of holder an audio event may live in, named in lowercase.
 */
namespace CryingSuns.Tools.Audio
{
    public enum EventHolderTypes
    {
        scene,
        prefab,
        scriptable
    }
}
