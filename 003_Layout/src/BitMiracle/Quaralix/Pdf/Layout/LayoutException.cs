/*
 * Defines the serializable exception for layout errors, which can carry an internal detail string
 * kept apart from its public message.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using BitMiracle.Quaralix.Pdf;

namespace BitMiracle.Quaralix.Pdf.Layout
{
    /// <summary>
    /// Provides an exception describing a layout error.
    /// </summary>
    /// <remarks>
    /// <para>Since: version 9.4.</para>
    /// </remarks>
    [Serializable]
    public class LayoutException : Exception
    {
        /// <summary>
        /// Holds the detail text, not the message; it stays null unless the two-string internal
        /// constructor set it.
        /// </summary>
        private readonly string m_message;

        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1625:Element documentation should not be copied and pasted")]
        public LayoutException()
        {
        }

        public LayoutException(string message)
            : base(message)
        {
        }

        public LayoutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The first string becomes Exception.Message, while the second is stored only for Detail,
        /// so callers see the short message and internal code can read more.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented")]
        internal LayoutException(string message, string detail)
            : base(message)
        {
            m_message = detail;
        }

        protected LayoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Hidden from debugger views; returns null for exceptions built by any other constructor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string Detail
        {
            get { return m_message; }
        }
    }
}
