// Stand-in for the JPEG library's enumerations (namespace BitMiracle.LibJpeg.Classic): colour
// spaces, density units, marker codes and the results of reading a header, with the values of
// libjpeg (jpeglib.h and the JPEG standard's marker codes).
namespace BitMiracle.LibJpeg.Classic
{
    /// <summary>
    /// The colour space of the samples of a JPEG image or of its input or output.
    /// </summary>
    public enum J_COLOR_SPACE
    {
        JCS_UNKNOWN,
        JCS_GRAYSCALE,
        JCS_RGB,
        JCS_YCbCr,
        JCS_CMYK,
        JCS_YCCK,

        /// <summary>
        /// Any number of independent components; decoding to it is not supported by the codec
        /// this stand-in hands on to.
        /// </summary>
        JCS_NCHANNEL,
    }

    /// <summary>
    /// The unit of the densities of a JFIF marker.
    /// </summary>
    public enum DensityUnit
    {
        /// <summary>No unit: the densities give only the aspect ratio.</summary>
        Unknown = 0,
        DotsInch = 1,
        DotsCm = 2,
    }

    /// <summary>
    /// The second byte of a JPEG marker (the first is 0xFF).
    /// </summary>
    public enum JPEG_MARKER
    {
        SOF0 = 0xc0,
        SOF1 = 0xc1,
        SOF2 = 0xc2,
        SOF3 = 0xc3,
        SOF5 = 0xc5,
        SOF6 = 0xc6,
        SOF7 = 0xc7,
        JPG = 0xc8,
        SOF9 = 0xc9,
        SOF10 = 0xca,
        SOF11 = 0xcb,
        SOF13 = 0xcd,
        SOF14 = 0xce,
        SOF15 = 0xcf,
        DHT = 0xc4,
        DAC = 0xcc,
        SOI = 0xd8,
        EOI = 0xd9,
        SOS = 0xda,
        DQT = 0xdb,
        DRI = 0xdd,
        APP0 = 0xe0,
        APP14 = 0xee,
    }

    /// <summary>
    /// What <see cref="jpeg_decompress_struct.jpeg_read_header"/> found.
    /// </summary>
    public enum ReadResult
    {
        /// <summary>The header of an image, up to its first scan.</summary>
        JPEG_HEADER_OK = 1,

        /// <summary>Only tables (a datastream that ends before any frame).</summary>
        JPEG_HEADER_TABLES_ONLY = 2,
    }
}
