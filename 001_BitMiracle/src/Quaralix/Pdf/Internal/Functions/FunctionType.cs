/*
 * Names the PDF function kinds by their PDF FunctionType numbers; no kind uses 1.
 */
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal;
using BitMiracle.Quaralix.Pdf.Internal.Functions;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
	enum FunctionType
	{
		Sampled = 0,
		ExponentialInterpolation = 2,
		Stitching = 3,
		PostScriptCalculator = 4
	}
}
