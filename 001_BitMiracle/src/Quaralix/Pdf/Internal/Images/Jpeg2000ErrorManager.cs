/*
 * Adapts the CSJ2K MsgLogger interface so that JPEG 2000 decoder messages are recorded in the
 * document's problem list instead of printed. Each message gets a fixed decoder prefix, and
 * printmsg also adds a severity label.
 */
using System;
using CSJ2K.j2k.util;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// Error manager class for Jpeg2000 engine.
    /// </summary>
    internal class Jpeg2000ErrorManager : MsgLogger
    {
        private const string Prefix = "J2kDecoder. ";
        private DocumentProblems m_problems;

        public Jpeg2000ErrorManager(DocumentProblems problems)
        {
            m_problems = problems;
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="sev">Message severity.</param>
        /// <param name="msg">Message to log.</param>
        public virtual void printmsg(int sev, String msg)
        {
            // Severities 0 to 3 map to LOG, INFO, WARNING and ERROR. Any other value throws an
            // ArgumentException.
            var severity = getPrefixForSeverity(sev);
            m_problems.Add(Prefix + severity + msg);
        }

        /// <summary>
        /// Print a message to the MsgLogger implementing this interface.
        /// </summary>
        /// <param name="str">The message.</param> 
        /// <param name="flind">Left fill with spaces to this character index</param> 
        /// <param name="ind">Left indentation of the message.</param> 
        public void println(string str, int flind, int ind)
        {
            // The fill and indentation arguments are ignored, because messages are stored as plain
            // entries rather than formatted for a console.
            m_problems.Add(Prefix + str);
        }

        /// <summary>
        /// Flush the log stream (if any).
        /// </summary>
        public void flush()
        {
        }

        /// <summary>
        /// Turns a numeric severity into the label placed between the prefix and the message, for
        /// example 2 gives "J2kDecoder. [WARNING]: ".
        /// </summary>
        private static string getPrefixForSeverity(int sev)
        {
            switch (sev)
            {
                case 0:
                    return "[LOG]: ";
                case 1:
                    return "[INFO]: ";
                case 2:
                    return "[WARNING]: ";
                case 3:
                    return "[ERROR]: ";
                default:
                    throw new ArgumentException("Severity " + sev + " not valid.");
            }
        }
    }
}
