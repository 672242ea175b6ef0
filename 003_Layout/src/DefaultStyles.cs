/*
 * A LayoutStyle whose page, transform, drawing and link methods all do nothing. The constructor is
 * private, so the single Instance is the only way to reach it. ElementBuilder uses it for the
 * first layout pass, where the tree is laid out without producing output.
 */
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;
using System;

internal class DefaultStyles : LayoutStyle
{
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

    public void ResetPageIndex()
    {
    }

    public void ResolveLinks()
    {
    }

    public void BeginPage(PdfSize size)
    {
    }

    public void NextPage()
    {
    }

    public void Translate(double x, double y)
    {
    }

    public void Rotate(double angle)
    {
    }

    public void Scale(double cx, double cy)
    {
    }

    public void DrawLine(PdfPoint from, PdfPoint to, double width, PdfColor color, int opacity, PdfDashPattern dashPattern)
    {
    }

    public void StrokeRectangle(PdfRectangle rc, double width, PdfColor color, int opacity)
    {
    }

    public void FillRectangle(PdfRectangle rc, PdfColor color, int opacity)
    {
    }

    public void DrawText(StyledTextRun text)
    {
    }

    public void DrawImage(PdfImage image, PdfPoint position, PdfSize size)
    {
    }

    public void AddHyperlink(Uri destination, PdfSize size)
    {
    }

    public void AddPendingLink(string destination, PdfSize size)
    {
    }

    public void AddNamedDestination(string destination)
    {
    }

    public void Draw(Action<PdfCanvas> render)
    {
    }
    /// <summary>
    /// Created when the type is initialized, so Instance never returns null.
    /// </summary>
    private static readonly DefaultStyles instance = new DefaultStyles();
}
