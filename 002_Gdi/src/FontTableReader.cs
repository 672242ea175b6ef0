/*
 * Reads the raw file bytes of an installed font through GDI. A GDI+ Font is built for the
 * requested face and style and rejected if GDI+ resolved it to another family name. Otherwise it
 * is selected into a screen device context so GetFontData can copy the data. ReadFontBytes returns
 * null for an unmatched face, a GDI error or a zero-length result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using BitMiracle.Quaralix.Pdf.Internal;

internal static class FontTableReader
{
    private const int GdiError = -1;

    public static byte[]? ReadFontBytes(string fontName, bool isBold, bool isItalic)
    {
        using Font? font = makeFontInstance(fontName, isBold, isItalic);
        if (font is not null)
        {
            byte[]? result = getFontData(font);
            // A size of zero from GDI gives an empty array, which is reported as null just like a
            // failure.
            if (result is not null && result.Length > 0)
            {
                return result;
            }
        }

        return null;
    }

    private static Font? makeFontInstance(string fontName, bool isBold, bool isItalic)
    {
        FontStyle style = FontStyle.Regular;
        if (isBold)
        {
            style |= FontStyle.Bold;
        }

        if (isItalic)
        {
            style |= FontStyle.Italic;
        }

        var outlineFont = new Font(fontName, 10, style, GraphicsUnit.Point, 1);
        try
        {
            // GDI+ substitutes another family for a name it cannot find, so a differing Name means
            // the face is not available; case is ignored, so "arial" matches "Arial".
            if (!fontName.Equals(outlineFont.Name, StringComparison.OrdinalIgnoreCase))
            {
                outlineFont.Dispose();
                return null;
            }

            return outlineFont;
        }
        catch
        {
            outlineFont.Dispose();
            throw;
        }
    }

    [SuppressMessage(
        "Microsoft.Usage",
        "CA1806:DoNotIgnoreMethodResults", 
        MessageId = "BitMiracle.Quaralix.Pdf.Internal.SafeNativeMethods.ReleaseDC(System.IntPtr,System.IntPtr)")]
    [SuppressMessage(
        "Microsoft.Usage",
        "CA1806:DoNotIgnoreMethodResults",
        MessageId = "BitMiracle.Quaralix.Pdf.Internal.SafeNativeMethods.DeleteObject(System.IntPtr)")]
    private static byte[]? getFontData(Font font)
    {
        IntPtr hFont = font.ToHfont();

        IntPtr hScreenDC = SafeNativeMethods.GetDC(IntPtr.Zero);
        IntPtr hOldFont = SafeNativeMethods.SelectObject(hScreenDC, hFont);
        
        getGetFontDataSize(hScreenDC, out int size, out int type);

        byte[]? result = null;
        if (size != GdiError)
        {
            result = new byte[size];

            if (SafeNativeMethods.GetFontData(hScreenDC, type, 0, result, size) == GdiError)
            {
                result = null;
            }
        }

        // Cleanup runs in reverse order: the previous font goes back into the DC before the
        // created HFONT is deleted, and the screen DC is released last.
        SafeNativeMethods.SelectObject(hScreenDC, hOldFont);
        SafeNativeMethods.DeleteObject(hFont);

        SafeNativeMethods.ReleaseDC(IntPtr.Zero, hScreenDC);
        return result;
    }

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly")]
    private static void getGetFontDataSize(
        IntPtr hScreenDC,
        out int size,
        out int type)
    {
        // GDI table tags pack four characters with the first in the lowest byte; this tag asks for
        // a whole TrueType collection file and fails for a font outside a collection.
        const int TtcfTag = 'f' << 24 | 'c' << 16 | 't' << 8 | 't';
        size = SafeNativeMethods.GetFontData(hScreenDC, TtcfTag, 0, null, 0);
        if (size != GdiError)
        {
            type = TtcfTag;
            return;
        }

        // Table 0 makes GetFontData read from the start of the font file, giving the whole
        // single-font file.
        size = SafeNativeMethods.GetFontData(hScreenDC, 0, 0, null, 0);
        if (size != GdiError)
        {
            type = 0;
            return;
        }

        size = GdiError;
        type = 0;
    }
}
