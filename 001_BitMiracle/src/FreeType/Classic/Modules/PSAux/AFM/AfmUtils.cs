/*
 * Classifies characters and reads bytes for scanning AFM text held in an in-memory byte block.
 * AFM_GETC widens each byte to a char and advances the position, and returns a sentinel once the
 * position reaches the length; AFM_IS_EOF accepts that sentinel or 0x1A. The status checks use
 * increasing thresholds, so a status of 3 also passes the end-of-line and end-of-column checks.
 */
using System;

namespace BitMiracle.FreeType.Classic.Modules.PSAux.AFM
{
    static class AfmUtils
    {
        /// <summary>
        /// A byte widened to char is at most 0xFF, so this value can never be mistaken for data.
        /// </summary>
        private const char EndOfFile = (char)0xFFFF;

        public static bool AFM_IS_NEWLINE(char ch)
        {
            return ch == '\r' || ch == '\n';
        }

        public static bool AFM_IS_EOF(char ch)
        {
            return ch == EndOfFile || ch == 0x1A;
        }

        public static bool AFM_IS_SPACE(char ch)
        {
            return ch == ' ' || ch == '\t';
        }

        public static bool AFM_IS_SEP(char ch)
        {
            return ch == ';';
        }

        public static char AFM_GETC(AFM_Stream stream)
        {
            if (stream.currentPosition < stream.length)
            {
                byte ret = stream.block[stream.currentPosition++];
                return (char)ret;
            }
            else
                return EndOfFile;
        }

        public static String AFM_STREAM_KEY_BEGIN(AFM_Stream stream, int offset, int length)
        {
            return Utils.GetString(stream.block, offset, length);
        }

        public static bool AFM_STATUS_EOC(AFM_Stream stream)
        {
            return stream.status >= 1;
        }

        public static bool AFM_STATUS_EOL(AFM_Stream stream)
        {
            return stream.status >= 2;
        }

        public static bool AFM_STATUS_EOF(AFM_Stream stream)
        {
            return stream.status >= 3;
        }
    }
}
