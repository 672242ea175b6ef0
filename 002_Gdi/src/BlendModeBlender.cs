using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal;
using BitMiracle.Quaralix.Pdf.Internal.Images;

/// <summary>
/// Composites 32bpp ARGB bitmaps one row at a time using the separable blend formulas of PDF.
/// </summary>
internal static class BlendModeBlender
{
    private static readonly LogWrapper Log = new LogWrapper("BitmapBlender");

    #region Methods

    public static void BlendBitmaps(Point sourceLocation, Bitmap sourceBitmap, Point destinationLocation, Bitmap destinationBitmap, PdfBlendMode pdfBlendMode, Rectangle rectangle, byte? alpha, IDocument layerFactory)
    {
        BlendFunction blend;
        // SoftLight is mapped to null, so it ends up here too: the mode is logged and the
        // destination is left untouched.
        if (!BlendFunctions.TryGetValue(pdfBlendMode, out blend) || blend == null)
        {
            Log.Warn("Blend mode {0} is unknown/unsupported.", pdfBlendMode);
            return;
        }

        ProcessRows(sourceLocation, sourceBitmap, destinationLocation, destinationBitmap, (byte[] source, byte[] destination, int itemsCount) => BlendRow(source, destination, itemsCount, blend, alpha), rectangle);
    }

    public static void BlendNormal(Bitmap sourceBitmap, Point destinationLocation, Bitmap destinationBitmap, Rectangle rectangle)
    {
        // The source is read from its origin. Only the destination alpha is scaled by the source
        // alpha; the color channels are left as they are.
        ProcessRows(Point.Empty, sourceBitmap, destinationLocation, destinationBitmap, MultiplyAlphaRow, rectangle);
    }

    /// <returns><c>true</c> if rectangle is empty or has no area; otherwise, <c>false</c>.</returns>
    private static bool IsEmptyArea(Rectangle rectangle)
    {
        return rectangle.IsEmpty || rectangle.Width == 0 || rectangle.Height == 0;
    }

    private static void ProcessRows(Point sourceLocation, Bitmap sourceBitmap, Point destinationLocation, Bitmap destinationBitmap, PixelRowOperation action, Rectangle rectangle)
    {
        // The rectangle is clipped to both bitmaps in shared coordinates so that every locked row
        // lies inside each bitmap.
        rectangle.Intersect(new Rectangle(sourceLocation, sourceBitmap.Size));
        rectangle.Intersect(new Rectangle(destinationLocation, destinationBitmap.Size));
        if (IsEmptyArea(rectangle))
            return;

        byte[] source = null;
        byte[] destination = null;
        // The row starts one line above the top because every loop pass increments Y before
        // locking the row.
        Rectangle r1 = new Rectangle(rectangle.Left, rectangle.Top - 1, rectangle.Width, 1);

        Rectangle original = r1;
        original.Offset(-sourceLocation.X, -sourceLocation.Y);

        Rectangle rect = r1;
        rect.Offset(-destinationLocation.X, -destinationLocation.Y);

        for (int line = rectangle.Top; line <= rectangle.Bottom - 1; line++)
        {
            ++original.Y;
            ++rect.Y;

            // Each row is locked as Format32bppArgb, so the byte order is always B, G, R, A and a
            // row is Width * 4 bytes long.
            using (BitmapLocker data = new BitmapLocker(sourceBitmap, original, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb))
            {
                if (source == null)
                    source = new byte[rectangle.Width * 4];

                Marshal.Copy(data.ImageData.Scan0, source, 0, source.Length);

                using (BitmapLocker data1 = new BitmapLocker(destinationBitmap, rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb))
                {
                    if (destination == null)
                        destination = new byte[source.Length];

                    Marshal.Copy(data1.ImageData.Scan0, destination, 0, destination.Length);
                    action(source, destination, destination.Length);
                    // The changed row is copied back while the destination lock is still held, and
                    // the lock's dispose call commits it.
                    Marshal.Copy(destination, 0, data1.ImageData.Scan0, destination.Length);
                }
            }
        }
    }

