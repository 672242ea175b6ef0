/*
 * Signature of a hinting step taking hints, an outline and metrics.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal delegate void AF_Script_ApplyHintsFunc(AF_GlyphHints hints, FT_Outline outline, AF_ScriptMetrics metrics);
}
