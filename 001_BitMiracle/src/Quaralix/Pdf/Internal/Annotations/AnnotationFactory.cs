namespace BitMiracle.Quaralix.Pdf.Internal.Annotations
{
    /// <summary>
    /// Creates the annotation objects of a document from their dictionaries.
    /// </summary>
    internal partial class AnnotationFactory
    {
    }
}
