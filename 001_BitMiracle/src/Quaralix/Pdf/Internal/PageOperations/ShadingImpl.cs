/*
 * Turns a shading dictionary into a source of colours and rasterizes it into ARGB device pixels.
 * The constructor reads the type, colour space, functions, Coords, Domain, Extend and Matrix. It
 * rejects types outside 1 to 7, and axial or radial shadings without enough Coords. Render hands
 * types 4 and up to renderMesh; for types 1 to 3 it maps each pixel centre back into shading space
 * and colours it with getColor. Type 1 runs the functions directly on coordinates taken through
 * m_functionInverse, which Render sets first. Types 2 and 3 reduce each point to a parameter s and
 * read a colour table built once over the Domain.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Functions;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// A shading dictionary (types 1 to 7) that gives colours at points of shading space, and
    /// renders itself into a raster of device pixels.
    /// </summary>
    internal sealed partial class ShadingImpl
    {
        /// <summary>
        /// Steps across the Domain in the axial and radial colour table; the table holds LookupSize
        /// + 1 entries, so both ends of the Domain get an exact entry.
        /// </summary>
        private const int LookupSize = 1024;

        private readonly IDocument m_document;
        private readonly PdfDictionaryImpl m_dictionary;
        private readonly int m_type;
        private readonly ColorSpaceImpl m_colorSpace;
        private readonly List<FunctionImpl> m_functions = new List<FunctionImpl>();
        private readonly double[] m_coords;
        private readonly double[] m_domain;
        private readonly bool m_extendStart;
        private readonly bool m_extendEnd;
        private readonly PdfMatrix m_functionMatrix = PdfMatrix.Identity;
        /// <summary>
        /// Stays identity until Render stores the inverted function matrix, before any type 1 pixel
        /// is coloured.
        /// </summary>
        private PdfMatrix m_functionInverse = PdfMatrix.Identity;
        /// <summary>
        /// Built by the first lookup call and reused by every later one.
        /// </summary>
        private int[] m_lookup;
        private List<MeshVertex[]> m_triangles;

        public ShadingImpl(IDocument document, ResourceDictionary resources, PdfObjectImpl shadingObject)
        {
            m_document = document;
            m_dictionary = document.GetDictionary(shadingObject);
            if (m_dictionary == null)
                throw new PdfException("The shading is not a dictionary.");

            PdfNumberImpl type = document.GetNumber(m_dictionary["ShadingType"]);
            // A missing ShadingType gives 0, which the type check at the end of the constructor
            // rejects.
            m_type = type != null ? (int)type.IntValue : 0;
            m_colorSpace = CanvasPainter.ResolveColorSpace(document, resources, m_dictionary["ColorSpace"]);
            if (m_colorSpace == null)
                throw new PdfException("The shading has no colour space.");

            PdfObjectImpl function = document.GetDirectObject(m_dictionary["Function"]);
            PdfArrayImpl functions = function as PdfArrayImpl;
            if (functions != null)
            {
                for (int i = 0; i < functions.Count; i++)
                    addFunction(functions[i]);
            }
            else if (function != null)
            {
                addFunction(function);
            }

            PdfArrayImpl coords = document.GetArray(m_dictionary["Coords"]);
            m_coords = coords != null ? coords.ToDoubles(document) : null;

            PdfArrayImpl domain = document.GetArray(m_dictionary["Domain"]);
            // The default Domain for type 1 is x range then y range, [0 1 0 1]; every other type
            // takes a single parameter range, [0 1].
            m_domain = domain != null ? domain.ToDoubles(document) : (m_type == 1 ? new double[] { 0, 1, 0, 1 } : new double[] { 0, 1 });

            PdfArrayImpl extend = document.GetArray(m_dictionary["Extend"]);
            // An Extend array of any other length leaves both flags false.
            if (extend != null && extend.Count == 2)
            {
                PdfBooleanImpl e0 = document.GetBool(extend[0]);
                PdfBooleanImpl e1 = document.GetBool(extend[1]);
                m_extendStart = e0 != null && e0.Value;
                m_extendEnd = e1 != null && e1.Value;
            }

            PdfArrayImpl matrix = document.GetArray(m_dictionary["Matrix"]);
            if (matrix != null && matrix.Count == 6)
            {
                double[] m = matrix.ToDoubles(document);
                m_functionMatrix = new PdfMatrix(m[0], m[1], m[2], m[3], m[4], m[5]);
            }

            // Axial needs x0 y0 x1 y1 (4 numbers), radial x0 y0 r0 x1 y1 r1 (6 numbers).
            if ((m_type == 2 || m_type == 3) && (m_coords == null || m_coords.Length < (m_type == 2 ? 4 : 6)))
                throw new PdfException("The shading has no Coords.");

            if (m_type < 1 || m_type > 7)
                throw new PdfException("Unsupported shading type " + m_type);
        }

        /// <summary>
        /// The BBox of the shading, in shading space, or null.
        /// </summary>
        public PdfRectangle BBox
        {
            get
            {
                PdfArrayImpl box = m_document.GetArray(m_dictionary["BBox"]);
                if (box == null || box.Count != 4)
                    return null;

                double[] b = box.ToDoubles(m_document);
                return new PdfRectangle(Math.Min(b[0], b[2]), Math.Min(b[1], b[3]),
                    Math.Abs(b[2] - b[0]), Math.Abs(b[3] - b[1]));
            }
        }

        /// <summary>
        /// Renders the shading into ARGB pixels (alpha 0 where the shading paints nothing) of the
        /// device rectangle at (left, top) of the given size; the matrix maps shading space to
        /// device pixels.
        /// </summary>
        public int[] Render(PdfMatrix shadingToDevice, int left, int top, int width, int height)
        {
            // A fresh array is all zeros, so every pixel left untouched stays transparent.
            int[] pixels = new int[width * height];
            if (m_type >= 4)
            {
                renderMesh(shadingToDevice, left, top, width, height, pixels);
                return pixels;
            }

            // A matrix that cannot be inverted paints nothing.
            PdfMatrix inverse = shadingToDevice;
            PdfMatrix functionInverse = m_functionMatrix;
            // Only type 1 uses the function inverse, yet if either matrix fails to invert, the
            // result is all transparent.
            if (!tryInvert(ref inverse) || !tryInvert(ref functionInverse))
                return pixels;

            m_functionInverse = functionInverse;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Samples each device pixel at its centre, so pixel (left + x, top + y) is
                    // read at +0.5 on both axes.
                    PdfPoint p = inverse.Transform(left + x + 0.5, top + y + 0.5);
                    pixels[y * width + x] = getColor(p.X, p.Y);
                }
            }

            return pixels;
        }

        private static bool tryInvert(ref PdfMatrix matrix)
        {
            double det = matrix.Determinant;
            // A zero, NaN or infinite determinant counts as not invertible, and the matrix is left
            // unchanged.
            if (det == 0 || double.IsNaN(det) || double.IsInfinity(det))
                return false;

            matrix.Invert();
            return true;
        }

        private void addFunction(PdfObjectImpl functionObject)
        {
            PdfDictionaryImpl dict = m_document.GetDictionary(functionObject);
            if (dict == null)
                return;

            FunctionImpl function = FunctionImpl.Create(dict, m_document);
            if (function != null)
                m_functions.Add(function);
        }

        /// <summary>
        /// The colour components for function inputs (or the components themselves when the
        /// shading has no function), as opaque ARGB.
        /// </summary>
        private int toArgb(double[] input)
        {
            double[] components;
            if (m_functions.Count == 0)
            {
                components = input;
            }
            else if (m_functions.Count == 1)
            {
                // Each function call gets its own copy of the input, so a function that writes
                // into its argument cannot disturb the caller's array.
                components = m_functions[0].Calculate((double[])input.Clone());
            }
            else
            {
                components = new double[m_functions.Count];
                for (int i = 0; i < m_functions.Count; i++)
                    components[i] = m_functions[i].Calculate((double[])input.Clone())[0];
            }

            double[] rgb = m_colorSpace.ToRgb(components);
            int r = toByte(rgb[0]);
            int g = toByte(rgb[1]);
            int b = toByte(rgb[2]);
            // Alpha 0xFF goes in the top byte, then R, G, B; rgb (1, 0.5, 0) gives 255, 128 (127.5
            // rounds to even), 0, so the pixel is 0xFFFF8000.
            return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
        }

        private static int toByte(double value)
        {
            // Clamps to [0, 1] before scaling, so out-of-range colour values saturate instead of
            // wrapping.
            return (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
        }

        private int getColor(double x, double y)
        {
            if (m_type == 1)
            {
                PdfPoint p = m_functionInverse.Transform(x, y);
                // Points outside the function Domain are painted transparent.
                if (p.X < m_domain[0] || p.X > m_domain[1] || p.Y < m_domain[2] || p.Y > m_domain[3])
                    return 0;

                return toArgb(new double[] { p.X, p.Y });
            }

            double s;
            if (m_type == 2)
            {
                double dx = m_coords[2] - m_coords[0];
                double dy = m_coords[3] - m_coords[1];
                double length = dx * dx + dy * dy;
                // Projects the point onto the axis, giving 0 at the start and 1 at the end. With
                // Coords (0,0,10,0) and point (2.5, 7), dx is 10, length is 100 and s is 25 / 100
                // = 0.25. A zero-length axis gives s = 0.
                s = length == 0 ? 0 : ((x - m_coords[0]) * dx + (y - m_coords[1]) * dy) / length;
            }
            else if (!radialParameter(x, y, out s))
            {
                return 0;
            }

            // Outside [0, 1], the matching Extend flag chooses between clamping to the end colour
            // and painting nothing.
            if (s < 0)
            {
                if (!m_extendStart)
                    return 0;

                s = 0;
            }
            else if (s > 1)
            {
                if (!m_extendEnd)
                    return 0;

                s = 1;
            }

            return lookup(s);
        }

        /// <summary>
        /// The largest s whose circle passes through the point with a radius of at least zero,
        /// within [0, 1] or a range the Extend entries open.
        /// </summary>
        private bool radialParameter(double x, double y, out double s)
        {
            double x0 = m_coords[0], y0 = m_coords[1], r0 = m_coords[2];
            double cdx = m_coords[3] - x0, cdy = m_coords[4] - y0, dr = m_coords[5] - r0;
            double pdx = x - x0, pdy = y - y0;

            // The circle at s has centre (x0 + s·cdx, y0 + s·cdy) and radius r0 + s·dr. Putting
            // the point on it gives a·s² − 2b·s + c = 0, whose roots are (b ± √(b² − ac)) / a.
            double a = cdx * cdx + cdy * cdy - dr * dr;
            double b = pdx * cdx + pdy * cdy + r0 * dr;
            double c = pdx * pdx + pdy * pdy - r0 * r0;

            double[] candidates;
            // When a is about zero, the equation is linear, −2b·s + c = 0, so s = c / 2b.
            if (Math.Abs(a) < 1e-12)
            {
                // When a and b are both about zero, no single s can be found, so nothing is
                // painted.
                if (Math.Abs(b) < 1e-12)
                {
                    s = 0;
                    return false;
                }

                candidates = new double[] { c / (2 * b) };
            }
            else
            {
                double disc = b * b - a * c;
                // A negative discriminant means no circle passes through the point.
                if (disc < 0)
                {
                    s = 0;
                    return false;
                }

                double root = Math.Sqrt(disc);
                double s1 = (b + root) / a;
                double s2 = (b - root) / a;
                // The larger root is tried first, so where circles overlap, the one with the
                // greater s wins.
                candidates = new double[] { Math.Max(s1, s2), Math.Min(s1, s2) };
            }

            foreach (double candidate in candidates)
            {
                // A candidate whose circle has a negative radius is skipped.
                if (r0 + candidate * dr < 0)
                    continue;

                // A candidate below 0 or above 1 is accepted only when the matching Extend flag is
                // set; getColor then clamps it.
                if ((candidate >= 0 || m_extendStart) && (candidate <= 1 || m_extendEnd))
                {
                    s = candidate;
                    return true;
                }
            }

            s = 0;
            return false;
        }

        private int lookup(double s)
        {
            if (m_lookup == null)
            {
                m_lookup = new int[LookupSize + 1];
                for (int i = 0; i <= LookupSize; i++)
                {
                    // Entry i stands for t = d0 + (d1 − d0) · i / 1024; with Domain [0 1], entry
                    // 512 gives t = 0.5.
                    double t = m_domain[0] + (m_domain[1] - m_domain[0]) * i / LookupSize;
                    m_lookup[i] = toArgb(new double[] { t });
                }
            }

            // getColor has already clamped s into [0, 1], and rounding picks the nearest entry; s
            // = 0.25 reads index 256.
            return m_lookup[(int)Math.Round(s * LookupSize)];
        }
    }
}
