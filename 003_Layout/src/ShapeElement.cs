/// <summary>
/// A node that takes the inherited text style for its own content; the style walk stops there.
/// </summary>
internal interface ShapeElement
{
    void ApplyTextStyle(TextStyleModel style);
}
