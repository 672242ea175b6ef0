using System;

namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	/// <summary>
	/// Bits may be combined; NORMAL is zero and means no flags set.
	/// </summary>
	[Flags]
	internal enum AF_Edge_Flags
	{
		AF_EDGE_NORMAL = 0,
		AF_EDGE_ROUND = 1, /* used for round edges               */
		AF_EDGE_SERIF = 2, /* used for serif edges               */
		AF_EDGE_DONE = 4 /* used during hinting (edge aligned) */
	}
}
