// Stand-in for the managed FreeType port's FT_CharMap (namespace BitMiracle.FreeType.Classic): one
// character map of a face in libfreetype6.
using System;

namespace BitMiracle.FreeType.Classic
{
    public partial class FT_CharMap
    {
        internal readonly IntPtr m_handle;

        internal unsafe FT_CharMap(IntPtr handle)
        {
            m_handle = handle;
            NativeCharMapRec* rec = (NativeCharMapRec*)handle;
            Encoding = (FT_Encoding)rec->encoding;
            PlatformID = rec->platform_id;
            EncodingID = rec->encoding_id;
        }

        public FT_Encoding Encoding { get; }

        /// <summary>
        /// The platform ID of the map (for example 3 for Microsoft, 1 for Macintosh).
        /// </summary>
        public int PlatformID { get; }

        /// <summary>
        /// The platform-specific encoding ID of the map (for example 1 for Unicode BMP and 0 for
        /// symbol under platform 3).
        /// </summary>
        public int EncodingID { get; }
    }
}
