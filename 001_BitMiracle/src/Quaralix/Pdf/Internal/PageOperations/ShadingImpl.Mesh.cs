/*
 * Turns the stream data of a mesh shading (types 4 to 7) into triangles of valued vertices and
 * paints them into a pixel block. GetTriangles decodes the stream once and reads it with a bit
 * reader. By type, it builds triangles from free-form vertices linked by edge flags, from a
 * lattice of rows, or from Coons and tensor patches that are sampled on a grid and cut up. Each
 * vertex carries as many values as valueCount gives. renderMesh takes the cached triangles to
 * device space, interpolates the vertex values at each covered pixel centre and writes the result
 * of toArgb.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// A point of a mesh shading with its colour values (the function input, or the colour
    /// components).
    /// </summary>
    internal sealed partial class MeshVertex
    {
        public MeshVertex(double x, double y, double[] values)
        {
            X = x;
            Y = y;
            Values = values;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        /// <summary>
        /// Filled by the readers below with valueCount entries: one function input when the shading
        /// has functions, otherwise one value per colour component.
        /// </summary>
        public double[] Values { get; private set; }
    }

    internal sealed partial class ShadingImpl
    {
        /// <summary>
        /// Each patch is sampled in 12 steps along u and v: a 13 by 13 vertex grid, or 12 * 12 * 2
        /// = 288 triangles per patch.
        /// </summary>
        private const int PatchSteps = 12;

        /// <summary>
        /// The triangles of a mesh shading (types 4 to 7; patches are cut into triangles).
        /// </summary>
        public List<MeshVertex[]> GetTriangles()
        {
            // Built on the first call and cached. Later calls return the same list, even when it
            // stayed empty because the dictionary is not a stream.
            if (m_triangles == null)
            {
                m_triangles = new List<MeshVertex[]>();
                PdfStreamImpl stream = m_dictionary as PdfStreamImpl;
                if (stream != null)
                {
                    // The decoded data is copied into one byte array so the bit reader can index
                    // any byte.
                    MemoryStream data = new MemoryStream();
                    stream.GetDecodedStream(m_document).CopyTo(data);
                    MeshReader reader = new MeshReader(data.ToArray());
                    // Type 4 is free-form and 5 is a lattice; any other type is read as patches.
                    if (m_type == 4)
                        readFreeForm(reader);
                    else if (m_type == 5)
                        readLattice(reader);
                    else
                        readPatches(reader);
                }
            }

            return m_triangles;
        }

        private int getInt(string key, int defaultValue)
        {
            PdfNumberImpl number = m_document.GetNumber(m_dictionary[key]);
            return number != null ? (int)number.IntValue : defaultValue;
        }

        private int valueCount
        {
            // With functions each vertex has one value, the function input; otherwise one per
            // component, e.g. 3 for an RGB space.
            get { return m_functions.Count != 0 ? 1 : m_colorSpace.ComponentCount; }
        }

        private MeshVertex readVertex(MeshReader reader, double[] decode)
        {
            // Decode pairs by position: x uses entries 0 and 1, y uses entries 2 and 3, and value
            // i uses entries 4 + 2i and 5 + 2i.
            int coordBits = getInt("BitsPerCoordinate", 16);
            int compBits = getInt("BitsPerComponent", 8);
            double x = reader.Read(coordBits, decode, 0);
            double y = reader.Read(coordBits, decode, 2);
            double[] values = new double[valueCount];
            for (int i = 0; i < values.Length; i++)
                values[i] = reader.Read(compBits, decode, 4 + i * 2);

            return new MeshVertex(x, y, values);
        }

        private double[] getDecode()
        {
            PdfArrayImpl decode = m_document.GetArray(m_dictionary["Decode"]);
            // With an empty decode array, Read returns the raw integers unmapped.
            return decode != null ? decode.ToDoubles(m_document) : new double[0];
        }

        private void readFreeForm(MeshReader reader)
        {
            double[] decode = getDecode();
            int flagBits = getInt("BitsPerFlag", 8);
            List<MeshVertex> pending = new List<MeshVertex>();
            MeshVertex a = null, b = null, c = null;
            while (reader.HasData)
            {
                // Every vertex, its flag included, starts on a byte boundary, because of the
                // AlignToByte below.
                int flag = reader.ReadBits(flagBits);
                MeshVertex v = readVertex(reader, decode);
                reader.AlignToByte();
                // A vertex cut short by the end of data was read with zero bits; Overrun catches
                // this, so it is dropped.
                if (reader.Overrun)
                    break;

                // A triangle is started fresh when one is still being collected, when the flag is
                // 0, or when none has been finished yet. Otherwise flag 1 keeps edge b–c and any
                // other flag keeps edge a–c. E.g. flags 0,0,0,1,2 on v1..v5 give (v1,v2,v3),
                // (v2,v3,v4), (v2,v4,v5).
                if (pending.Count != 0 || flag == 0 || c == null)
                {
                    // A new triangle: this vertex and the next two (their flags do not count).
                    pending.Add(v);
                    if (pending.Count < 3)
                        continue;

                    a = pending[0];
                    b = pending[1];
                    c = pending[2];
                    pending.Clear();
                }
                else if (flag == 1)
                {
                    a = b;
                    b = c;
                    c = v;
                }
                else
                {
                    b = c;
                    c = v;
                }

                m_triangles.Add(new MeshVertex[] { a, b, c });
            }
        }

        private void readLattice(MeshReader reader)
        {
            double[] decode = getDecode();
            // Rows of perRow vertices follow each other. Each pair of neighbouring rows is cut
            // into quads of two triangles, e.g. 3 per row gives 4 triangles between two rows.
            int perRow = getInt("VerticesPerRow", 2);
            List<MeshVertex> previous = null;
            while (reader.HasData)
            {
                List<MeshVertex> row = new List<MeshVertex>();
                for (int i = 0; i < perRow && reader.HasData; i++)
                {
                    row.Add(readVertex(reader, decode));
                    reader.AlignToByte();
                }

                // A last row with fewer vertices than perRow is dropped.
                if (row.Count < perRow)
                    break;

                if (previous != null)
                {
                    // Quad i spans previous[i], previous[i+1], row[i+1], row[i], and is split
                    // along the diagonal previous[i+1]–row[i].
                    for (int i = 0; i + 1 < perRow; i++)
                    {
                        m_triangles.Add(new MeshVertex[] { previous[i], previous[i + 1], row[i] });
                        m_triangles.Add(new MeshVertex[] { previous[i + 1], row[i + 1], row[i] });
                    }
                }

                previous = row;
            }
        }

        /// <summary>
        /// Coons (type 6) and tensor-product (type 7) patches: the 16 control points in the order
        /// p00 p01 p02 p03 p13 p23 p33 p32 p31 p30 p20 p10 p11 p12 p22 p21, and the colours of
        /// the corners p00, p03, p33, p30.
        /// </summary>
        private void readPatches(MeshReader reader)
        {
            double[] decode = getDecode();
            int flagBits = getInt("BitsPerFlag", 8);
            int coordBits = getInt("BitsPerCoordinate", 16);
            int compBits = getInt("BitsPerComponent", 8);
            // Type 6 carries only the 12 boundary points, and addCoonsInterior derives the four
            // interior ones; type 7 carries all 16.
            int pointCount = m_type == 6 ? 12 : 16;
            PdfPoint[] prevPoints = null;
            double[][] prevColors = null;

            while (reader.HasData)
            {
                int flag = reader.ReadBits(flagBits);
                // A patch that continues an edge needs a previous patch, so data that opens with a
                // nonzero flag ends reading.
                if (flag != 0 && prevPoints == null)
                    break;

                PdfPoint[] points = new PdfPoint[16];
                double[][] colors = new double[4][];
                int firstPoint = 0;
                int firstColor = 0;
                if (flag != 0)
                {
                    // The shared edge of the previous patch becomes p00..p03.
                    int[] edge;
                    int[] edgeColors;
                    // Flag 1 reuses edge p03..p33 with the colours of p03 and p33, flag 2 reuses
                    // edge p33..p30, and any other nonzero flag reuses edge p30..p00.
                    if (flag == 1)
                    {
                        edge = new int[] { 3, 4, 5, 6 };
                        edgeColors = new int[] { 1, 2 };
                    }
                    else if (flag == 2)
                    {
                        edge = new int[] { 6, 7, 8, 9 };
                        edgeColors = new int[] { 2, 3 };
                    }
                    else
                    {
                        edge = new int[] { 9, 10, 11, 0 };
                        edgeColors = new int[] { 3, 0 };
                    }

                    for (int i = 0; i < 4; i++)
                        points[i] = prevPoints[edge[i]];

                    colors[0] = prevColors[edgeColors[0]];
                    colors[1] = prevColors[edgeColors[1]];
                    // Such a patch reads only 8 points for type 6 or 12 for type 7, plus 2
                    // colours.
                    firstPoint = 4;
                    firstColor = 2;
                }

                for (int i = firstPoint; i < pointCount; i++)
                {
                    double x = reader.Read(coordBits, decode, 0);
                    double y = reader.Read(coordBits, decode, 2);
                    points[i] = new PdfPoint(x, y);
                }

                for (int i = firstColor; i < 4; i++)
                {
                    colors[i] = new double[valueCount];
                    for (int c = 0; c < colors[i].Length; c++)
                        colors[i][c] = reader.Read(compBits, decode, 4 + c * 2);
                }

                // Unlike free-form vertices, a patch is aligned only at its end; the flag, points
                // and colours inside it are packed without gaps.
                reader.AlignToByte();
                if (reader.Overrun)
                    break;

                if (m_type == 6)
                    addCoonsInterior(points);

                addPatch(points, colors);
                // Kept so that the next patch can take its shared edge from here.
                prevPoints = points;
                prevColors = colors;
            }
        }

        /// <summary>
        /// Derives p11, p12, p22, p21 from the 12 boundary points, so that addPatch can evaluate a
        /// Coons patch as a tensor-product one.
        /// </summary>
        private static void addCoonsInterior(PdfPoint[] p)
        {
            // Names by grid position: p00=0 p01=1 p02=2 p03=3 p13=4 p23=5 p33=6 p32=7 p31=8
            // p30=9 p20=10 p10=11; interior p11=12 p12=13 p22=14 p21=15.
            p[12] = interior(p[0], p[1], p[11], p[3], p[9], p[8], p[4], p[6]);
            p[13] = interior(p[3], p[2], p[4], p[0], p[6], p[7], p[11], p[9]);
            p[14] = interior(p[6], p[7], p[5], p[9], p[3], p[10], p[2], p[0]);
            p[15] = interior(p[9], p[8], p[10], p[6], p[0], p[5], p[1], p[3]);
        }

        private static PdfPoint interior(PdfPoint corner, PdfPoint n1, PdfPoint n2, PdfPoint far1,
            PdfPoint far2, PdfPoint m1, PdfPoint m2, PdfPoint opposite)
        {
            // For p11 this is (-4 p00 + 6 (p01 + p10) - 2 (p03 + p30) + 3 (p13 + p31) - p33) / 9;
            // the weights sum to 9. Flat check with pij = (i, j): x = (0 + 6 - 6 + 12 - 3) / 9 =
            // 1.
            double x = (-4 * corner.X + 6 * (n1.X + n2.X) - 2 * (far1.X + far2.X) + 3 * (m1.X + m2.X) - opposite.X) / 9;
            double y = (-4 * corner.Y + 6 * (n1.Y + n2.Y) - 2 * (far1.Y + far2.Y) + 3 * (m1.Y + m2.Y) - opposite.Y) / 9;
            return new PdfPoint(x, y);
        }

        private void addPatch(PdfPoint[] p, double[][] colors)
        {
            // grid[i, j]: i along u (p0j to p3j), j along v (pi0 to pi3).
            PdfPoint[,] grid = new PdfPoint[4, 4];
            grid[0, 0] = p[0]; grid[0, 1] = p[1]; grid[0, 2] = p[2]; grid[0, 3] = p[3];
            grid[1, 3] = p[4]; grid[2, 3] = p[5]; grid[3, 3] = p[6]; grid[3, 2] = p[7];
            grid[3, 1] = p[8]; grid[3, 0] = p[9]; grid[2, 0] = p[10]; grid[1, 0] = p[11];
            grid[1, 1] = p[12]; grid[1, 2] = p[13]; grid[2, 2] = p[14]; grid[2, 1] = p[15];

            // Vertex [iu, iv] lies at u = iu / 12, v = iv / 12.
            MeshVertex[,] vertices = new MeshVertex[PatchSteps + 1, PatchSteps + 1];
            for (int iu = 0; iu <= PatchSteps; iu++)
            {
                double u = (double)iu / PatchSteps;
                for (int iv = 0; iv <= PatchSteps; iv++)
                {
                    double v = (double)iv / PatchSteps;
                    double x = 0, y = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        double bu = bernstein(i, u);
                        for (int j = 0; j < 4; j++)
                        {
                            // Tensor-product Bézier: the sum of grid[i, j] weighted by
                            // B_i(u)·B_j(v). At u = v = 0 only grid[0, 0] has weight, so the four
                            // corners land exactly on p00, p03, p33, p30.
                            double w = bu * bernstein(j, v);
                            x += grid[i, j].X * w;
                            y += grid[i, j].Y * w;
                        }
                    }

                    // Corner colours: c00 at (0,0), c03 at (0,1), c33 at (1,1), c30 at (1,0).
                    double[] values = new double[colors[0].Length];
                    for (int c = 0; c < values.Length; c++)
                    {
                        // Bilinear in u and v from the corner colours alone, so the colour ignores
                        // how the edges curve; at (0.5, 0.5) each corner weighs 0.25.
                        values[c] = (1 - u) * (1 - v) * colors[0][c] + (1 - u) * v * colors[1][c]
                            + u * v * colors[2][c] + u * (1 - v) * colors[3][c];
                    }

                    vertices[iu, iv] = new MeshVertex(x, y, values);
                }
            }

            for (int iu = 0; iu < PatchSteps; iu++)
            {
                for (int iv = 0; iv < PatchSteps; iv++)
                {
                    // Each grid cell gives two triangles that share the diagonal from [iu+1, iv]
                    // to [iu, iv+1].
                    m_triangles.Add(new MeshVertex[] { vertices[iu, iv], vertices[iu + 1, iv], vertices[iu, iv + 1] });
                    m_triangles.Add(new MeshVertex[] { vertices[iu + 1, iv], vertices[iu + 1, iv + 1], vertices[iu, iv + 1] });
                }
            }
        }

        private static double bernstein(int i, double t)
        {
            switch (i)
            {
                // Cubic Bernstein weights; for any t they sum to 1, e.g. at t = 0.5 they are
                // 0.125, 0.375, 0.375, 0.125.
                case 0: return (1 - t) * (1 - t) * (1 - t);
                case 1: return 3 * t * (1 - t) * (1 - t);
                case 2: return 3 * t * t * (1 - t);
                default: return t * t * t;
            }
        }

        /// <summary>
        /// pixels is a width by height block, row by row, whose first entry is device pixel (left,
        /// top).
        /// </summary>
        private void renderMesh(PdfMatrix toDevice, int left, int top, int width, int height, int[] pixels)
        {
            int count = valueCount;
            // One buffer is reused for every pixel.
            double[] values = new double[count];
            foreach (MeshVertex[] triangle in GetTriangles())
            {
                PdfPoint a = toDevice.Transform(triangle[0].X, triangle[0].Y);
                PdfPoint b = toDevice.Transform(triangle[1].X, triangle[1].Y);
                PdfPoint c = toDevice.Transform(triangle[2].X, triangle[2].Y);
                // This is twice the signed area of the device triangle. Near-zero triangles are
                // skipped, because the weights divide by it.
                double area = (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y);
                if (Math.Abs(area) < 1e-9)
                    continue;

                // The triangle's bounding box is clamped to the block; when it lies outside, the
                // loops do not run.
                int x0 = Math.Max(left, (int)Math.Floor(Math.Min(a.X, Math.Min(b.X, c.X))));
                int x1 = Math.Min(left + width - 1, (int)Math.Ceiling(Math.Max(a.X, Math.Max(b.X, c.X))));
                int y0 = Math.Max(top, (int)Math.Floor(Math.Min(a.Y, Math.Min(b.Y, c.Y))));
                int y1 = Math.Min(top + height - 1, (int)Math.Ceiling(Math.Max(a.Y, Math.Max(b.Y, c.Y))));
                for (int y = y0; y <= y1; y++)
                {
                    double py = y + 0.5;
                    for (int x = x0; x <= x1; x++)
                    {
                        double px = x + 0.5;
                        // Barycentric weights: each sub-triangle's signed area over the whole
                        // signed area, so they are all positive inside whichever way the triangle
                        // winds. At vertex a, wa = 1 and wb = 0.
                        double wa = ((b.X - px) * (c.Y - py) - (c.X - px) * (b.Y - py)) / area;
                        double wb = ((c.X - px) * (a.Y - py) - (a.X - px) * (c.Y - py)) / area;
                        double wc = 1 - wa - wb;
                        // This small negative tolerance keeps a pixel centre that lies on an edge
                        // shared by two triangles from being missed by both.
                        const double edge = -1e-6;
                        if (wa < edge || wb < edge || wc < edge)
                            continue;

                        for (int i = 0; i < count; i++)
                            values[i] = wa * triangle[0].Values[i] + wb * triangle[1].Values[i] + wc * triangle[2].Values[i];

                        // When triangles cover the same pixel, the later one in the list
                        // overwrites the earlier.
                        pixels[(y - top) * width + (x - left)] = toArgb(values);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the bit-packed values of a mesh stream, most significant bit first.
        /// </summary>
        private sealed class MeshReader
        {
            private readonly byte[] m_data;
            private long m_bitPosition;

            public MeshReader(byte[] data)
            {
                m_data = data;
            }

            public bool HasData
            {
                get { return m_bitPosition < (long)m_data.Length * 8; }
            }

            public bool Overrun
            {
                // Reads past the end still move the position forward, so this shows that a read
                // ran off the data.
                get { return m_bitPosition > (long)m_data.Length * 8; }
            }

            public int ReadBits(int count)
            {
                long value = 0;
                for (int i = 0; i < count; i++)
                {
                    long byteIndex = m_bitPosition >> 3;
                    int bit = 0;
                    // Bits beyond the data read as 0.
                    if (byteIndex < m_data.Length)
                        bit = (m_data[byteIndex] >> (7 - (int)(m_bitPosition & 7))) & 1;

                    value = (value << 1) | (uint)bit;
                    m_bitPosition++;
                }

                return (int)value;
            }

            /// <summary>
            /// A value of the given bits mapped through the decode pair at the index.
            /// </summary>
            public double Read(int bits, double[] decode, int index)
            {
                long raw = 0;
                // Bits are read in pieces of at most 16 so each ReadBits result fits an int. E.g.
                // 32 bits are two reads of 16, shifted together in a long.
                for (int i = 0; i < bits; i += 16)
                {
                    int chunk = Math.Min(16, bits - i);
                    raw = (raw << chunk) | (uint)ReadBits(chunk);
                }

                // With no decode pair at this index, the raw integer is returned.
                if (index + 1 >= decode.Length)
                    return raw;

                double max = Math.Pow(2, bits) - 1;
                // Maps 0..2^bits - 1 linearly onto the pair. With 8 bits and [0, 1], raw 255 gives
                // 1 and raw 128 gives about 0.502.
                return decode[index] + raw * (decode[index + 1] - decode[index]) / max;
            }

            public void AlignToByte()
            {
                // Rounds up to a multiple of 8: position 13 becomes 16, and 16 stays 16.
                m_bitPosition = (m_bitPosition + 7) & ~7L;
            }
        }
    }
}
