/*
 * Signature taking script metrics and an AF_Scaler, returning nothing.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal delegate void AF_Script_ScaleMetricsFunc(AF_ScriptMetrics metrics, AF_Scaler scaler);
}
