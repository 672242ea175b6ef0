namespace BitMiracle.Quaralix.Pdf.Internal.Annotations
{
    /// <summary>
    /// The interactive form of a document (the catalog's AcroForm).
    /// </summary>
    internal partial class AcroFormImpl
    {
    }
}
