/// <summary>
/// Horizontal placement of inline items in their line.
/// </summary>
internal enum HorizontalAlign
{
    Left,
    Center,
    Right,
    Justify,
    SpaceAround,
}
