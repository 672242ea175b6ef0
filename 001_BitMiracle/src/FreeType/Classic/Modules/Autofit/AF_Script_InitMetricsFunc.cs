/*
 * Signature taking script metrics and an FT_Face, returning an int.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal delegate int AF_Script_InitMetricsFunc(AF_ScriptMetrics metrics, FT_Face face);
}
