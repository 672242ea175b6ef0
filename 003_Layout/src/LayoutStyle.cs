using System;
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// The drawer the nodes draw with: one pass over the pages, transforms, shapes, text, images and
/// links. Positions are in the current coordinate space, which Translate, Rotate and Scale change.
/// </summary>
internal interface LayoutStyle
{
    void ResetPageIndex();

    void ResolveLinks();

    void BeginPage(PdfSize size);

    void NextPage();

    void Translate(double x, double y);

    void Rotate(double angle);

    void Scale(double cx, double cy);

    void DrawLine(PdfPoint from, PdfPoint to, double width, PdfColor color, int opacity, PdfDashPattern dashPattern);

    void StrokeRectangle(PdfRectangle rc, double width, PdfColor color, int opacity);

    void FillRectangle(PdfRectangle rc, PdfColor color, int opacity);

    void DrawText(StyledTextRun text);

    void DrawImage(PdfImage image, PdfPoint location, PdfSize size);

    void AddHyperlink(Uri destination, PdfSize size);

    void AddPendingLink(string destination, PdfSize size);

    void AddNamedDestination(string destination);

    void Draw(Action<PdfCanvas> render);
}
