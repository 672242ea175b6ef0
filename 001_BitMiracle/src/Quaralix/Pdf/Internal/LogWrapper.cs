/*
 * Formats warnings and errors and sends them to one trace source shared by every logger, each
 * message prefixed with the logger's name. All the Warn and Error overloads feed into write. It
 * returns early unless the source's switch allows the event type, and otherwise builds the text
 * from the format and arguments, an optional subject and an optional exception.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// A named logger for warnings and errors met while reading or writing documents. Messages go
    /// to the "BitMiracle.Quaralix.Pdf" trace source, which is off unless an application turns it on
    /// in its configuration.
    /// </summary>
    internal partial class LogWrapper
    {
        /// <summary>
        /// Static, so one switch setting turns tracing on or off for every named instance at once.
        /// </summary>
        private static readonly TraceSource Source = new TraceSource("BitMiracle.Quaralix.Pdf", SourceLevels.Off);

        private readonly string m_name;

        public LogWrapper(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }

        public void Warn(string format, params object[] args)
        {
            write(TraceEventType.Warning, null, format, args, null);
        }

        public void Error(string message, Exception e)
        {
            write(TraceEventType.Error, null, message, null, e);
        }

        private void write(TraceEventType type, string subject, string format, object[] args, Exception e)
        {
            // Testing the switch first skips all formatting while tracing is off.
            if (!Source.Switch.ShouldTrace(type))
                return;

            string message = format;
            if (args != null && args.Length != 0)
            {
                try
                {
                    message = string.Format(CultureInfo.InvariantCulture, format, args);
                }
                catch (FormatException)
                {
                    // A format that does not match its arguments falls back to appending them, so
                    // "Bad {1}" with [5] gives "Bad {1} 5".
                    message = format + " " + string.Join(", ", args);
                }
            }

            if (subject != null)
                message = subject + " : " + message;

            if (e != null)
                message = message + Environment.NewLine + e;

            // Event id is always 0, and the logger name leads, as in "reader: text".
            Source.TraceEvent(type, 0, "{0}: {1}", m_name, message);
        }
    }
}
