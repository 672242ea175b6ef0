// Stand-in for the managed FreeType port's error codes (namespace BitMiracle.FreeType.Classic):
// the FreeType error values that the port and the stand-in name, as libfreetype6 returns them.
namespace BitMiracle.FreeType.Classic
{
    public enum FT_Error
    {
        FT_Err_Ok = 0x00,
        FT_Err_Invalid_Argument = 0x06,
        FT_Err_Invalid_Glyph_Index = 0x10,
        FT_Err_Invalid_Library_Handle = 0x21,
    }
}
