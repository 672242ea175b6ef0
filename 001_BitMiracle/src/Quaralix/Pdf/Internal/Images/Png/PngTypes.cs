namespace BitMiracle.Quaralix.Pdf.Internal.Images.Png
{
    /// <summary>
    /// The colour type of a PNG image (IHDR); bit 1 means colour, bit 2 an alpha channel.
    /// </summary>
    internal enum PngColorType
    {
        Grayscale = 0,
        Rgb = 2,
        Indexed = 3,
        GrayscaleAndAlpha = 4,
        RgbAndAlpha = 6
    }

    internal enum PngInterlacingScheme
    {
        NoInterlace = 0,
        Adam7 = 1
    }

    /// <summary>
    /// The rendering intent of a PNG sRGB chunk, by its value, as the PDF /Intent names it.
    /// </summary>
    internal enum RenderingIntent
    {
        Perceptual = 0,
        RelativeColorimetric = 1,
        Saturation = 2,
        AbsoluteColorimetric = 3
    }
}
