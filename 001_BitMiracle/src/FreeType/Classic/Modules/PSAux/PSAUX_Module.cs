/*
 * Registers the PostScript auxiliary module under the name "psaux". Every module instance returns
 * the same static service object, which bundles the table, parser, builder, decoder, Type 1
 * charmap and AFM function sets.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    internal class PSAUX_Module : FT_Module
    {
        public PSAUX_Module(FT_Library lib) : base(lib)
        {
        }


        /// <summary>
        /// Built once per process and shared; the order is standard, expert, custom, then Unicode
        /// charmap class.
        /// </summary>
        private static readonly T1_CMap_Classes t1_cmap_classes = new T1_CMap_Classes(
          T1_CMapStd.t1_cmap_standard_class_rec, 
          T1_CMapStd.t1_cmap_expert_class_rec, 
          T1_CMapCustom.t1_cmap_custom_class_rec, 
          PSNames.PS_Unicodes.t1_cmap_unicode_class_rec);

        private static readonly PSAux_Service psaux_interface = new PSAux_Service(
          PS_Table.ps_table_funcs, 
          PS_Parser.ps_parser_funcs, 
          T1_Builder.t1_builder_funcs, 
          T1_Decoder.t1_decoder_funcs, 
          t1_cmap_classes,
          AFM.AFM_Parser.afm_parser_funcs);

        public override string Name
        {
            get { return "psaux"; }
        }

        public override object GetInterface()
        {
            return psaux_interface;
        }
    }
}
