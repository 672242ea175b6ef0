using System.Drawing.Drawing2D;
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Utility methods to conversion between Matrix and PdfMatrix. Is intended to be internal only.
/// </summary>
internal static class MatrixConverter
{
    /// <summary>
    /// Narrows double to float, so large offsets can lose precision.
    /// </summary>
    public static Matrix ToDrawingMatrix(PdfMatrix m)
    {
        return new Matrix(
            (float)m.M11,
            (float)m.M12,
            (float)m.M21,
            (float)m.M22,
            (float)(m.OffsetX),
            (float)(m.OffsetY));
    }

    public static PdfMatrix ToPdfMatrix(Matrix m)
    {
        float[] mtr = m.Elements;
        return new PdfMatrix(mtr[0], mtr[1], mtr[2], mtr[3], mtr[4], mtr[5]);
    }
}
