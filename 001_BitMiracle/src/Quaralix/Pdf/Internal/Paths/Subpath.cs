using System;
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Paths.Segments;

namespace BitMiracle.Quaralix.Pdf.Internal.Paths
{
    /// <summary>
    /// An ordered run of path segments that always holds at least its start segment, so StartPoint
    /// and EndPoint are always readable. Once a CloseSubpath segment is in, even as the start, no
    /// more may be added.
    /// </summary>
    internal class Subpath
    {
        private bool m_closed;
        private List<IPathSegment> m_segments = new List<IPathSegment>();

        public Subpath(IPathSegment startSegment)
        {
            m_segments.Add(startSegment);
            if (startSegment.Type == PathSegmentType.CloseSubpath)
                m_closed = true;
        }

        /// <summary>
        /// Gets a value indicating whether this subpath is closed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this subpath is closed; otherwise, <c>false</c>.
        /// </value>
        public bool Closed
        {
            get { return m_closed; }
        }

        public int SegmentCount
        {
            get { return m_segments.Count; }
        }

        public PdfPoint StartPoint
        {
            get { return m_segments[0].StartPoint; }
        }

        public PdfPoint EndPoint
        {
            get { return m_segments[m_segments.Count - 1].EndPoint; }
        }

        public IPathSegment GetSegment(int index)
        {
            return m_segments[index];
        }

        public void Add(IPathSegment segment)
        {
            if (Closed)
                throw new InvalidOperationException("Can't add segment to closed path");

            m_segments.Add(segment);
            if (segment.Type == PathSegmentType.CloseSubpath)
                m_closed = true;
        }

        /// <summary>
        /// Replaces the single move to with new start point.
        /// </summary>
        public void ReplaceSingleMoveTo(IPathSegment segment)
        {
            // Replaces the first segment only; Closed is not recomputed.
            m_segments[0] = segment;
        }

        /// <summary>
        /// Determines whether this subpath consist of single move to segment.
        /// </summary>
        public bool HasSingleMoveTo()
        {
            // A lone Point segment counts as a move-to.
            return m_segments.Count == 1 && m_segments[0].Type == PathSegmentType.Point;
        }
    }
}
