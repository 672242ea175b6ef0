// Stand-in for the JPEG 2000 library's public enumerations (namespace BitMiracle.OpenJpeg.NET):
// the codec formats and colour spaces, with the values libopenjp2 2.5
// ("libopenjp2.so.7") uses, since the stand-in's codec hands these values on to it.
namespace BitMiracle.OpenJpeg.NET
{
    /// <summary>
    /// The JPEG 2000 container of a stream.
    /// </summary>
    public enum OPJ_CODEC_FORMAT
    {
        OPJ_CODEC_UNKNOWN = -1,

        /// <summary>A bare JPEG 2000 codestream (.j2k, .j2c).</summary>
        OPJ_CODEC_J2K = 0,

        OPJ_CODEC_JPT = 1,

        /// <summary>A JP2 file (.jp2).</summary>
        OPJ_CODEC_JP2 = 2,

        OPJ_CODEC_JPP = 3,
        OPJ_CODEC_JPX = 4,
    }

    /// <summary>
    /// The colour space of an image, as a JP2 file's colour specification box gives it.
    /// </summary>
    public enum OPJ_COLOR_SPACE
    {
        OPJ_CLRSPC_UNKNOWN = -1,
        OPJ_CLRSPC_UNSPECIFIED = 0,
        OPJ_CLRSPC_SRGB = 1,
        OPJ_CLRSPC_GRAY = 2,
        OPJ_CLRSPC_SYCC = 3,
        OPJ_CLRSPC_EYCC = 4,
        OPJ_CLRSPC_CMYK = 5,
    }
}
