namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Get a field in a PostScript font dictionary.
    //
    // @Input:
    //   face ::
    //     A handle to the input face.
    //
    //   key ::
    //     An enumeration value representing the field to be
    //     retrieved.
    //
    //   idx ::
    //     For array values, this is the index into the array.  This
    //     parameter is a no-op for non-array values.
    //
    //   value_len ::
    //     The expected size of the value.
    //
    // @Return:
    //   The retrieved value.
    //
    internal delegate object PS_GetFontValueFunc(FT_Face face, PS_Dict_Keys key, uint idx, int value_len);
}
