namespace BitMiracle.Quaralix.Pdf.Internal.Actions
{
    /// <summary>
    /// A destination: a page of a document and how it is shown.
    /// </summary>
    internal partial class DocumentViewImpl
    {
    }
}
