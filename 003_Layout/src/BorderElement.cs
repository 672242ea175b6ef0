/// <summary>
/// A node that places its content by the layout direction in effect.
/// </summary>
internal interface BorderElement
{
    LayoutDirection Orientation { get; set; }
}
