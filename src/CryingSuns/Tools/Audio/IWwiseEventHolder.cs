/*
 * Read-only view of an asset path, its Wwise contexts and an override flag.
 */
namespace CryingSuns.Tools.Audio
{
    public interface IWwiseEventHolder
    {
        string AssetPath { get; }
        string[] WwiseContexts { get; }
        bool AssetOverride { get; }
    }
}
