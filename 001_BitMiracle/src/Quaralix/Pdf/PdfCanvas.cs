using System;

using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Draws lines, shapes, text and images on a page. The origin is the top-left corner of the
    /// page, y grows downwards and units are points; <see cref="Transform"/> changes that.
    /// </summary>
    public sealed partial class PdfCanvas
    {
        private readonly CanvasImpl m_canvas;
        private PdfPen m_pen;
        private PdfBrush m_brush;

        internal PdfCanvas(CanvasImpl canvas)
        {
            m_canvas = canvas;
        }

        /// <summary>
        /// The stroke settings used for lines and outlines.
        /// </summary>
        public PdfPen Pen
        {
            get
            {
                if (m_pen == null)
                    m_pen = new PdfPen(m_canvas);

                return m_pen;
            }
        }

        /// <summary>
        /// The fill settings used for shapes and text.
        /// </summary>
        public PdfBrush Brush
        {
            get
            {
                if (m_brush == null)
                    m_brush = new PdfBrush(m_canvas);

                return m_brush;
            }
        }

        /// <summary>
        /// The font text is drawn in; null until one is set.
        /// </summary>
        public PdfFont Font
        {
            get { return m_canvas.Font != null ? m_canvas.Font.Public : null; }
            set { m_canvas.Font = value != null ? value.Impl : null; }
        }

        /// <summary>
        /// The font size, in points. 12 by default.
        /// </summary>
        public double FontSize
        {
            get { return m_canvas.FontSize; }
            set { m_canvas.FontSize = value; }
        }

        /// <summary>
        /// The top-left corner of the next text drawn. Drawing text moves it to the end of that
        /// text.
        /// </summary>
        public PdfPoint TextPosition
        {
            get { return m_canvas.TextPosition; }
            set { m_canvas.TextPosition = value; }
        }

        /// <summary>
        /// The point lines are drawn from.
        /// </summary>
        public PdfPoint CurrentPosition
        {
            get { return m_canvas.CurrentPosition; }
            set { m_canvas.CurrentPosition = value; }
        }

        /// <summary>
        /// The transformation from the current coordinates to those of the page's canvas.
        /// </summary>
        public PdfMatrix TransformationMatrix
        {
            get { return m_canvas.TransformationMatrix; }
        }

        /// <summary>
        /// Saves the pen, brush, font, positions and transformation, for
        /// <see cref="RestoreState"/>.
        /// </summary>
        public void SaveState()
        {
            m_canvas.SaveState();
        }

        /// <summary>
        /// Restores the state saved by the matching <see cref="SaveState"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">No state is saved.</exception>
        public void RestoreState()
        {
            m_canvas.RestoreState();
        }

        /// <summary>
        /// Applies the matrix to the coordinates of everything drawn from now on, before the
        /// current transformation.
        /// </summary>
        public void Transform(PdfMatrix matrix)
        {
            m_canvas.Transform(matrix);
        }

        /// <summary>
        /// Moves the origin of the coordinates.
        /// </summary>
        public void TranslateTransform(double offsetX, double offsetY)
        {
            m_canvas.Transform(new PdfMatrix(1, 0, 0, 1, offsetX, offsetY));
        }

        /// <summary>
        /// Draws a line with the pen from the current position to the point, which becomes the
        /// current position.
        /// </summary>
        public void DrawLineTo(PdfPoint point)
        {
            m_canvas.DrawLineTo(point);
        }

        /// <summary>
        /// Draws a rectangle, with rounded corners when the radius is positive.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="cornerRadius">The radius of the corners; 0 for square ones.</param>
        /// <param name="mode">Whether to fill, stroke, or both.</param>
        public void DrawRectangle(PdfRectangle rectangle, double cornerRadius, PdfDrawMode mode)
        {
            m_canvas.DrawRectangle(rectangle, cornerRadius, mode);
        }

        /// <summary>
        /// Draws the text at the text position in the current font, size and brush, then moves
        /// the text position to the end of the text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="options">Options, such as the replacement of missing glyphs; may be
        /// null.</param>
        /// <exception cref="InvalidOperationException">No font is set.</exception>
        public void DrawString(string text, PdfStringDrawingOptions options)
        {
            m_canvas.DrawString(text, options);
        }

        /// <summary>
        /// Draws the image in a rectangle, turned about its top-left corner.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="x">The left of the rectangle.</param>
        /// <param name="y">The top of the rectangle.</param>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        /// <param name="angle">The rotation in degrees, clockwise on the page.</param>
        public void DrawImage(PdfImage image, double x, double y, double width, double height, double angle)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            m_canvas.DrawImage(image.InternalImage, x, y, width, height, angle);
        }
    }
}
