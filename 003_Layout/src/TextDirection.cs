/// <summary>
/// Reading direction of text; Auto detects it from the text.
/// </summary>
internal enum TextDirection
{
    Auto,
    LtR,
    RtL,
}