    private static void BlendRow(byte[] source, byte[] destination, int itemsCount, BlendFunction mode, byte? alpha)
    {
        int s_g = 0;
        int d_g = 0;
        int cops = 0;

        // itemsCount counts bytes, not pixels, so it has to be a multiple of 4.
        while (s_g < itemsCount)
        {
            // RGB color of 'destination'
            int d_b = destination[d_g++];
            int d_gr = destination[d_g++];
            int d_r = destination[d_g++];
            int d_a = destination[d_g++];

            // RGB color of 'source'
            int s_b = source[s_g++];
            int s_gr = source[s_g++];
            int s_r = source[s_g++];
            int s_a = source[s_g++];

            // A fully transparent source pixel leaves all four destination bytes unchanged; only
            // the write index moves on.
            if (s_a == 0) // Zero alpha, current value of 'destination' will be used
                cops += 4;
            else
            {
                // The optional group alpha scales the source alpha before compositing. For
                // example, 128 and 255 give 128.
                if (alpha != null)
                    s_a = (byte)ByteMath.MultiplyByte(alpha.Value, s_a);

                // Compute the source's and result alpha values
                int new_alpha = CombineAlpha(s_a, d_a);
                // This is the source's share of the result alpha. A zero result alpha gives 0,
                // which avoids dividing by zero.
                double alpha_ratio = new_alpha != 0 ? (double)s_a / new_alpha : 0;
                // With an opaque backdrop the full blend function applies. With a transparent
                // backdrop only the plain source color is used.
                double group_ratio = d_a / 255.0;

                // Result color
                destination[cops++] = (byte)BlendChannel(d_b, s_b, group_ratio, alpha_ratio, mode);
                destination[cops++] = (byte)BlendChannel(d_gr, s_gr, group_ratio, alpha_ratio, mode);
                destination[cops++] = (byte)BlendChannel(d_r, s_r, group_ratio, alpha_ratio, mode);

                // Result alpha
                destination[cops++] = (byte)new_alpha;
            }
        }
    }

    private static void MultiplyAlphaRow(byte[] source, byte[] destination, int itemsCount)
    {
        for (int i = 0; i < itemsCount; i += 4)
        {
            // Index 3 of each pixel is alpha in the BGRA layout.
            int alphaIndex = i + 3;

            byte groupAlpha = source[alphaIndex];
            byte imageAlpha = destination[alphaIndex];

            // The result alpha value needs to be computed for Alpha blending
            destination[alphaIndex] = (byte)ByteMath.MultiplyByte(groupAlpha, imageAlpha);
        }
    }

    private static int BlendChannel(int destination, int source, double groupRatio, double alphaRatio, BlendFunction mode)
    {
        // The result is a composited sum of the two colors, taking into account the source and destination alphas (colorRatio, and alphaRatio)
        // and the blend mode.
        return (int)((1 - alphaRatio) * destination + alphaRatio * ((1 - groupRatio) * source + groupRatio * mode(destination, source)));
    }

    private static int CombineAlpha(int destinationAlpha, int sourceAlpha)
    {
        // This is the union of two coverages, a + b - ab. For example, 128 and 128 give 192.
        return destinationAlpha + sourceAlpha - ByteMath.MultiplyByte(destinationAlpha, sourceAlpha);
    }

    // <summary>
    // The functions below are from the PDF Refrence Version 1.7 Table 7.2 "Standard Separable Blend Modes"
    // </summary>

    /// <returns><paramref name="source"/>.</returns>
    private static int NormalBlend(int backdrop, int source)
    {
        return source;
    }

    /// <returns>A screened combination between two values.</returns>
    private static int ScreenBlend(int backdrop, int source)
    {
        //==============================
        // Screen      B(Cb, Cs) = Cb + Cs - (Cb x Cs)
        // Formula
        // Range 
        // -Com (separable)
        //==============================

        //Implements the positive film analogy (when converting from 
        //negative to positive). The advantage is that this blend mode
        //is not transparent with a white Cs.
        //===================

        return CombineAlpha(backdrop, source);
    }

    /// <returns>A hard light combination with the roles of the two values swapped.</returns>
    private static int OverlayBlend(int backdrop, int source)
    {
        //==============================
        // Overlay     B(Cb, Cs) = HardLight(Cs, Cb)
        //==============================

        return HardLightBlend(source, backdrop);
    }

    /// <returns>The smaller of two values.</returns>
    private static int DarkenBlend(int backdrop, int source)
    {
        //==============================
        // Darken      B(Cb, Cs) = min(Cb, Cs)
        //==============================

        return System.Math.Min(backdrop, source);
    }

    /// <returns>The larger of two values.</returns>
    private static int LightenBlend(int backdrop, int source)
    {
        //==============================
        // Lighten     B(Cb, Cs) = max(Cb, Cs)
        //==============================

        return System.Math.Max(backdrop, source);
    }

    /// <returns>
    ///     If the source value is 1, returns 1.
    ///     Else the destintation's value is brightened by 1/(1-<paramref name="source"/>).
    /// </returns>
    private static int ColorDodgeBlend(int backdrop, int source)
    {
        //==============================
        // Color Dodge B(Cb, Cs) = Cb / (1 - Cs)
        // Formula
        // Range 
        // -Com (separable)
        //==============================

        //Converts the region given by the source pixels
        //into an overexposed appearance.
        //===================

        if (source == 255)
            return source;

        // The result is capped at 255. For example, backdrop 100 with source 128 gives min(255,
        // 25500/127) = 200.
        return System.Math.Min(255, backdrop * 255 / (255 - source));
    }

