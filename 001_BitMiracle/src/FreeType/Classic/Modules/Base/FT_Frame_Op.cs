/*
 * Frame-reading operations numbered so the low bit equals ft_frame_signed, and from 12 to 23 the 2
 * bit marks little-endian: short_le is 12 + 2 + 1 = 15.
 */
namespace BitMiracle.FreeType.Classic.Modules.Base
{
	internal enum FT_Frame_Op
	{
		ft_frame_end = 0,
		ft_frame_signed = 1,
		ft_frame_start = 4,
		ft_frame_byte = 8,
		ft_frame_schar = 9,
		ft_frame_ushort_be = 12,
		ft_frame_short_be = 13,
		ft_frame_ushort_le = 14,
		ft_frame_short_le = 15,
		ft_frame_ulong_be = 16,
		ft_frame_long_be = 17,
		ft_frame_ulong_le = 18,
		ft_frame_long_le = 19,
		ft_frame_uoff3_be = 20,
		ft_frame_off3_be = 21,
		ft_frame_uoff3_le = 22,
		ft_frame_off3_le = 23,
		ft_frame_bytes = 24,
		ft_frame_skip = 25
	}
}
