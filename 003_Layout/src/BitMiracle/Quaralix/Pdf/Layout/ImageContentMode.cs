namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// How an image fills the space it is given.
/// </summary>
/// <seealso cref="LayoutContainer.Image(Image, ImageContentMode)"/>
public enum ImageContentMode
{
    /// <summary>
    /// The image keeps its proportions and is as large as the space allows.
    /// </summary>
    FitArea,

    /// <summary>
    /// The image keeps its proportions and takes the whole width.
    /// </summary>
    FitWidth,

    /// <summary>
    /// The image keeps its proportions and takes the whole height.
    /// </summary>
    FitHeight,

    /// <summary>
    /// The image is stretched over the whole space.
    /// </summary>
    FitUnproportionally,
}
