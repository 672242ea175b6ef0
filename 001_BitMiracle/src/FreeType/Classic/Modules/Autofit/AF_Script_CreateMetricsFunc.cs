/*
 * Signature of a parameterless function returning an AF_ScriptMetrics object.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal delegate AF_ScriptMetrics AF_Script_CreateMetricsFunc();
}
