using System;
using System.Diagnostics;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal partial class LogWrapper
    {
        /// <summary>
        /// Logs a warning about the given object; its "id gen R" form leads the message.
        /// </summary>
        public void Warn(PdfObjectImpl obj, string format, params object[] args)
        {
            write(TraceEventType.Warning, obj != null ? obj.GetIdString() : null, format, args, null);
        }

        public void Error(PdfObjectImpl obj, string message, Exception e)
        {
            write(TraceEventType.Error, obj != null ? obj.GetIdString() : null, message, null, e);
        }
    }
}