    /// <returns>
    ///     If the source value is 0, returns 0.
    ///     Else the destintation's value is darkened by 1 - (1 - <paramref name="backdrop"/>) / <paramref name="source"/>.
    /// </returns>
    private static int ColorBurnBlend(int backdrop, int source)
    {
        //==============================
        // Color Burn  B(Cb, Cs) = 1 - ((1 - Cb) / Cs)
        // Formula
        // Range 
        // -Com (separable)
        //==============================

        //Is an interesting blend. The higher the 'Cs', or source
        //value, the darker the destination.
        //===================

        // The original notation would result in division by 0 if source value is 0, so exclude that.
        if (source == 0)
            return source;

        // For example, backdrop 200 with source 100 gives 255 - 140 = 115.
        return 255 - System.Math.Min(255, (255 - backdrop) * 255 / source);
    }

    /// <returns>
    ///     If <paramref name="source"/> is 0.5 or less, returns destination value darkened by <paramref name="source"/>.
    ///     Else the destination value is brightened by <paramref name="source"/>.
    /// </returns>
    private static int HardLightBlend(int backdrop, int source)
    {
        //==============================
        // Hard Light  B(Cb, Cs) = 
        // Formula
        // Range       { Multiply(Cb, 2 x Cs) when Cs <= 0.5
        // -Com (separable) {
        //                     Screen(Cb, 2 x Cs - 1) when Cs > 0.5
        //==============================

        //Depending on the source, perform either a multiply or
        //screen operation with the source on the destination.
        //A black source (0.0) gives black, a white source (1.0) gives white.
        //Values between either have an effect with the influence of each value
        //being progressively greater as it gets further from 0.5.
        //
        // NOTE:
        //For the purposes of this mod, we will use a cut off value of 128 to more closely
        //match the outputs from GDI+ and LibreOffice
        //http://www.w3.org/TR/2012/CR-compositing-1-20120410/#blending
        //===================

        if (source <= 127)
            return ByteMath.MultiplyByte(backdrop, source * 2);

        // Source values above 127 map 128..255 to 1..255 before the screen step.
        return ScreenBlend(backdrop, source * 2 - 255);
    }

    /// <returns>The difference between two values.</returns>
    private static int DifferenceBlend(int backdrop, int source)
    {
        //==============================
        // Difference  B(Cb, Cs) = |Cb - Cs|
        // Formula
        // Range 
        // -Com (separable)
        //==============================

        return System.Math.Abs(backdrop - source);
    }

    /// <returns>An exclusion between two values.</returns>
    private static int ExclusionBlend(int backdrop, int source)
    {
        //==============================
        // Exclusion   B(Cb, Cs) = Cb + Cs - 2 x Cb x Cs
        // Formula
        // Range 
        // -Com (separable)
        //==============================

        //Provides a greater contrast between the combination of the
        //destination and source pixels, this is mostly used with white
        //since white appears to invert it's value.
        //===================

        return backdrop + source - 2 * ByteMath.MultiplyByte(backdrop, source);
    }

    #endregion

    #region Fields

    /// <summary>
    /// Every supported mode has to appear here with a non-null function, or BlendBitmaps logs the
    /// mode and skips it.
    /// </summary>
    private static readonly Dictionary<PdfBlendMode, BlendFunction> BlendFunctions = new Dictionary<PdfBlendMode, BlendFunction>
    {
        { PdfBlendMode.Normal, NormalBlend },
        { PdfBlendMode.Multiply, ByteMath.MultiplyByte },
        { PdfBlendMode.Screen, ScreenBlend },
        { PdfBlendMode.Overlay, OverlayBlend },
        { PdfBlendMode.Darken, DarkenBlend },
        { PdfBlendMode.Lighten, LightenBlend },
        { PdfBlendMode.ColorDodge, ColorDodgeBlend },
        { PdfBlendMode.ColorBurn, ColorBurnBlend },
        { PdfBlendMode.HardLight, HardLightBlend },
        { PdfBlendMode.SoftLight, null }, // Not supported.
        { PdfBlendMode.Difference, DifferenceBlend },
        { PdfBlendMode.Exclusion, ExclusionBlend }
    };

    #endregion

    /// <summary>
    /// Both arguments and the return value are channel values from 0 to 255.
    /// </summary>
    private delegate int BlendFunction(int backdrop, int source);

    private delegate void PixelRowOperation(byte[] source, byte[] destination, int itemsCount);
}
