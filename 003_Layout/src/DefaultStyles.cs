using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;
using System;

/// <summary>
/// A drawer whose members all do nothing, used for the counting pass so layout runs without
/// producing output. One shared instance serves every caller because it keeps no state.
/// </summary>
internal class DefaultStyles : LayoutStyle
{
    /// <summary>
    /// Private, so Instance is the only way to get one.
    /// </summary>
    private DefaultStyles()
    {
    }
    public static DefaultStyles Instance
    {
        get
        {
            return instance;
        }
    }

    public void BeginLayout()
    {
    }

    public void EndLayout()
    {
    }

    public void BeginPage(PdfSize size)
    {
    }

    public void EndPass()
    {
    }

    public void MoveTo(double x, double y)
    {
    }

    public void SetLineWidth(double width)
    {
    }

    public void LineTo(double x, double y)
    {
    }

    public void DrawLine(PdfPoint start, PdfPoint end, double width, PdfColor color, int opacity, PdfDashPattern dashPattern)
    {
    }

    public void DrawRectangle(PdfRectangle rectangle, double width, PdfColor color, int opacity)
    {
    }

    public void FillRectangle(PdfRectangle rectangle, PdfColor color, int opacity)
    {
    }

    public void DrawShape(StyledTextRun run)
    {
    }

    public void DrawImage(PdfImage image, PdfPoint position, PdfSize size)
    {
    }

    public void DrawImageFromUri(Uri uri, PdfSize size)
    {
    }

    public void DrawImageFromPath(string path, PdfSize size)
    {
    }

    public void DrawTextRun(string text)
    {
    }

    public void DrawCustom(Action<PdfCanvas> draw)
    {
    }
    private static readonly DefaultStyles instance = new DefaultStyles();
}
