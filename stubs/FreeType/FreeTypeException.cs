// Stand-in for the managed FreeType port's FreeTypeException (namespace
// BitMiracle.FreeType.Classic): a FreeType call that failed, with its error code in the message.
using System;

namespace BitMiracle.FreeType.Classic
{
    public partial class FreeTypeException : Exception
    {
        public FreeTypeException(int error)
            : base(string.Format("FreeType error 0x{0:X2} ({1}).", error, (FT_Error)error))
        {
        }
    }
}
