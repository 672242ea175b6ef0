/*
 * CID_Subrs holds one font dict's subroutine count and code blocks, which cid_load_glyph hands to
 * the decoder; CID_Loader owns a CID_Parser and releases it in cid_done_loader.
 */
using BitMiracle.FreeType.Classic.Modules.PSAux;
using BitMiracle.FreeType.Classic.Modules.Type1;
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.Cid
{
    class CID_Subrs
    {
		public uint num_subrs;
		public ArrayOffset<byte>[] code = new ArrayOffset<byte>[0];

		public CID_Subrs()
		{
		}
    }

	class CID_Loader
	{
		public CID_Parser parser = new CID_Parser();

		public void cid_done_loader()
		{
			CID_Parser.cid_parser_done(parser);
		}
	}
}
