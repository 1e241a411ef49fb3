namespace CryingSuns
{
    /// <summary>
    /// Marks the objects that are part of a definition (its sub-items, configurations and data blocks).
    /// </summary>
    public interface IDefinitionSubItem
    {
    }
}
