using System.Globalization;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Reports the problems met in a document that do not stop the work to the optional handler.
    /// </summary>
    internal partial class DocumentProblems
    {
        private readonly System.Action<string> m_handler;

        public DocumentProblems()
        {
        }

        public DocumentProblems(System.Action<string> handler)
        {
            m_handler = handler;
        }

        public void Add(string format, params object[] args)
        {
            string message = format;
            if (args != null && args.Length != 0)
                message = string.Format(CultureInfo.InvariantCulture, format, args);

            if (m_handler != null)
                m_handler(message);
        }
    }
}
