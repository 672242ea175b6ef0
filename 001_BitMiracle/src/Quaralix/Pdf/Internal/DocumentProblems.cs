using System.Collections.Generic;
using System.Globalization;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Collects the problems met in a document that do not stop the work: each one is kept and
    /// passed to the optional handler.
    /// </summary>
    internal partial class DocumentProblems
    {
        private readonly List<string> m_messages = new List<string>();
        private readonly System.Action<string> m_handler;

        public DocumentProblems()
        {
        }

        public DocumentProblems(System.Action<string> handler)
        {
            m_handler = handler;
        }

        public IList<string> Messages
        {
            get { return m_messages; }
        }

        public void Add(string format, params object[] args)
        {
            string message = format;
            if (args != null && args.Length != 0)
                message = string.Format(CultureInfo.InvariantCulture, format, args);

            m_messages.Add(message);
            if (m_handler != null)
                m_handler(message);
        }
    }
}
