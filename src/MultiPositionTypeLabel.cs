/// <summary>
/// Three label modes in the global namespace; Simple_Mode is 0 and the default.
/// </summary>
public enum MultiPositionTypeLabel
{
    Simple_Mode,
    Large_Mode,
    MultiPosition_Mode
}
