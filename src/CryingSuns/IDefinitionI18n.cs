namespace CryingSuns
{
    /// <summary>
    /// A definition with a translated name.
    /// </summary>
    public interface IDefinitionI18n
    {
        string Id { get; }
        /// <summary>
        /// Name already translated for display.
        /// </summary>
        string I18nName { get; }
    }
}
