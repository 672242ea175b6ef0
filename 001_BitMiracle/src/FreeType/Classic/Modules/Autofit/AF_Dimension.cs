namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	/*  There are two kinds of edges: Horizontal edges describe vertical     */
	/*  distances (i.e. they are used for horizontal hinting), and           */
	/*  vertical edges describe horizontal distances.                        */

	internal enum AF_Dimension
	{
		/// <summary>
		/// Used as an index, so the max member equals 2 and sizes per-dimension arrays.
		/// </summary>
		AF_DIMENSION_HORZ = 0,
		AF_DIMENSION_VERT,
		AF_DIMENSION_MAX /* do not remove */
	}
}
