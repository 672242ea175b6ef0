/*
 * Function table for Type 1 hinting. Its init method sets delegates that forward to PS_Hints, with
 * open and stem wrapped to supply the Type 1 hint type and integer coordinates.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal class T1_Hints_Funcs
    {
        private static void t1_hints_open(PS_Hints hints)
        {
            PS_Hints.ps_hints_open(hints, PS_Hint_Type.PS_HINT_TYPE_1);
        }

        /// <summary>
        /// Reads the pair at index and index + 1, so index + 1 must lie inside coords. It converts
        /// both values with FIXED_TO_INT and records them as a single stem (count 1).
        /// </summary>
        private static void t1_hints_stem(PS_Hints hints, int dimension, int[] coords, int index)
        {
            int[] temp_coords = new int[2];

            temp_coords[0] = Calc.FIXED_TO_INT(coords[index]);
            temp_coords[1] = Calc.FIXED_TO_INT(coords[index + 1]);
            PS_Hints.ps_hints_stem(hints, dimension, 1, temp_coords);
        }

        public static void t1_hints_funcs_init(T1_Hints_Funcs funcs)
        {
            funcs.open = t1_hints_open;
            funcs.close = PS_Hints.ps_hints_close;
            funcs.stem = t1_hints_stem;

            funcs.stem3 = PS_Hints.ps_hints_t1stem3;
            funcs.reset = PS_Hints.ps_hints_t1reset;
            funcs.apply = PS_Hints.ps_hints_apply;
        }

        /// <summary>
        /// Not set by t1_hints_funcs_init; the owner assigns it, as the hinter module constructor
        /// does.
        /// </summary>
        public PS_Hints hints;

        public T1_Hints_OpenFunc open;
        public T1_Hints_CloseFunc close;
        public T1_Hints_SetStemFunc stem;
        public T1_Hints_SetStem3Func stem3;
        public T1_Hints_ResetFunc reset;
        public T1_Hints_ApplyFunc apply;
    }
}
