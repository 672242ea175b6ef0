// Stand-in for the managed FreeType port's FT_Library (namespace BitMiracle.FreeType.Classic): a
// FreeType library instance of Debian's libfreetype6, which owns the faces made with it.
using System;

namespace BitMiracle.FreeType.Classic
{
    /// <summary>
    /// A FreeType library instance. Faces are made and freed under a lock on the instance, because
    /// FreeType does not allow two threads to do that at once on one library.
    /// </summary>
    public partial class FT_Library
    {
        internal IntPtr m_handle;

        private FT_Library(IntPtr handle)
        {
            m_handle = handle;
        }

        /// <summary>
        /// Makes a new library instance with the default modules. Returns 0 on success, else the
        /// FreeType error code, and library is then null.
        /// </summary>
        public static int FT_Init_FreeType(out FT_Library library)
        {
            library = null;
            IntPtr handle;
            int error = FreeTypeNative.FT_Init_FreeType(out handle);
            if (error == 0)
                library = new FT_Library(handle);

            return error;
        }
    }
}
