namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// How a box with a fixed aspect ratio is fitted to the space it is given.
/// </summary>
/// <seealso cref="LayoutContainer.AspectRatio(double, AspectRatioMode)"/>
public enum AspectRatioMode
{
    /// <summary>
    /// The box takes the whole width.
    /// </summary>
    FitWidth,

    /// <summary>
    /// The box takes the whole height.
    /// </summary>
    FitHeight,

    /// <summary>
    /// The box is as large as the space allows.
    /// </summary>
    FitArea,
}
