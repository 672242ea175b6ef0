/*
 * Carries the function sets that the psaux module hands to its callers, plus a static helper that
 * runs eexec decoding over a byte buffer in place.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    internal class PSAux_Service
    {
        /// <summary>
        /// Leaves every function-set field null; the caller must assign them before use.
        /// </summary>
        public PSAux_Service()
        {
        }

        /// <summary>
        /// Stores each argument in the public field of the same name, without copying or checking
        /// it.
        /// </summary>
        public PSAux_Service(
            PS_Table_Funcs _ps_table_funcs,
            PS_Parser_Funcs _ps_parser_funcs,
            T1_Builder_Funcs _t1_builder_funcs,
            T1_Decoder_Funcs _t1_decoder_funcs,
            T1_CMap_Classes _t1_cmap_classes,
            AFM.AFM_Parser_Funcs _afm_parser_funcs)
        {
            ps_table_funcs = _ps_table_funcs;
            ps_parser_funcs = _ps_parser_funcs;
            t1_builder_funcs = _t1_builder_funcs;
            t1_decoder_funcs = _t1_decoder_funcs;
            t1_cmap_classes = _t1_cmap_classes;
            afm_parser_funcs = _afm_parser_funcs;
        }

        /// <summary>
        /// Passes the same array as both source and destination, so the bytes are decoded in place;
        /// any update made through ref to offset or seed stays in these parameters and never
        /// reaches the caller.
        /// </summary>
        public static void t1_decrypt(byte[] buffer, int offset, int length, ushort seed)
        {            
            PSConv.PS_Conv_EexecDecode(buffer, length, ref offset, buffer, length, ref seed);
        }

        public PS_Table_Funcs ps_table_funcs;
        public PS_Parser_Funcs ps_parser_funcs;
        public T1_Builder_Funcs t1_builder_funcs;
        public T1_Decoder_Funcs t1_decoder_funcs;
        public T1_CMap_Classes t1_cmap_classes;
        public AFM.AFM_Parser_Funcs afm_parser_funcs;
    }
}
