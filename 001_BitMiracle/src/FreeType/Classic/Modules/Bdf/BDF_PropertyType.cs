/*
 * Kinds of BDF property value, numbered 0 to 3.
 */
namespace BitMiracle.FreeType.Classic.Modules.Bdf
{
	internal enum BDF_PropertyType
	{
		BDF_PROPERTY_TYPE_NONE = 0,
		BDF_PROPERTY_TYPE_ATOM = 1,
		BDF_PROPERTY_TYPE_INTEGER = 2,
		BDF_PROPERTY_TYPE_CARDINAL = 3
	}
}
