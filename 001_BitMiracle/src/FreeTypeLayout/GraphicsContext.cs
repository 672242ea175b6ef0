using System.Drawing;
using System.Drawing.Drawing2D;

using BitMiracle.FreeType.Classic;
using BitMiracle.Quaralix.Pdf.Internal.Drawing;

namespace BitMiracle.FreeTypeLayout
{
	/// <summary>
	/// Draws font text onto a GDI+ surface by filling the glyph outlines.
	/// </summary>
	internal static partial class GraphicsContext
	{
		/// <summary>
		/// Fills the glyphs of the text with the brush, the first glyph's origin at (x, y) on the
		/// baseline. The size is in points, as for a GDI+ font, and the glyphs grow toward negative
		/// y, as GDI+ text does. Glyphs are placed by their advances plus the face's kerning.
		/// </summary>
		public static void DrawFromBaseline(FontText text, double size, Graphics graphics, float x, float y, Brush brush)
		{
			FT_Face face = text.Face.Impl;

			// Outlines and advances are taken in font units and scaled here, so that small sizes
			// keep the font's full precision.
			float pointsX = (float)size;
			float pointsY = (float)size;
			pointToUnits(graphics, ref pointsX, ref pointsY);
			double scaleX = pointsX / face.Units_per_EM;
			double scaleY = pointsY / face.Units_per_EM;

			using (GraphicsPath path = new GraphicsPath(FillMode.Winding))
			{
				bool hasKerning = face.FT_HAS_KERNING();
				double penX = 0;
				int[] indexes = text.GetGlyphIndexes();
				for (int i = 0; i < indexes.Length; i++)
				{
					int index = indexes[i];
					if (FT_Face.FT_Load_Glyph(face, index, (int)FT_Face.FT_LOAD_NO_SCALE) != 0)
						continue;

					PathBuilder builder = new PathBuilder(path, x + penX * scaleX, y, scaleX, scaleY);
					FT_Outline_Funcs funcs = new FT_Outline_Funcs(
						builder.MoveTo, builder.LineTo, builder.ConicTo, builder.CubicTo, 0, 0);
					face.Glyph.Outline.FT_Outline_Decompose(funcs, null);
					path.CloseAllFigures();

					int advance = face.Glyph.Advance.X;
					if (hasKerning && i < indexes.Length - 1)
					{
						FT_Vector kerning;
						if (FT_Face.FT_Get_Kerning(face, index, indexes[i + 1],
							(int)FT.FT_Kerning_Mode.FT_KERNING_UNSCALED, out kerning) == 0)
						{
							advance += kerning.X;
						}
					}

					penX += advance;
				}

				if (path.PointCount != 0)
					graphics.FillPath(brush, path);
			}
		}

		/// <summary>
		/// Converts a length in points to the units of the graphics' page unit.
		/// </summary>
		private static void pointToUnits(Graphics graphics, ref float x, ref float y)
		{
			float unitX = 1;
			float unitY = 1;
			new GraphicsUnitConverter(graphics.PageUnit, graphics.DpiX, graphics.DpiY).UnitsToPixels(ref unitX, ref unitY);
			x = x * graphics.DpiX / 72 / unitX;
			y = y * graphics.DpiY / 72 / unitY;
		}

		/// <summary>
		/// Adds the contours of one glyph to a path, mapping font units to page units with the
		/// y axis turned downward.
		/// </summary>
		private sealed class PathBuilder
		{
			private readonly GraphicsPath m_path;
			private readonly double m_originX;
			private readonly double m_originY;
			private readonly double m_scaleX;
			private readonly double m_scaleY;
			private PointF m_current;

			public PathBuilder(GraphicsPath path, double originX, double originY, double scaleX, double scaleY)
			{
				m_path = path;
				m_originX = originX;
				m_originY = originY;
				m_scaleX = scaleX;
				m_scaleY = scaleY;
			}

			public int MoveTo(FT_Vector to, object user)
			{
				m_path.StartFigure();
				m_current = toPoint(to);
				return 0;
			}

			public int LineTo(FT_Vector to, object user)
			{
				PointF p = toPoint(to);
				m_path.AddLine(m_current, p);
				m_current = p;
				return 0;
			}

			/// <summary>
			/// A quadratic arc becomes the cubic with its controls two thirds of the way from each
			/// end toward the quadratic control.
			/// </summary>
			public int ConicTo(FT_Vector control, FT_Vector to, object user)
			{
				PointF c = toPoint(control);
				PointF p = toPoint(to);
				PointF c1 = new PointF(m_current.X + (c.X - m_current.X) * 2 / 3, m_current.Y + (c.Y - m_current.Y) * 2 / 3);
				PointF c2 = new PointF(p.X + (c.X - p.X) * 2 / 3, p.Y + (c.Y - p.Y) * 2 / 3);
				m_path.AddBezier(m_current, c1, c2, p);
				m_current = p;
				return 0;
			}

			public int CubicTo(FT_Vector control1, FT_Vector control2, FT_Vector to, object user)
			{
				PointF p = toPoint(to);
				m_path.AddBezier(m_current, toPoint(control1), toPoint(control2), p);
				m_current = p;
				return 0;
			}

			private PointF toPoint(FT_Vector v)
			{
				return new PointF((float)(m_originX + v.X * m_scaleX), (float)(m_originY - v.Y * m_scaleY));
			}
		}
	}
}
