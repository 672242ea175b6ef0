namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    // Call this function to change the scaling values of
    // a given hinter global structure.
    //
    internal delegate int PSH_Globals_SetScaleFunc(
        PSH_Globals globals,
        int x_scale, int y_scale,
        int x_delta, int y_delta);
}
