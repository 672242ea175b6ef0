// Stand-in for the JPEG library's jpeg_error_mgr (namespace BitMiracle.LibJpeg.Classic): how the
// stand-in's compressor and decompressor report errors (error_exit, which must not return) and
// warnings (output_message). The messages come from the stand-in's own checks and from
// libturbojpeg ("libturbojpeg.so.0").
using System.Diagnostics;
using System.IO;

namespace BitMiracle.LibJpeg.Classic
{
    public partial class jpeg_error_mgr
    {
        private string m_message;

        /// <summary>
        /// Handles a fatal error; by default throws an <see cref="InvalidDataException"/> with the
        /// message.
        /// </summary>
        public virtual void error_exit()
        {
            throw new InvalidDataException(format_message());
        }

        /// <summary>
        /// Shows a warning; by default writes it to the trace listeners.
        /// </summary>
        public virtual void output_message()
        {
            Trace.WriteLine(format_message());
        }

        /// <summary>
        /// The message of the current error or warning.
        /// </summary>
        public virtual string format_message()
        {
            return m_message;
        }

        internal void Fail(string message)
        {
            m_message = message;
            error_exit();

            // error_exit must not return; if an override does, stop here all the same.
            throw new InvalidDataException(message);
        }

        internal void Warn(string message)
        {
            m_message = message;
            output_message();
        }
    }
}
