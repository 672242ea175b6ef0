using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Fonts;
using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Draws on a page by writing content-stream operators. The canvas space has its origin at
    /// the top-left corner of the page's crop box, with y growing downwards, in points; the flip
    /// into PDF space is put in front of the operators when the content is written.
    /// </summary>
    internal partial class CanvasImpl
    {
        /// <summary>
        /// Bézier control-point distance, as a fraction of the radius, for a quarter circle.
        /// </summary>
        private const double Kappa = 0.5522847498;

        private readonly IDocument m_document;
        private readonly PageImpl m_page;
        private readonly StringBuilder m_content = new StringBuilder();
        private readonly Stack<CanvasState> m_savedStates = new Stack<CanvasState>();
        private readonly Dictionary<string, string> m_extGStates = new Dictionary<string, string>();
        private CanvasState m_state = new CanvasState();
        private PdfStreamImpl m_contentStream;
        private PdfCanvas m_public;

        public CanvasImpl(IDocument document, PageImpl page)
        {
            m_document = document;
            m_page = page;
        }

        public PdfCanvas Public
        {
            get
            {
                if (m_public == null)
                    m_public = new PdfCanvas(this);

                return m_public;
            }
        }

        /// <summary>
        /// True when something was drawn since the canvas was made.
        /// </summary>
        public bool HasContent
        {
            get { return m_content.Length != 0; }
        }

        public PdfMatrix TransformationMatrix
        {
            get { return m_state.Matrix; }
        }

        public double LineWidth
        {
            get { return m_state.LineWidth; }
            set
            {
                m_state.LineWidth = value;
                append(format(value), "w");
            }
        }

        public ColorImpl ColorStroke
        {
            get { return m_state.StrokeColor; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                m_state.StrokeColor = value;
                appendLine(value.GetSetColorOperation(true));
            }
        }

        public ColorImpl ColorFill
        {
            get { return m_state.FillColor; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                m_state.FillColor = value;
                appendLine(value.GetSetColorOperation(false));
            }
        }

        /// <summary>
        /// The stroke opacity as a fraction, 0..1.
        /// </summary>
        public double OpacityStroke
        {
            get { return m_state.StrokeOpacity; }
            set
            {
                // An unchanged opacity needs no graphics state (nor PDF 1.4).
                if (clampFraction(value) == m_state.StrokeOpacity)
                    return;

                m_state.StrokeOpacity = clampFraction(value);
                setOpacity("CA", m_state.StrokeOpacity);
            }
        }

        /// <summary>
        /// The fill opacity as a fraction, 0..1.
        /// </summary>
        public double OpacityFill
        {
            get { return m_state.FillOpacity; }
            set
            {
                // An unchanged opacity needs no graphics state (nor PDF 1.4).
                if (clampFraction(value) == m_state.FillOpacity)
                    return;

                m_state.FillOpacity = clampFraction(value);
                setOpacity("ca", m_state.FillOpacity);
            }
        }

        public DashPatternImpl LineDash
        {
            get { return m_state.Dash; }
            set
            {
                DashPatternImpl dash = value ?? new DashPatternImpl(null, 0);
                m_state.Dash = dash;
                appendLine(dash.GetSetOperation());
            }
        }

        public FontImpl Font
        {
            get { return m_state.Font; }
            set { m_state.Font = value; }
        }

        public double FontSize
        {
            get { return m_state.FontSize; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "Font size must be positive.");

                m_state.FontSize = value;
            }
        }

        public PdfPoint TextPosition
        {
            get { return m_state.TextPosition; }
            set { m_state.TextPosition = value; }
        }

        public PdfPoint CurrentPosition
        {
            get { return m_state.CurrentPosition; }
            set { m_state.CurrentPosition = value; }
        }

        public void SaveState()
        {
            m_savedStates.Push(m_state.Clone());
            appendLine("q");
        }

        public void RestoreState()
        {
            if (m_savedStates.Count == 0)
                throw new InvalidOperationException("There is no saved state to restore.");

            m_state = m_savedStates.Pop();
            appendLine("Q");
        }

        /// <summary>
        /// Puts the matrix in front of the current transformation: it acts on coordinates first.
        /// </summary>
        public void Transform(PdfMatrix matrix)
        {
            if (matrix.IsIdentity)
                return;

            m_state.Matrix = matrix * m_state.Matrix;
            append(format(matrix.M11), format(matrix.M12), format(matrix.M21), format(matrix.M22),
                format(matrix.OffsetX), format(matrix.OffsetY), "cm");
        }

        public void DrawLineTo(PdfPoint point)
        {
            PdfPoint start = m_state.CurrentPosition;
            append(format(start.X), format(start.Y), "m");
            append(format(point.X), format(point.Y), "l");
            appendLine("S");
            m_state.CurrentPosition = point;
        }

        /// <summary>
        /// Draws a rectangle; with a positive radius its corners are rounded by quarter circles
        /// (the radius is limited to half the shorter side).
        /// </summary>
        public void DrawRectangle(PdfRectangle rect, double radius, PdfDrawMode mode)
        {
            if (rect == null)
                throw new ArgumentNullException("rect");

            // A negative width or height counts from the other edge.
            double x = Math.Min(rect.X, rect.X + rect.Width);
            double y = Math.Min(rect.Y, rect.Y + rect.Height);
            double w = Math.Abs(rect.Width);
            double h = Math.Abs(rect.Height);
            double r = Math.Min(radius, Math.Min(w, h) / 2);
            if (r <= 0)
            {
                append(format(x), format(y), format(w), format(h), "re");
            }
            else
            {
                double k = r * Kappa;
                double right = x + w;
                double bottom = y + h;
                append(format(x + r), format(y), "m");
                append(format(right - r), format(y), "l");
                append(format(right - r + k), format(y), format(right), format(y + r - k), format(right), format(y + r), "c");
                append(format(right), format(bottom - r), "l");
                append(format(right), format(bottom - r + k), format(right - r + k), format(bottom), format(right - r), format(bottom), "c");
                append(format(x + r), format(bottom), "l");
                append(format(x + r - k), format(bottom), format(x), format(bottom - r + k), format(x), format(bottom - r), "c");
                append(format(x), format(y + r), "l");
                append(format(x), format(y + r - k), format(x + r - k), format(y), format(x + r), format(y), "c");
                appendLine("h");
            }

            appendLine(getPaintOperator(mode));
        }

        /// <summary>
        /// Shows the text in the current font, size and fill colour with its top-left corner at
        /// the text position, and moves the text position to the end of the text. Characters the
        /// font has no glyph for are replaced by what the mapper gives, or dropped.
        /// </summary>
        public void DrawString(string text, PdfStringDrawingOptions options)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            FontImpl font = m_state.Font;
            if (font == null)
                throw new InvalidOperationException("The canvas has no font to draw text with.");

            text = MapMissingGlyphs(font, text, options != null ? options.MissingGlyphHandler : null);
            if (text.Length == 0)
                return;

            string fontName = getFontResourceName(font);
            byte[] encoded = font.EncodeText(text);
            double size = m_state.FontSize;
            PdfPoint position = m_state.TextPosition;
            double baseline = position.Y + getBaselineOffset(font, size);

            appendLine("BT");
            append("/" + fontName, format(size), "Tf");
            // The canvas space is flipped, so the text matrix flips the glyphs back upright.
            append("1 0 0 -1", format(position.X), format(baseline), "Tm");
            append("<" + StringUtils.ByteArrayToHex(encoded) + ">", "Tj");
            appendLine("ET");

            double width = font.GetTextWidth(text) * size / 1000;
            CreatedFont created = font as CreatedFont;
            double linePosition;
            double lineThickness;
            if (created != null && created.Underline && created.GetUnderlineMetrics(out linePosition, out lineThickness))
                drawTextLine(position.X, baseline, width, linePosition, lineThickness, size);

            if (created != null && created.Strikeout && created.GetStrikeoutMetrics(out linePosition, out lineThickness))
                drawTextLine(position.X, baseline, width, linePosition, lineThickness, size);

            m_state.TextPosition = new PdfPoint(position.X + width, position.Y);
        }

        /// <summary>
        /// Fills the underline or strikeout of text: a bar of the text's width centred on the
        /// position (in glyph space, above the baseline when positive).
        /// </summary>
        private void drawTextLine(double x, double baseline, double width, double position, double thickness, double fontSize)
        {
            double top = baseline - (position + thickness / 2) * fontSize / 1000;
            append(format(x), format(top), format(width), format(thickness * fontSize / 1000), "re");
            appendLine("f");
        }

        /// <summary>
        /// Draws the image in the rectangle with its top-left corner at (x, y), turned by the
        /// angle (in degrees) about that corner.
        /// </summary>
        public void DrawImage(ImageImpl image, double x, double y, double width, double height, double angle)
        {
            string name = getResources().AddXObject(m_document, image.DictionaryStream);

            appendLine("q");
            append("1 0 0 1", format(x), format(y), "cm");
            if (angle != 0)
            {
                double a = ArcFunctions.FromDegreeToRadian(angle);
                double c = Math.Cos(a);
                double s = Math.Sin(a);
                append(format(c), format(s), format(-s), format(c), "0 0", "cm");
            }

            // The image's unit square is mapped so that its first row is at the top.
            append(format(width), "0 0", format(-height), "0", format(height), "cm");
            append("/" + name, "Do");
            appendLine("Q");
        }

        /// <summary>
        /// Writes what was drawn into the page's content: a stream of the canvas after the
        /// page's own content, which is wrapped in q/Q so its state does not reach the canvas.
        /// Called before the document is saved; a later call rewrites the same stream.
        /// </summary>
        public void WriteContent()
        {
            if (!HasContent)
                return;

            PdfBox crop = m_page.CropBox;
            StringBuilder data = new StringBuilder();
            data.Append("1 0 0 -1 ");
            data.Append(format(crop.Left));
            data.Append(' ');
            data.Append(format(crop.Top));
            data.Append(" cm\n");
            data.Append(m_content.ToString());
            for (int i = 0; i < m_savedStates.Count; i++)
                data.Append("Q\n");

            MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(data.ToString()));
            if (m_contentStream != null)
            {
                m_contentStream.SetStream(m_document, stream, Filter.None);
                return;
            }

            m_contentStream = m_document.CreateAndRegisterStream(stream);
            PdfObjectImpl existing = m_page.Contents;
            PdfArrayImpl contents = new PdfArrayImpl();
            if (existing != null && !existing.IsNull)
            {
                PdfStreamImpl open = m_document.CreateAndRegisterStream(new MemoryStream(Encoding.ASCII.GetBytes("q\n")));
                PdfStreamImpl close = m_document.CreateAndRegisterStream(new MemoryStream(Encoding.ASCII.GetBytes("Q\n")));
                contents.Add(open);
                PdfArrayImpl existingArray = existing as PdfArrayImpl;
                if (existingArray != null)
                {
                    foreach (PdfObjectImpl item in existingArray)
                        contents.Add(item);
                }
                else
                {
                    contents.Add(existing);
                }

                contents.Add(close);
            }

            contents.Add(m_contentStream);
            m_page.Dictionary.Add("Contents", contents);
        }

        /// <summary>
        /// Replaces the characters the font has no glyph for: by the mapper's replacement when
        /// there is a mapper, otherwise they are left out.
        /// </summary>
        internal static string MapMissingGlyphs(FontImpl font, string text, PdfMissingGlyphMapper mapper)
        {
            StringBuilder result = null;
            for (int i = 0; i < text.Length; i++)
            {
                int codePoint = char.ConvertToUtf32(text, i);
                int length = char.IsSurrogatePair(text, i) ? 2 : 1;
                if (font.HasGlyph(codePoint))
                {
                    if (result != null)
                        result.Append(text, i, length);
                }
                else
                {
                    if (result == null)
                        result = new StringBuilder(text, 0, i, text.Length);

                    string replacement = mapper != null ? mapper.Map(font.Public, text.Substring(i, length)) : null;
                    if (!string.IsNullOrEmpty(replacement))
                        result.Append(replacement);
                }

                i += length - 1;
            }

            return result != null ? result.ToString() : text;
        }

        private static double getBaselineOffset(FontImpl font, double fontSize)
        {
            PdfFont publicFont = font.Public;
            return publicFont.TopSideBearing * publicFont.TransformationMatrix.M22 * fontSize;
        }

        private static string getPaintOperator(PdfDrawMode mode)
        {
            switch (mode)
            {
                case PdfDrawMode.Stroke:
                    return "S";
                case PdfDrawMode.FillAndStroke:
                    return "B";
                default:
                    return "f";
            }
        }

        private static double clampFraction(double value)
        {
            return Math.Max(0, Math.Min(1, value));
        }

        private static string format(double value)
        {
            double rounded = Math.Round(value, 4);
            if (rounded == 0)
                return "0";

            return rounded.ToString("0.####", CultureInfo.InvariantCulture);
        }

        private ResourceDictionary getResources()
        {
            return m_page.Resources ?? ResourceDictionary.CreateWithProcSet(m_page.Dictionary);
        }

        private string getFontResourceName(FontImpl font)
        {
            PdfDictionaryImpl fontDictionary = m_document.GetDictionary(font.GetResourceObject());
            ResourceDictionary resources = getResources();
            string name = resources.GetFontName(m_document, fontDictionary);
            if (name != null)
                return name;

            return resources.AddFont(m_document, fontDictionary, null);
        }

        /// <summary>
        /// Sets a stroke ("CA") or fill ("ca") opacity through an ExtGState of the page; one
        /// state is made per key and value.
        /// </summary>
        private void setOpacity(string key, double value)
        {
            // Transparency came with PDF 1.4.
            m_document.EnsureVersionIs(PdfVersion.Pdf14);
            string id = key + format(value);
            string name;
            if (!m_extGStates.TryGetValue(id, out name))
            {
                PdfDictionaryImpl state = new PdfDictionaryImpl();
                state.Add("Type", PdfNameImpl.CreateFromRawValue("ExtGState"));
                state.AddReal(key, value);
                m_document.Register(state);
                name = getResources().AddExtGState(m_document, state);
                m_extGStates.Add(id, name);
            }

            append("/" + name, "gs");
        }

        private void append(params string[] parts)
        {
            appendLine(string.Join(" ", parts));
        }

        private void appendLine(string line)
        {
            m_content.Append(line);
            m_content.Append('\n');
        }

        /// <summary>
        /// The drawing settings saved and restored with SaveState and RestoreState.
        /// </summary>
        private sealed class CanvasState
        {
            public PdfMatrix Matrix = PdfMatrix.Identity;
            public double LineWidth = 1;
            public ColorImpl StrokeColor = new GrayColorImpl(0);
            public ColorImpl FillColor = new GrayColorImpl(0);
            public double StrokeOpacity = 1;
            public double FillOpacity = 1;
            public DashPatternImpl Dash = new DashPatternImpl(null, 0);
            public FontImpl Font;
            public double FontSize = 12;
            public PdfPoint TextPosition;
            public PdfPoint CurrentPosition;

            public CanvasState Clone()
            {
                return (CanvasState)MemberwiseClone();
            }
        }
    }
}
