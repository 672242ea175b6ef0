/*
 * Declares the callback signatures and enums for an AFM parser. There are four delegates, named
 * for init, parse, done and name-to-index lookup, plus a stream status, the token list and the
 * kinds of value a token may carry.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSAux.AFM
{
    internal delegate void AFM_Parser_Done(AFM_Parser parser);

    /// <summary>
    /// user_data arrives as object, so the callback must cast it back to whatever the caller
    /// supplied. len is passed separately from name, so it need not equal name.Length.
    /// </summary>
    internal delegate int AFM_Parser_Get_Index(string name, int len, object user_data);

    /// <summary>
    /// The input comes as a byte array plus offset and length, so the AFM text can sit inside a
    /// larger buffer.
    /// </summary>
    internal delegate int AFM_Parser_Init(AFM_Parser parser, byte[] block, int offset, int length);

    internal delegate int AFM_Parser_Parse(AFM_Parser parser);

    /// <summary>
    /// The four statuses rise in value from NORMAL to EOF, so any comparison by magnitude rather
    /// than by equality depends on this order.
    /// </summary>
    internal enum AFM_STREAM_STATUS
    {
        AFM_STREAM_STATUS_NORMAL = 0,
        AFM_STREAM_STATUS_EOC = 1,
        AFM_STREAM_STATUS_EOL = 2,
        AFM_STREAM_STATUS_EOF = 3,
    }

    /// <summary>
    /// AFM_TOKEN_UNKNOWN is 75, one beyond N_AFM_TOKENS at 74. A table sized by N_AFM_TOKENS
    /// therefore covers the 74 tokens 0 to 73 and has no slot for UNKNOWN, and adding a token means
    /// renumbering both.
    /// </summary>
    internal enum AFM_Token
    {
        AFM_TOKEN_ASCENDER = 0,
        AFM_TOKEN_AXISLABEL = 1,
        AFM_TOKEN_AXISTYPE = 2,
        AFM_TOKEN_B = 3,
        AFM_TOKEN_BLENDAXISTYPES = 4,
        AFM_TOKEN_BLENDDESIGNMAP = 5,
        AFM_TOKEN_BLENDDESIGNPOSITIONS = 6,
        AFM_TOKEN_C = 7,
        AFM_TOKEN_CC = 8,
        AFM_TOKEN_CH = 9,
        AFM_TOKEN_CAPHEIGHT = 10,
        AFM_TOKEN_CHARWIDTH = 11,
        AFM_TOKEN_CHARACTERSET = 12,
        AFM_TOKEN_CHARACTERS = 13,
        AFM_TOKEN_DESCENDER = 14,
        AFM_TOKEN_ENCODINGSCHEME = 15,
        AFM_TOKEN_ENDAXIS = 16,
        AFM_TOKEN_ENDCHARMETRICS = 17,
        AFM_TOKEN_ENDCOMPOSITES = 18,
        AFM_TOKEN_ENDDIRECTION = 19,
        AFM_TOKEN_ENDFONTMETRICS = 20,
        AFM_TOKEN_ENDKERNDATA = 21,
        AFM_TOKEN_ENDKERNPAIRS = 22,
        AFM_TOKEN_ENDTRACKKERN = 23,
        AFM_TOKEN_ESCCHAR = 24,
        AFM_TOKEN_FAMILYNAME = 25,
        AFM_TOKEN_FONTBBOX = 26,
        AFM_TOKEN_FONTNAME = 27,
        AFM_TOKEN_FULLNAME = 28,
        AFM_TOKEN_ISBASEFONT = 29,
        AFM_TOKEN_ISCIDFONT = 30,
        AFM_TOKEN_ISFIXEDPITCH = 31,
        AFM_TOKEN_ISFIXEDV = 32,
        AFM_TOKEN_ITALICANGLE = 33,
        AFM_TOKEN_KP = 34,
        AFM_TOKEN_KPH = 35,
        AFM_TOKEN_KPX = 36,
        AFM_TOKEN_KPY = 37,
        AFM_TOKEN_L = 38,
        AFM_TOKEN_MAPPINGSCHEME = 39,
        AFM_TOKEN_METRICSSETS = 40,
        AFM_TOKEN_N = 41,
        AFM_TOKEN_NOTICE = 42,
        AFM_TOKEN_PCC = 43,
        AFM_TOKEN_STARTAXIS = 44,
        AFM_TOKEN_STARTCHARMETRICS = 45,
        AFM_TOKEN_STARTCOMPOSITES = 46,
        AFM_TOKEN_STARTDIRECTION = 47,
        AFM_TOKEN_STARTFONTMETRICS = 48,
        AFM_TOKEN_STARTKERNDATA = 49,
        AFM_TOKEN_STARTKERNPAIRS = 50,
        AFM_TOKEN_STARTKERNPAIRS0 = 51,
        AFM_TOKEN_STARTKERNPAIRS1 = 52,
        AFM_TOKEN_STARTTRACKKERN = 53,
        AFM_TOKEN_STDHW = 54,
        AFM_TOKEN_STDVW = 55,
        AFM_TOKEN_TRACKKERN = 56,
        AFM_TOKEN_UNDERLINEPOSITION = 57,
        AFM_TOKEN_UNDERLINETHICKNESS = 58,
        AFM_TOKEN_VV = 59,
        AFM_TOKEN_VVECTOR = 60,
        AFM_TOKEN_VERSION = 61,
        AFM_TOKEN_W = 62,
        AFM_TOKEN_W0 = 63,
        AFM_TOKEN_W0X = 64,
        AFM_TOKEN_W0Y = 65,
        AFM_TOKEN_W1 = 66,
        AFM_TOKEN_W1X = 67,
        AFM_TOKEN_W1Y = 68,
        AFM_TOKEN_WX = 69,
        AFM_TOKEN_WY = 70,
        AFM_TOKEN_WEIGHT = 71,
        AFM_TOKEN_WEIGHTVECTOR = 72,
        AFM_TOKEN_XHEIGHT = 73,
        N_AFM_TOKENS = 74,
        AFM_TOKEN_UNKNOWN = 75,
    }

    /// <summary>
    /// The six value kinds are numbered 0 to 5 and, unlike AFM_Token, have no count member.
    /// </summary>
    internal enum AFM_ValueType
    {
        AFM_VALUE_TYPE_STRING = 0,
        AFM_VALUE_TYPE_NAME = 1,
        AFM_VALUE_TYPE_FIXED = 2,
        AFM_VALUE_TYPE_INTEGER = 3,
        AFM_VALUE_TYPE_BOOL = 4,
        AFM_VALUE_TYPE_INDEX = 5,
    }
}
