/*
 * Signature receiving a target object and bytes from offset for count.
 */
namespace BitMiracle.FreeType.Classic.Modules.Base
{
	internal delegate void FT_Frame_Field_ParseBytesFunc(object obj, byte[] buffer, int offset, int count);
}
