/// <summary>
/// Vertical position of text relative to the baseline.
/// </summary>
internal enum ScriptPosition
{
    Normal,
    Subscript,
    Superscript,
}
