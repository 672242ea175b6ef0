/*
 * Signature taking glyph hints and script metrics and returning an int.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal delegate int AF_Script_InitHintsFunc(AF_GlyphHints hints, AF_ScriptMetrics metrics);
}
