/*
 * Lists two vertical reference points for text: its top or its baseline.
 */
namespace BitMiracle.FreeTypeLayout.Internal
{
	enum TextOrigin
	{
		Top = 0,
		Baseline = 1
	}
}
