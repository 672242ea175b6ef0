// Stand-in for the TIFF library's tag and value enumerations (namespace BitMiracle.LibTiff.Classic):
// only the members the PDF library names. The numbers are libtiff's (tiff.h), so they are handed
// on to libtiff unchanged; the tags from 65536 up are libtiff's codec pseudo-tags.
namespace BitMiracle.LibTiff.Classic
{
    public enum TiffTag
    {
        SUBFILETYPE = 254,
        IMAGEWIDTH = 256,
        IMAGELENGTH = 257,
        BITSPERSAMPLE = 258,
        COMPRESSION = 259,
        PHOTOMETRIC = 262,
        FILLORDER = 266,
        DOCUMENTNAME = 269,
        ORIENTATION = 274,
        SAMPLESPERPIXEL = 277,
        ROWSPERSTRIP = 278,
        STRIPBYTECOUNTS = 279,
        XRESOLUTION = 282,
        YRESOLUTION = 283,
        PLANARCONFIG = 284,
        RESOLUTIONUNIT = 296,
        SOFTWARE = 305,
        COLORMAP = 320,
        TILEWIDTH = 322,
        TILELENGTH = 323,
        EXTRASAMPLES = 338,
        JPEGTABLES = 347,
        JPEGQUALITY = 65537,
        JPEGCOLORMODE = 65538,
        JPEGTABLESMODE = 65539,
        ZIPQUALITY = 65557,
    }

    public enum Compression
    {
        NONE = 1,
        CCITTFAX3 = 3,
        CCITTFAX4 = 4,
        LZW = 5,
        OJPEG = 6,
        JPEG = 7,
        PACKBITS = 32773,
        // libtiff's COMPRESSION_ADOBE_DEFLATE, the Deflate identifier it writes without a warning
        // (it reads the older 32946 too).
        DEFLATE = 8,
    }

    public enum Photometric
    {
        MINISWHITE = 0,
        MINISBLACK = 1,
        RGB = 2,
        PALETTE = 3,
        SEPARATED = 5,
        YCBCR = 6,
    }

    public enum Orientation
    {
        TOPLEFT = 1,
    }

    public enum ExtraSample
    {
        UNSPECIFIED = 0,
        ASSOCALPHA = 1,
        UNASSALPHA = 2,
    }

    public enum PlanarConfig
    {
        CONTIG = 1,
    }

    public enum ResUnit
    {
        CENTIMETER = 3,
    }

    public enum JpegColorMode
    {
        RGB = 1,
    }

    public enum JpegTablesMode
    {
        NONE = 0,
    }
}
