namespace BitMiracle.Quaralix.Pdf.Internal.Annotations
{
    /// <summary>
    /// Defines widget's appearance when it is clicked.
    /// </summary>
    internal enum WidgetHighlight
    {
        /// <summary>
        /// Values are implicit, from None = 0 through Toggle = 4, so reordering the members changes
        /// every stored value.
        /// </summary>
        None,
        InvertContent,
        InvertBorder,
        Push,
        Toggle
    }
}
