using System;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Argument for the error event.
    /// </summary>
    [Obsolete("This class is obsolete and will be removed in the next version of the library." +
       " To receive notifications about errors use a log listener." +
       " If you use NLog, please consider using the MethodCall target (https://github.com/NLog/NLog/wiki/MethodCall-target).")]
    public sealed class PdfErrorEventArgs : EventArgs
    {
        /// <summary>
        /// This is assigned only in the constructor, so the message never changes after creation.
        /// </summary>
        private readonly string m_message;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="PdfErrorEventArgs"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public PdfErrorEventArgs(string message)
        {
            // A null message is not rejected and is stored as given.
            m_message = message;
        }

        /// <summary>
        /// The Error message.
        /// </summary>
        public string Message
        {
            get { return m_message; }
        }
    }
}
