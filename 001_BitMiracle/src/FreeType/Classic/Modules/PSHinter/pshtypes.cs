/*
 * Declares hinter function-table getters and the blue-alignment and direction enums.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate PSH_Globals_Funcs GetGlobalsFuncsHandler(FT_Module module);

    internal delegate T1_Hints_Funcs GetT1FuncsHandler(FT_Module module);

    internal delegate T2_Hints_Funcs GetT2FuncsHandler(FT_Module module);

    internal enum PSH_BLUE_ALIGN
    {
        PSH_BLUE_ALIGN_NONE = 0,
        PSH_BLUE_ALIGN_TOP = 1,
        PSH_BLUE_ALIGN_BOT = 2,
    }

    /// <summary>
    /// Opposite directions are negatives of each other, UP -1 and DOWN 1, while NONE, 4, negates to
    /// an unnamed -4.
    /// </summary>
    internal enum PSH_Direction
    {
        PSH_DIR_NONE = 4,
        PSH_DIR_UP = -1,
        PSH_DIR_DOWN = 1,
        PSH_DIR_LEFT = -2,
        PSH_DIR_RIGHT = 2,
    }
}
