/// <summary>
/// The direction in which rows, inline items and alignment place content.
/// </summary>
internal enum LayoutDirection
{
    LeftToRight,
    RightToLeft,
}
