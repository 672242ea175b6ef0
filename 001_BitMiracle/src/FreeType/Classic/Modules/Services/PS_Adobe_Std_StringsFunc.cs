namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return the Adobe standard string at a given index.
    //
    // @Input:
    //   string_index ::
    //     The index of the string.
    //
    internal delegate string PS_Adobe_Std_StringsFunc(uint string_index);
}
