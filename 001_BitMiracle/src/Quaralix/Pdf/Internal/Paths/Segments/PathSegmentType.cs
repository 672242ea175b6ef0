/*
 * Kinds of path segments: rectangle, point, line, Bezier curve and subpath closing.
 */
namespace BitMiracle.Quaralix.Pdf.Internal.Paths.Segments
{
	enum PathSegmentType
	{
		Rectangle = 0,
		Point = 1,
		Line = 2,
		Bezier = 3,
		CloseSubpath = 4
	}
}
