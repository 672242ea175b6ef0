/*
 * Bundles the init, done and charstring-parsing delegates so a decoder's operations travel
 * together as one table; the constructor simply stores all three.
 */
using BitMiracle.FreeType.Classic.Modules.Services;

namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    internal class T1_Decoder_Funcs
    {
        public T1_Decoder_Funcs()
        {
        }

        public T1_Decoder_Funcs(T1_Decoder_Init _init, T1_Decoder_Done _done, T1_Decoder_Parse_Charstrings _parse_charstrings)
        {
            init = _init;
            done = _done;
            parse_charstrings = _parse_charstrings;
        }

        public T1_Decoder_Init init;
        public T1_Decoder_Done done;
        public T1_Decoder_Parse_Charstrings parse_charstrings;
    }
}
