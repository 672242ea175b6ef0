// Stand-in for ScintillaNet.Scintilla 2.x, a source code editor control that wraps a native
// Windows library. This one is a RichTextBox with the members the sample browser calls.
using System.Windows.Forms;

namespace ScintillaNet
{
    /// <summary>
    /// A plain text editor for source code: no wrapping, tabs typed into the text, and one font
    /// for the whole text.
    /// </summary>
    public class Scintilla : RichTextBox
    {
        private MarginCollection m_margins = new MarginCollection();
        private ConfigurationManager m_configurationManager = new ConfigurationManager();

        public Scintilla()
        {
            WordWrap = false;
            AcceptsTab = true;
            DetectUrls = false;
        }

        /// <summary>
        /// The margins to the left of the text. Nothing is drawn in them here.
        /// </summary>
        public MarginCollection Margins
        {
            get { return m_margins; }
        }

        /// <summary>
        /// Whether every style uses the control's Font. This editor always does.
        /// </summary>
        public bool UseFont { get; set; }

        public ConfigurationManager ConfigurationManager
        {
            get { return m_configurationManager; }
        }
    }

    public class MarginCollection
    {
        private Margin m_margin1 = new Margin();

        /// <summary>
        /// The line number margin.
        /// </summary>
        public Margin Margin1
        {
            get { return m_margin1; }
        }
    }

    public class Margin
    {
        public int Width { get; set; }
    }

    public class ConfigurationManager
    {
        /// <summary>
        /// The lexer name of the text's language, such as "cs" or "vbscript".
        /// </summary>
        public string Language { get; set; }
    }
}
