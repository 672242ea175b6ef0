using System;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fdf
{
	/// <summary>
	/// The object store of an FDF file while it is read: the objects found by scanning the file,
	/// with stream data read from the same parser.
	/// </summary>
	internal partial class FdfCore : ObjectProvider
	{
		public FdfCore(PdfParserImpl parser, Action<string> onError)
			: base(parser, onError)
		{
		}

		public void AddObject(int number, PdfObjectImpl obj)
		{
			obj.SetId(number);
			Register(obj);
		}
	}
}
