using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// The kinds of path segments: a move starts a subpath, a curve takes three points (two
    /// control points and the end), a close joins the subpath back to its start.
    /// </summary>
    internal enum PagePathSegment
    {
        MoveTo,
        LineTo,
        CurveTo,
        Close
    }

    /// <summary>
    /// A path built by the path operators, in the user space of the CTM that paints it.
    /// </summary>
    internal sealed partial class PagePath
    {
        private readonly List<PagePathSegment> m_segments = new List<PagePathSegment>();
        private readonly List<PdfPoint> m_points = new List<PdfPoint>();
        private PdfPoint m_start;
        private PdfPoint m_current;
        private bool m_hasCurrent;

        public List<PagePathSegment> Segments
        {
            get { return m_segments; }
        }

        /// <summary>
        /// The points of the segments in order: one for a move or a line, three for a curve,
        /// none for a close.
        /// </summary>
        public List<PdfPoint> Points
        {
            get { return m_points; }
        }

        public bool IsEmpty
        {
            get { return m_segments.Count == 0; }
        }

        public PdfPoint CurrentPoint
        {
            get { return m_current; }
        }

        public void MoveTo(double x, double y)
        {
            m_current = new PdfPoint(x, y);
            m_start = m_current;
            m_hasCurrent = true;
            m_segments.Add(PagePathSegment.MoveTo);
            m_points.Add(m_current);
        }

        /// <summary>
        /// A line without a current point starts a subpath at its end, as viewers do.
        /// </summary>
        public void LineTo(double x, double y)
        {
            if (!m_hasCurrent)
            {
                MoveTo(x, y);
                return;
            }

            m_current = new PdfPoint(x, y);
            m_segments.Add(PagePathSegment.LineTo);
            m_points.Add(m_current);
        }

        public void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            if (!m_hasCurrent)
                MoveTo(x1, y1);

            m_current = new PdfPoint(x3, y3);
            m_segments.Add(PagePathSegment.CurveTo);
            m_points.Add(new PdfPoint(x1, y1));
            m_points.Add(new PdfPoint(x2, y2));
            m_points.Add(m_current);
        }

        public void Close()
        {
            if (!m_hasCurrent)
                return;

            m_segments.Add(PagePathSegment.Close);
            m_current = m_start;
        }

        public void Rectangle(double x, double y, double width, double height)
        {
            MoveTo(x, y);
            LineTo(x + width, y);
            LineTo(x + width, y + height);
            LineTo(x, y + height);
            Close();
        }

        /// <summary>
        /// Appends the segments of another path, each point through the matrix.
        /// </summary>
        public void Append(PagePath path, PdfMatrix matrix)
        {
            int point = 0;
            foreach (PagePathSegment segment in path.m_segments)
            {
                switch (segment)
                {
                    case PagePathSegment.MoveTo:
                        PdfPoint p = matrix.Transform(path.m_points[point++]);
                        MoveTo(p.X, p.Y);
                        break;

                    case PagePathSegment.LineTo:
                        PdfPoint l = matrix.Transform(path.m_points[point++]);
                        LineTo(l.X, l.Y);
                        break;

                    case PagePathSegment.CurveTo:
                        PdfPoint c1 = matrix.Transform(path.m_points[point++]);
                        PdfPoint c2 = matrix.Transform(path.m_points[point++]);
                        PdfPoint c3 = matrix.Transform(path.m_points[point++]);
                        CurveTo(c1.X, c1.Y, c2.X, c2.Y, c3.X, c3.Y);
                        break;

                    case PagePathSegment.Close:
                        Close();
                        break;
                }
            }
        }
    }
}
