/*
 * Wraps a GDI+ Bitmap as a blend target whose size is the bitmap's own and whose integer origin is
 * always the zero point.
 */
using System.Drawing;

internal class GdiPdfImage : IBlendTarget
{
    private readonly Bitmap _bitmap;

    public GdiPdfImage(Bitmap bitmap)
    {
        _bitmap = bitmap;
    }

    public Bitmap Image
    {
        get { return _bitmap; }
    }

    System.Drawing.Size IBlendTarget.Size
    {
        get { return _bitmap.Size; }
    }

    System.Drawing.PointF IBlendTarget.IntegerPoint
    {
        get { return PointF.Empty; }
    }
}
