/*
 * Contract for an object that owns a drawable canvas: its rotation and contents dictionary,
 * hyperlink creation and media box updates.
 */
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal interface ICanvasHolder
    {
        PdfRotation Rotation { get; }

        void ClearContents(ICore provider);
        PdfDictionaryImpl GetContents();
        void CreateHyperLink(string text, double canvasX, double canvasY);
        void UpdateMediaBox(PdfArrayImpl bbox);
    }
}
