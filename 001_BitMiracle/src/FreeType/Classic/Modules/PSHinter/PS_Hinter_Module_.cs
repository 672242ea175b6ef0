/*
 * Registers the PostScript hinter module as "pshinter". Each instance owns one PS_Hints and three
 * function tables. The constructor fills the tables and points the Type 1 and Type 2 tables at
 * that same PS_Hints, so the two share hint state. The static interface exposes getters that cast
 * the module they receive back to this class and return its tables.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal class PS_Hinter_Module_ : FT_Module
    {
        public PS_Hinter_Module_(FT_Library lib) : base(lib)
        {
            // Field initializers have already created the tables and ps_hints, so these init calls
            // fill existing objects.
            PSH_Globals_Funcs.psh_globals_funcs_init(globals_funcs);

            T1_Hints_Funcs.t1_hints_funcs_init(t1_funcs);
            t1_funcs.hints = ps_hints;

            T2_Hints_Funcs.t2_hints_funcs_init(t2_funcs);
            t2_funcs.hints = ps_hints;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the module is not a PS_Hinter_Module_.
        /// </summary>
        private static PSH_Globals_Funcs pshinter_get_globals_funcs(FT_Module module)
        { 
            return ((PS_Hinter_Module_)module).globals_funcs; 
        }

        private static T1_Hints_Funcs pshinter_get_t1_funcs(FT_Module module)
        { 
            return ((PS_Hinter_Module_)module).t1_funcs; 
        }

        private static T2_Hints_Funcs pshinter_get_t2_funcs(FT_Module module)
        { 
            return ((PS_Hinter_Module_)module).t2_funcs; 
        }


        /// <summary>
        /// Shared by every instance; per-instance tables are reached only through the module
        /// argument the getters receive.
        /// </summary>
        private static readonly PSHinter_Interface pshinter_interface = new PSHinter_Interface(
          new GetGlobalsFuncsHandler(pshinter_get_globals_funcs),
          new GetT1FuncsHandler(pshinter_get_t1_funcs),
          new GetT2FuncsHandler(pshinter_get_t2_funcs)
        );

        public override string Name
        {
            get { return "pshinter"; }
        }

        public override object GetInterface()
        {
            return pshinter_interface;
        }

        public PS_Hints ps_hints = new PS_Hints();
        public PSH_Globals_Funcs globals_funcs = new PSH_Globals_Funcs();
        public T1_Hints_Funcs t1_funcs = new T1_Hints_Funcs();
        public T2_Hints_Funcs t2_funcs = new T2_Hints_Funcs();
    }
}
