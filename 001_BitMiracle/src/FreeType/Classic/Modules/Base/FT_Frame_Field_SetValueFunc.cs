/*
 * Signature receiving a target object, an int index and a value.
 */
namespace BitMiracle.FreeType.Classic.Modules.Base
{
	internal delegate void FT_Frame_Field_SetValueFunc(object obj, int index, object value);
}
