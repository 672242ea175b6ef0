/*
 * Signature of a callback that receives script metrics and returns nothing.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal delegate void AF_Script_DoneMetricsFunc(AF_ScriptMetrics metrics);
}
