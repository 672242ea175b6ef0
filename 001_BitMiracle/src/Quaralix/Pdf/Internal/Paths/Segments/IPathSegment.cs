namespace BitMiracle.Quaralix.Pdf.Internal.Paths.Segments
{
    /// <summary>
    /// A segment of a path: its kind and the points it starts and ends at.
    /// </summary>
    internal interface IPathSegment
    {
        PathSegmentType Type { get; }

        PdfPoint StartPoint { get; }

        PdfPoint EndPoint { get; }
    }
}
