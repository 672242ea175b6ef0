/*
 * Builds and drives the main window of a sample browser: a tree of samples and groups on the left,
 * and either a sample's description and source code or a group's description panel on the right.
 * On load it extracts the sample data into a fresh temporary folder, fills the tree through
 * SetSamples, and restores the last selection from the saved settings. Tree selection changes flow
 * through samplesTree_AfterSelect into loadSelectedSample, which shows the code in the chosen
 * language and writes the selection back to the settings. The buttons compile and run the
 * displayed code, open the runner's working folder, or copy the sample projects to a user-chosen
 * folder and open it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Microsoft.CSharp;
using Microsoft.VisualBasic;

namespace BitMiracle.Common.SampleBrowser
{
    internal class MainForm : Form
    {
        #region Private fields

        /// <summary>
        /// Used twice: once to extract the sample data into the temporary folder, and later by the
        /// progress dialog to copy samples to a user folder; it is disposed together with the form.
        /// </summary>
        private SampleExtractor m_sampleExtractor = new SampleExtractor();
        /// <summary>
        /// Monospaced font sized like the form's message-box font; it is restored whenever a sample
        /// does not ask for a Unicode font.
        /// </summary>
        private readonly Font m_sourceCodeFont;
        /// <summary>
        /// Every sample in tree order, top to bottom: ungrouped samples first, then each group's
        /// samples; the previous and next buttons step through this list.
        /// </summary>
        private List<Sample> m_plainSortedSamples = new List<Sample>();
        /// <summary>
        /// One description panel per group, created on the group's first selection and then kept,
        /// hidden, in the right-hand panel for reuse.
        /// </summary>
        private Dictionary<Group, GroupDescriptionPanel> m_groupDescriptionPanels = 
            new Dictionary<Group, GroupDescriptionPanel>();
        private ScintillaNet.Scintilla m_sourceCode = new ScintillaNet.Scintilla();
        /// <summary>
        /// Stays null until mainForm_Load creates it with the temporary folder as its working
        /// directory.
        /// </summary>
        private SampleRunner m_sampleRunner;

        #endregion

        #region Constructor

        public MainForm()
        {
            Font = SystemFonts.MessageBoxFont;
            m_sourceCodeFont = new Font("Courier New", Font.Size);

            InitializeComponent();

            Text = "Quaralix.Pdf samples";

            m_webLink.Visible = true;
            m_webLink.Text = "Purchase Quaralix.Pdf";
            m_webLink.UseMnemonic = false;

            // don't show line numbers in source code list
            m_sourceCode.Margins.Margin1.Width = 0;

            m_sourceCode.UseFont = true; // color the source code properly using different fonts
            m_sourceCode.Font = m_sourceCodeFont;
            m_sourceCode.Dock = DockStyle.Fill;
            m_rightSplitContainer.Panel2.Controls.Add(m_sourceCode);

            // Keeps the toolbar strip tall enough for the taller of the radio button and the arrow
            // button plus 4 pixels above and below; for example, heights of 17 and 24 give 32.
            m_topSplitContainer.Panel2MinSize = Math.Max(m_csharpRadioButton.Height, m_previousSampleButton.Height) + 8;
            m_splitContainer.Panel1MinSize = 250;
            m_splitContainer.Panel2MinSize = 300; // at least one GroupDescriptionPanel must be completely visible
            m_splitContainer.SplitterDistance = 300;
        }

        #endregion

        #region Public methods
        #region SetSamples method

        /// <summary>
        /// Rebuilds the tree from scratch: ungrouped samples become top-level nodes, optionally
        /// sorted by title, followed by one node per group with that group's samples as children.
        /// It then restores the saved selection.
        /// </summary>
        public void SetSamples(IEnumerable<Sample> samples)
        {
            if (samples == null)
                throw new ArgumentNullException("samples");

            var nonGroupedSamples = new List<Sample>();
            var groups = new List<Group>();
            separateSamples(samples, nonGroupedSamples, groups);

            sortSamplesIfNeed(nonGroupedSamples);
            setPlainSamplesCollection(nonGroupedSamples, groups);

            m_samplesTree.Nodes.Clear();

            foreach (Sample sample in nonGroupedSamples)
            {
                TreeNode sampleNode = createSampleNode(sample);
                m_samplesTree.Nodes.Add(sampleNode);
            }

            // A group's children come from group.Samples, not from the input sequence, so group
            // members keep the group's own order and are never sorted.
            foreach (Group group in groups)
            {
                TreeNode groupNode = createGroupNode(group);
                m_samplesTree.Nodes.Add(groupNode);

                foreach (Sample sample in group.Samples)
                {
                    TreeNode sampleNode = createSampleNode(sample);
                    groupNode.Nodes.Add(sampleNode);
                }
            }

            // Expanding before the selection is restored keeps a restored child node visible.
            m_samplesTree.ExpandAll();

            selectInitialNode();
        }
        #endregion
        #endregion

        #region Private properties

        /// <summary>
        /// Null when nothing is selected or when a group node is selected; the two properties below
        /// never both return a value, because a node's Tag holds either a Sample or a Group.
        /// </summary>
        private Sample SelectedSample
        {
            get { return getSelectedObject<Sample>(); }
        }

        private Group SelectedGroup
        {
            get { return getSelectedObject<Group>(); }
        }

        private bool CurrentLanguageCSharp
        {
            get { return m_csharpRadioButton.Checked; }
        }

        #endregion

        #region Event handling methods

        /// <summary>
        /// A new GUID-named subfolder of the temp path gives each run its own folder for extracted
        /// data and compiled output.
        /// </summary>
        private void mainForm_Load(object sender, EventArgs e)
        {
            string tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDirectory);

            m_sampleRunner = new SampleRunner(tempDirectory);

            // Setting the radio button here raises CheckedChanged, which saves the same value
            // back; no sample is loaded yet, so nothing else happens.
            if (Properties.Settings.Default.LastSelectedLanguageCSharp)
                m_csharpRadioButton.Checked = true;
            else
                m_vbRadioButton.Checked = true;

            try
            {
                m_sampleExtractor.ExtractSampleData(tempDirectory);
                SetSamples(m_sampleExtractor.GetSamples());
            }
            catch (Exception ex)
            {
                // Any extraction or loading failure ends the application after the message,
                // because the tree would otherwise stay empty.
                showError(ex);
                Close();
            }
        }

        private void samplesTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // All group panels are hidden first, so at most one is visible after this handler
            // runs; a sample selection leaves them all hidden.
            foreach (GroupDescriptionPanel panel in m_groupDescriptionPanels.Values)
                panel.Visible = false;

            m_runButton.Enabled = (SelectedSample != null);

            if (SelectedSample != null)
            {
                m_rightSplitContainer.Visible = true;
                loadSelectedSample(true);
            }
            else if (SelectedGroup != null)
            {
                // The group panel fills the same area as the description and code view, so that
                // view is hidden while a group is shown.
                m_rightSplitContainer.Visible = false;

                if (!m_groupDescriptionPanels.ContainsKey(SelectedGroup))
                {
                    GroupDescriptionPanel panel = new GroupDescriptionPanel(SelectedGroup);
                    panel.BackColor = SystemColors.Window;
                    panel.Dock = DockStyle.Fill;
                    panel.SampleLinkClicked +=
                        (_sender, _e) =>
                        {
                            selectSample(_e.Sample, true);
                        };

                    m_splitContainer.Panel2.Controls.Add(panel);
                    m_groupDescriptionPanels.Add(SelectedGroup, panel);
                }

                GroupDescriptionPanel p = m_groupDescriptionPanels[SelectedGroup];
                // The cached panel is switched off and then on again rather than only set visible.
                p.Visible = false;
                p.Visible = true;

                // Stores the group's index among the top-level nodes, with -1 for the sample
                // index, so selectInitialNode later selects just this group node.
                Properties.Settings.Default.LastSelectedGroupIndex = m_samplesTree.Nodes.IndexOf(m_samplesTree.SelectedNode);
                Properties.Settings.Default.LastSelectedSampleIndexInGroup = -1;
                Properties.Settings.Default.Save();
            }
        }

        private void runButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Compiles and runs whatever text is in the editor. The collection also lists
                // warnings, so when HasErrors is true the message shows every entry, warnings
                // included.
                var compilerErrors = runSample();
                if (compilerErrors.HasErrors)
                {
                    var message = new StringBuilder();
                    for (int i = 0; i < compilerErrors.Count; i++)
                        message.AppendLine(compilerErrors[i].ErrorText);

                    MessageBox.Show(message.ToString(), "Compilation failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        private void currentDirectoryButton_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(m_sampleRunner.WorkingDirectory);
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        private void extractSamplesButton_Click(object sender, EventArgs e)
        {
            try
            {
                string pathToSamples = askUserAboutDirectoryForSamples();
                if (string.IsNullOrEmpty(pathToSamples))
                    return;

                // The samples always go into a fixed subfolder of the chosen directory, so the
                // user's folder itself is not overwritten.
                pathToSamples = appendSamplesSubfolder(pathToSamples);

                // extractSamples also returns true when the folder exists and the user declines to
                // overwrite it, so the existing folder is still opened.
                if (extractSamples(pathToSamples, false))
                    System.Diagnostics.Process.Start(pathToSamples);
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        private void openSampleButton_Click(object sender, EventArgs e)
        {
            try
            {
                string pathToSamples = Properties.Settings.Default.PathToSamples;
                // The folder is asked for only when no path is saved yet; the saved path is reused
                // as is.
                if (!isPathToSamplesSet())
                {
                    pathToSamples = askUserAboutDirectoryForSamples();
                    if (string.IsNullOrEmpty(pathToSamples))
                        return;

                    pathToSamples = appendSamplesSubfolder(pathToSamples);
                }

                // An existing folder is kept unchanged and only recorded in the settings;
                // extraction runs only when the folder is missing.
                extractSamples(pathToSamples, dontExtractIfExists: true);
                openDirectoryWithSamples();
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        private void webLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.pdf-vendor.example/pdf-library/purchase.aspx");
        }

        private void previousSampleButton_Click(object sender, EventArgs e)
        {
            // Relies on the button being enabled only when a neighbour exists, which
            // setNeighbourSampleButtonsEnabled decides from this same list.
            int prevSampleIndex = m_plainSortedSamples.IndexOf(SelectedSample);
            selectSample(m_plainSortedSamples[prevSampleIndex - 1], false);
        }

        private void nextSampleButton_Click(object sender, EventArgs e)
        {
            int nextSampleIndex = m_plainSortedSamples.IndexOf(SelectedSample);
            selectSample(m_plainSortedSamples[nextSampleIndex + 1], false);
        }

        private void languageRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons share this handler, so a switch raises it for the button being
            // unchecked and for the one being checked; each call reloads the code without touching
            // the description.
            Properties.Settings.Default.LastSelectedLanguageCSharp = CurrentLanguageCSharp;
            Properties.Settings.Default.Save();

            if (SelectedSample != null)
                loadSelectedSample(false);
        }

        private void topSplitContainer_Resize(object sender, EventArgs e)
        {
            // Centres the link horizontally in the gap between the VB radio button and the
            // previous button. For example, a gap from 123 to 405 is 282 pixels wide, and an
            // 83-pixel link gets left = 123 + (282 - 83) / 2 = 222.
            int freeSpace = m_previousSampleButton.Left - m_vbRadioButton.Right;
            m_webLink.Left = (m_vbRadioButton.Right + (freeSpace - m_webLink.Width) / 2);

            // Centres each toolbar control vertically; a 24-pixel button in a 30-pixel panel gets
            // top 3.
            int panelHeight = m_topSplitContainer.Panel2.Height;
            foreach (Control control in m_topSplitContainer.Panel2.Controls)
                control.Top = (panelHeight - control.Height) / 2;
        }

        private void topSplitContainer_Panel2_Paint(object sender, PaintEventArgs e)
        {
            int width = m_topSplitContainer.Panel2.Width;
            int height = m_topSplitContainer.Panel2.Height;

            // Draws separator lines at the top and bottom edges of the toolbar strip.
            e.Graphics.DrawLine(Pens.Black, 0, 1, width, 1);
            e.Graphics.DrawLine(Pens.Black, 0, height - 1, width, height - 1);
        }

        #endregion

        #region Private methods
        #region SetSamples helpers methods

        /// <summary>
        /// Groups are collected in the order of their first member and are deduplicated with
        /// Contains, so a group whose samples are scattered through the input still appears once.
        /// </summary>
        private static void separateSamples(IEnumerable<Sample> samples, List<Sample> nonGroupedSamples, List<Group> groups)
        {
            foreach (var sample in samples)
            {
                if (sample.Group == null)
                    nonGroupedSamples.Add(sample);
                else if (!groups.Contains(sample.Group))
                    groups.Add(sample.Group);
            }
        }

        private static void sortSamplesIfNeed(List<Sample> nonGroupedSamples)
        {
            if (Configuration.SortSamplesAlphabetically)
                nonGroupedSamples.Sort(Sample.CompareAlphabetically);
        }

        /// <summary>
        /// Must use the same order as the tree nodes built in SetSamples; otherwise the previous
        /// and next buttons would jump to samples out of order.
        /// </summary>
        private void setPlainSamplesCollection(List<Sample> nonGroupedSamples, List<Group> groups)
        {
            m_plainSortedSamples.Clear();

            m_plainSortedSamples.AddRange(nonGroupedSamples);
            foreach (var group in groups)
                m_plainSortedSamples.AddRange(group.Samples);
        }

        private static TreeNode createSampleNode(Sample sample)
        {
            // The title doubles as the node key, which lets selectSample find nodes through the
            // collection's string indexer; with duplicate titles the indexer returns the first
            // match.
            return new TreeNode(sample.Title) { Name = sample.Title, Tag = sample };
        }

        private static TreeNode createGroupNode(Group group)
        {
            return new TreeNode(group.Title) { Name = group.Title, Tag = group };
        }
        #endregion

        #region Event handling helpers

        private T getSelectedObject<T>()
            where T : class
        {
            var selectedNode = m_samplesTree.SelectedNode;
            if (selectedNode != null && selectedNode.Tag is T)
                return (T)selectedNode.Tag;

            return null;
        }

        /// <summary>
        /// Settings hold either a top-level index plus an index within that node's children, or -1
        /// plus a top-level index. For example, group 2 with sample 1 selects the third top-level
        /// node and then its second child, while -1 and 0 select the first top-level node. Any
        /// index out of range is ignored, leaving the previous step's selection.
        /// </summary>
        private void selectInitialNode()
        {
            if (m_samplesTree.Nodes.Count == 0)
                return;

            int groupIndex = Properties.Settings.Default.LastSelectedGroupIndex;
            int sampleIndex = Properties.Settings.Default.LastSelectedSampleIndexInGroup;

            var nodesCollection = m_samplesTree.Nodes;
            bool isGroupIndexValid = (groupIndex >= 0 && groupIndex < m_samplesTree.Nodes.Count);
            if (isGroupIndexValid)
            {
                int actualGroupIndex = (isGroupIndexValid ? groupIndex : 0);
                var groupNode = m_samplesTree.Nodes[actualGroupIndex];

                m_samplesTree.SelectedNode = groupNode;
                nodesCollection = groupNode.Nodes;
            }

            bool isSampleIndexValid = (sampleIndex >= 0 && sampleIndex < nodesCollection.Count);
            if (isSampleIndexValid)
                m_samplesTree.SelectedNode = nodesCollection[sampleIndex];
        }

        /// <summary>
        /// Top-level samples are found directly by title; grouped samples are found inside their
        /// group's node.
        /// </summary>
        private void selectSample(Sample sample, bool selectGroupBefore)
        {
            if (sample == null)
                return;

            if (sample.Group == null)
            {
                m_samplesTree.SelectedNode = m_samplesTree.Nodes[sample.Title];
                return;
            }

            var groupNode = m_samplesTree.Nodes[sample.Group.Title];
            // Clearing the selection first turns the following assignments into real selection
            // changes, so AfterSelect runs for each of them, including the group's when
            // selectGroupBefore is set.
            m_samplesTree.SelectedNode = null; // unselect
            if (selectGroupBefore)
                m_samplesTree.SelectedNode = groupNode;

            m_samplesTree.SelectedNode = groupNode.Nodes[sample.Title];
        }

        /// <summary>
        /// Called only while a sample node is selected. updateDescription is false for language
        /// switches, which change only the code.
        /// </summary>
        private void loadSelectedSample(bool updateDescription)
        {
            bool sampleSupportsVb = !string.IsNullOrEmpty(SelectedSample.SourceCodeVb);
            m_vbRadioButton.Visible = sampleSupportsVb;

            if (updateDescription)
                m_descriptionTextBox.Text = SelectedSample.Description;

            // Checking the C# button raises CheckedChanged, whose handler reloads this sample in
            // C#, so the rest of the work is left to that call.
            if (!CurrentLanguageCSharp && !sampleSupportsVb)
            {
                m_csharpRadioButton.Checked = true;
                return;
            }

            setSourceCode();
            setNeighbourSampleButtonsEnabled();

            saveSelectedSample();
        }

        /// <summary>
        /// Writes the two indices in the format selectInitialNode reads: parent index and child
        /// index for a grouped sample, or -1 and the top-level index otherwise.
        /// </summary>
        private void saveSelectedSample()
        {
            var sampleNode = m_samplesTree.SelectedNode;
            if (SelectedSample.Group != null)
            {
                var groupNode = sampleNode.Parent;
                Properties.Settings.Default.LastSelectedGroupIndex = m_samplesTree.Nodes.IndexOf(groupNode);
                Properties.Settings.Default.LastSelectedSampleIndexInGroup = groupNode.Nodes.IndexOf(sampleNode);
            }
            else
            {
                Properties.Settings.Default.LastSelectedGroupIndex = -1;
                Properties.Settings.Default.LastSelectedSampleIndexInGroup = m_samplesTree.Nodes.IndexOf(sampleNode);
            }

            Properties.Settings.Default.Save();
        }

        private void setSourceCode()
        {
            m_sourceCode.Text = (CurrentLanguageCSharp ? SelectedSample.SourceCodeCSharp : SelectedSample.SourceCodeVb);
            // These names choose the syntax-highlighting configuration of the editor control.
            m_sourceCode.ConfigurationManager.Language = (CurrentLanguageCSharp ? "cs" : "vbscript");

            if (SelectedSample.UseUnicodeFont)
            {
                string unicodeFontName = "Arial Unicode MS";
                // When the requested family is not installed, the Font constructor falls back to
                // another family, so a different Name shows the font is missing.
                Font font = new Font(unicodeFontName, Font.Size);
                if (font.Name != unicodeFontName)
                {
                    font = new Font("NSimSun", Font.Size);
                }

                m_sourceCode.Font = font;
            }
            else
            {
                m_sourceCode.Font = m_sourceCodeFont;
            }
        }

        /// <summary>
        /// The first sample disables only the previous button and the last disables only the next
        /// button; a list of zero or one sample disables both.
        /// </summary>
        private void setNeighbourSampleButtonsEnabled()
        {
            if (m_plainSortedSamples.Count <= 1)
            {
                m_previousSampleButton.Enabled = m_nextSampleButton.Enabled = false;
                return;
            }

            m_previousSampleButton.Enabled = m_nextSampleButton.Enabled = true;
            if (m_plainSortedSamples.IndexOf(SelectedSample) == 0)
                m_previousSampleButton.Enabled = false;
            else if (m_plainSortedSamples.IndexOf(SelectedSample) == m_plainSortedSamples.Count - 1)
                m_nextSampleButton.Enabled = false;
        }
        #endregion
        #endregion

        private void showError(Exception ex)
        {
            MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static bool isPathToSamplesSet()
        {
            return !string.IsNullOrEmpty(Properties.Settings.Default.PathToSamples);
        }

        /// <summary>
        /// True only when a path is saved and that folder exists at this moment.
        /// </summary>
        private static bool isSamplesAlreadyExtracted()
        {
            if (!isPathToSamplesSet())
                return false;

            return Directory.Exists(Properties.Settings.Default.PathToSamples);
        }

        private string appendSamplesSubfolder(string path)
        {
            return Path.Combine(path, "Quaralix.Pdf Library Samples");
        }

        /// <summary>
        /// The language comes from the radio buttons, and the entry class comes from the selected
        /// sample.
        /// </summary>
        private CompilerErrorCollection runSample()
        {
            string source = m_sourceCode.Text;
            if (CurrentLanguageCSharp)
                return m_sampleRunner.Run<CSharpCodeProvider>(source, SelectedSample.MainClass);

            return m_sampleRunner.Run<VBCodeProvider>(source, SelectedSample.MainClass);
        }

        /// <summary>
        /// Returns an empty string when the dialog is cancelled, which callers treat as "do
        /// nothing".
        /// </summary>
        private static string askUserAboutDirectoryForSamples()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = true;
                dialog.Description = "Select folder for samples:";

                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                    return dialog.SelectedPath;
            }

            return string.Empty;
        }

        private bool overwriteExistingSamples(string existingFolder)
        {
            string message = string.Format("The {0} folder already exists. Do you want to overwrite samples in it?",
                existingFolder);
            DialogResult result = MessageBox.Show(this, message, "Overwrite samples", MessageBoxButtons.YesNo);
            return (result == DialogResult.Yes);
        }

        /// <summary>
        /// Returns false only when the extraction dialog does not end with OK. Declining to
        /// overwrite returns true but leaves the saved path unchanged, while every other true
        /// result saves pathToSamples.
        /// </summary>
        private bool extractSamples(string pathToSamples, bool dontExtractIfExists)
        {
            if (Directory.Exists(pathToSamples))
            {
                if (dontExtractIfExists)
                {
                    Properties.Settings.Default.PathToSamples = pathToSamples;
                    Properties.Settings.Default.Save();

                    return true;
                }

                if (!overwriteExistingSamples(pathToSamples))
                    return true;
            }

            using (var dialog = new ExtractSamplesProgressDialog())
            {
                dialog.SampleExtractor = m_sampleExtractor;
                dialog.TargetPath = pathToSamples;
                dialog.StartPosition = FormStartPosition.CenterParent;

                bool success = (dialog.ShowDialog(this) == DialogResult.OK);
                if (success)
                {
                    Properties.Settings.Default.PathToSamples = pathToSamples;
                    Properties.Settings.Default.Save();

                    return true;

                }
            }

            return false;
        }

        /// <summary>
        /// Opens the selected sample's own subfolder when it exists, and the samples root
        /// otherwise, including when no sample is selected.
        /// </summary>
        private void openDirectoryWithSamples()
        {
            if (!isSamplesAlreadyExtracted())
                return;

            string pathToSamples = Properties.Settings.Default.PathToSamples;
            if (SelectedSample == null)
            {
                System.Diagnostics.Process.Start(pathToSamples);
                return;
            }

            string pathToSelectedSample = Path.Combine(pathToSamples, getPathToSelectedSample());
            if (Directory.Exists(pathToSelectedSample))
                System.Diagnostics.Process.Start(pathToSelectedSample);
            else
                System.Diagnostics.Process.Start(pathToSamples);
        }

        /// <summary>
        /// Prefers the folder of the sample's description file and falls back to the C# project
        /// path, so a description path ending in "Hello\readme.txt" yields the folder "Hello";
        /// either result is combined with the samples root.
        /// </summary>
        private string getPathToSelectedSample()
        {
            string pathToDescription = SelectedSample.PathToDescription;
            if (!string.IsNullOrEmpty(pathToDescription))
                return Path.GetDirectoryName(pathToDescription);
            return SelectedSample.PathToProjectCSharp;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // The extractor is disposed whether disposing is true or false.
            if (m_sampleExtractor != null)
                m_sampleExtractor.Dispose();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.m_toolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.m_container = new System.Windows.Forms.SplitContainer();
            this.m_splitContainer = new System.Windows.Forms.SplitContainer();
            this.m_samplesTree = new System.Windows.Forms.TreeView();
            this.m_rightSplitContainer = new System.Windows.Forms.SplitContainer();
            this.m_topSplitContainer = new System.Windows.Forms.SplitContainer();
            this.m_descriptionTextBox = new System.Windows.Forms.RichTextBox();
            this.m_webLink = new System.Windows.Forms.LinkLabel();
            this.m_vbRadioButton = new System.Windows.Forms.RadioButton();
            this.m_csharpRadioButton = new System.Windows.Forms.RadioButton();
            this.m_extractSamplesButton = new System.Windows.Forms.Button();
            this.m_currentDirectoryButton = new System.Windows.Forms.Button();
            this.m_openSampleButton = new System.Windows.Forms.Button();
            this.m_runButton = new System.Windows.Forms.Button();
            this.m_ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_nextSampleButton = new System.Windows.Forms.Button();
            this.m_previousSampleButton = new System.Windows.Forms.Button();
            this.m_toolStripContainer.ContentPanel.SuspendLayout();
            this.m_toolStripContainer.SuspendLayout();
            this.m_container.Panel1.SuspendLayout();
            this.m_container.Panel2.SuspendLayout();
            this.m_container.SuspendLayout();
            this.m_splitContainer.Panel1.SuspendLayout();
            this.m_splitContainer.Panel2.SuspendLayout();
            this.m_splitContainer.SuspendLayout();
            this.m_rightSplitContainer.Panel1.SuspendLayout();
            this.m_rightSplitContainer.SuspendLayout();
            this.m_topSplitContainer.Panel1.SuspendLayout();
            this.m_topSplitContainer.Panel2.SuspendLayout();
            this.m_topSplitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_toolStripContainer
            // 
            // 
            // m_toolStripContainer.ContentPanel
            // 
            this.m_toolStripContainer.ContentPanel.Controls.Add(this.m_container);
            this.m_toolStripContainer.ContentPanel.Size = new System.Drawing.Size(784, 487);
            this.m_toolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolStripContainer.Location = new System.Drawing.Point(0, 0);
            this.m_toolStripContainer.Name = "m_toolStripContainer";
            this.m_toolStripContainer.Size = new System.Drawing.Size(784, 512);
            this.m_toolStripContainer.TabIndex = 0;
            this.m_toolStripContainer.Text = "toolStripContainer1";
            // 
            // m_container
            // 
            this.m_container.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_container.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.m_container.IsSplitterFixed = true;
            this.m_container.Location = new System.Drawing.Point(0, 0);
            this.m_container.Margin = new System.Windows.Forms.Padding(2);
            this.m_container.Name = "m_container";
            this.m_container.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // m_container.Panel1
            // 
            this.m_container.Panel1.Controls.Add(this.m_splitContainer);
            // 
            // m_container.Panel2
            // 
            this.m_container.Panel2.Controls.Add(this.m_extractSamplesButton);
            this.m_container.Panel2.Controls.Add(this.m_currentDirectoryButton);
            this.m_container.Panel2.Controls.Add(this.m_openSampleButton);
            this.m_container.Panel2.Controls.Add(this.m_runButton);
            this.m_container.Panel2MinSize = 50;
            this.m_container.Size = new System.Drawing.Size(784, 487);
            this.m_container.SplitterDistance = 434;
            this.m_container.SplitterWidth = 3;
            this.m_container.TabIndex = 2;
            // 
            // m_splitContainer
            // 
            this.m_splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_splitContainer.Location = new System.Drawing.Point(0, 0);
            this.m_splitContainer.Name = "m_splitContainer";
            // 
            // m_splitContainer.Panel1
            // 
            this.m_splitContainer.Panel1.Controls.Add(this.m_samplesTree);
            this.m_splitContainer.Panel1MinSize = 300;
            // 
            // m_splitContainer.Panel2
            // 
            this.m_splitContainer.Panel2.Controls.Add(this.m_rightSplitContainer);
            this.m_splitContainer.Size = new System.Drawing.Size(784, 434);
            this.m_splitContainer.SplitterDistance = 300;
            this.m_splitContainer.SplitterWidth = 3;
            this.m_splitContainer.TabIndex = 1;
            // 
            // m_samplesTree
            // 
            this.m_samplesTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_samplesTree.HideSelection = false;
            this.m_samplesTree.Location = new System.Drawing.Point(0, 0);
            this.m_samplesTree.Name = "m_samplesTree";
            this.m_samplesTree.Size = new System.Drawing.Size(300, 434);
            this.m_samplesTree.TabIndex = 0;
            this.m_samplesTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.samplesTree_AfterSelect);
            // 
            // m_rightSplitContainer
            // 
            this.m_rightSplitContainer.BackColor = System.Drawing.SystemColors.Window;
            this.m_rightSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_rightSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.m_rightSplitContainer.Name = "m_rightSplitContainer";
            this.m_rightSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // m_rightSplitContainer.Panel1
            // 
            this.m_rightSplitContainer.Panel1.Controls.Add(this.m_topSplitContainer);
            this.m_rightSplitContainer.Panel1MinSize = 120;
            this.m_rightSplitContainer.Panel2MinSize = 150;
            this.m_rightSplitContainer.Size = new System.Drawing.Size(481, 434);
            this.m_rightSplitContainer.SplitterDistance = 120;
            this.m_rightSplitContainer.TabIndex = 1;
            // 
            // m_topSplitContainer
            // 
            this.m_topSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_topSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.m_topSplitContainer.IsSplitterFixed = true;
            this.m_topSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.m_topSplitContainer.Margin = new System.Windows.Forms.Padding(2);
            this.m_topSplitContainer.Name = "m_topSplitContainer";
            this.m_topSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // m_topSplitContainer.Panel1
            // 
            this.m_topSplitContainer.Panel1.Controls.Add(this.m_descriptionTextBox);
            // 
            // m_topSplitContainer.Panel2
            // 
            this.m_topSplitContainer.Panel2.Controls.Add(this.m_webLink);
            this.m_topSplitContainer.Panel2.Controls.Add(this.m_nextSampleButton);
            this.m_topSplitContainer.Panel2.Controls.Add(this.m_previousSampleButton);
            this.m_topSplitContainer.Panel2.Controls.Add(this.m_vbRadioButton);
            this.m_topSplitContainer.Panel2.Controls.Add(this.m_csharpRadioButton);
            this.m_topSplitContainer.Panel2.Paint += new System.Windows.Forms.PaintEventHandler(this.topSplitContainer_Panel2_Paint);
            this.m_topSplitContainer.Panel2MinSize = 30;
            this.m_topSplitContainer.Size = new System.Drawing.Size(481, 120);
            this.m_topSplitContainer.SplitterDistance = 87;
            this.m_topSplitContainer.SplitterWidth = 3;
            this.m_topSplitContainer.TabIndex = 3;
            this.m_topSplitContainer.Resize += new System.EventHandler(this.topSplitContainer_Resize);
            // 
            // m_descriptionTextBox
            // 
            this.m_descriptionTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.m_descriptionTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_descriptionTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_descriptionTextBox.Location = new System.Drawing.Point(0, 0);
            this.m_descriptionTextBox.Margin = new System.Windows.Forms.Padding(2);
            this.m_descriptionTextBox.Name = "m_descriptionTextBox";
            this.m_descriptionTextBox.ReadOnly = true;
            this.m_descriptionTextBox.Size = new System.Drawing.Size(481, 87);
            this.m_descriptionTextBox.TabIndex = 0;
            this.m_descriptionTextBox.Text = "Some description";
            // 
            // m_webLink
            // 
            this.m_webLink.AutoSize = true;
            this.m_webLink.Location = new System.Drawing.Point(218, 9);
            this.m_webLink.Name = "m_webLink";
            this.m_webLink.Size = new System.Drawing.Size(83, 13);
            this.m_webLink.TabIndex = 5;
            this.m_webLink.TabStop = true;
            this.m_webLink.Text = "Visit our website";
            this.m_webLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.webLink_LinkClicked);
            // 
            // m_vbRadioButton
            // 
            this.m_vbRadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_vbRadioButton.AutoSize = true;
            this.m_vbRadioButton.Location = new System.Drawing.Point(59, 7);
            this.m_vbRadioButton.Margin = new System.Windows.Forms.Padding(2);
            this.m_vbRadioButton.Name = "m_vbRadioButton";
            this.m_vbRadioButton.Size = new System.Drawing.Size(64, 17);
            this.m_vbRadioButton.TabIndex = 1;
            this.m_vbRadioButton.Text = "VB.NET";
            this.m_vbRadioButton.UseVisualStyleBackColor = true;
            this.m_vbRadioButton.CheckedChanged += new System.EventHandler(this.languageRadioButton_CheckedChanged);
            // 
            // m_csharpRadioButton
            // 
            this.m_csharpRadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_csharpRadioButton.AutoSize = true;
            this.m_csharpRadioButton.Checked = true;
            this.m_csharpRadioButton.Location = new System.Drawing.Point(5, 7);
            this.m_csharpRadioButton.Margin = new System.Windows.Forms.Padding(2);
            this.m_csharpRadioButton.Name = "m_csharpRadioButton";
            this.m_csharpRadioButton.Size = new System.Drawing.Size(39, 17);
            this.m_csharpRadioButton.TabIndex = 0;
            this.m_csharpRadioButton.TabStop = true;
            this.m_csharpRadioButton.Text = "C#";
            this.m_csharpRadioButton.UseVisualStyleBackColor = true;
            this.m_csharpRadioButton.CheckedChanged += new System.EventHandler(this.languageRadioButton_CheckedChanged);
            // 
            // m_extractSamplesButton
            // 
            this.m_extractSamplesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_extractSamplesButton.AutoSize = true;
            this.m_extractSamplesButton.Location = new System.Drawing.Point(458, 15);
            this.m_extractSamplesButton.Name = "m_extractSamplesButton";
            this.m_extractSamplesButton.Size = new System.Drawing.Size(91, 25);
            this.m_extractSamplesButton.TabIndex = 4;
            this.m_extractSamplesButton.Text = "Extract samples";
            this.m_extractSamplesButton.UseVisualStyleBackColor = true;
            this.m_extractSamplesButton.Click += new System.EventHandler(this.extractSamplesButton_Click);
            // 
            // m_currentDirectoryButton
            // 
            this.m_currentDirectoryButton.AutoSize = true;
            this.m_currentDirectoryButton.Location = new System.Drawing.Point(22, 14);
            this.m_currentDirectoryButton.Margin = new System.Windows.Forms.Padding(2);
            this.m_currentDirectoryButton.Name = "m_currentDirectoryButton";
            this.m_currentDirectoryButton.Size = new System.Drawing.Size(166, 26);
            this.m_currentDirectoryButton.TabIndex = 3;
            this.m_currentDirectoryButton.Text = "Open folder with generated files";
            this.m_currentDirectoryButton.UseVisualStyleBackColor = true;
            this.m_currentDirectoryButton.Click += new System.EventHandler(this.currentDirectoryButton_Click);
            // 
            // m_openSampleButton
            // 
            this.m_openSampleButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_openSampleButton.AutoSize = true;
            this.m_openSampleButton.Location = new System.Drawing.Point(567, 15);
            this.m_openSampleButton.Name = "m_openSampleButton";
            this.m_openSampleButton.Size = new System.Drawing.Size(91, 25);
            this.m_openSampleButton.TabIndex = 1;
            this.m_openSampleButton.Text = "Open sample";
            this.m_openSampleButton.UseVisualStyleBackColor = true;
            this.m_openSampleButton.Click += new System.EventHandler(this.openSampleButton_Click);
            // 
            // m_runButton
            // 
            this.m_runButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_runButton.AutoSize = true;
            this.m_runButton.Location = new System.Drawing.Point(676, 15);
            this.m_runButton.Name = "m_runButton";
            this.m_runButton.Size = new System.Drawing.Size(87, 25);
            this.m_runButton.TabIndex = 2;
            this.m_runButton.Text = "Run sample";
            this.m_runButton.UseVisualStyleBackColor = true;
            this.m_runButton.Click += new System.EventHandler(this.runButton_Click);
            // 
            // m_nextSampleButton
            // 
            this.m_nextSampleButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_nextSampleButton.Image = global::BitMiracle.Common.SampleBrowser.Properties.Resources.DownArrow;
            this.m_nextSampleButton.Location = new System.Drawing.Point(436, 3);
            this.m_nextSampleButton.Name = "m_nextSampleButton";
            this.m_nextSampleButton.Size = new System.Drawing.Size(24, 24);
            this.m_nextSampleButton.TabIndex = 3;
            this.m_nextSampleButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.m_ToolTip.SetToolTip(this.m_nextSampleButton, "Next sample");
            this.m_nextSampleButton.UseVisualStyleBackColor = true;
            this.m_nextSampleButton.Click += new System.EventHandler(this.nextSampleButton_Click);
            // 
            // m_previousSampleButton
            // 
            this.m_previousSampleButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_previousSampleButton.Image = global::BitMiracle.Common.SampleBrowser.Properties.Resources.UpArrow;
            this.m_previousSampleButton.Location = new System.Drawing.Point(405, 3);
            this.m_previousSampleButton.Name = "m_previousSampleButton";
            this.m_previousSampleButton.Size = new System.Drawing.Size(24, 24);
            this.m_previousSampleButton.TabIndex = 2;
            this.m_previousSampleButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.m_ToolTip.SetToolTip(this.m_previousSampleButton, "Previous sample");
            this.m_previousSampleButton.UseVisualStyleBackColor = true;
            this.m_previousSampleButton.Click += new System.EventHandler(this.previousSampleButton_Click);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(784, 512);
            this.Controls.Add(this.m_toolStripContainer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(800, 550);
            this.Name = "MainForm";
            this.Text = "Demo samples";
            this.Load += new System.EventHandler(this.mainForm_Load);
            this.m_toolStripContainer.ContentPanel.ResumeLayout(false);
            this.m_toolStripContainer.ResumeLayout(false);
            this.m_toolStripContainer.PerformLayout();
            this.m_container.Panel1.ResumeLayout(false);
            this.m_container.Panel2.ResumeLayout(false);
            this.m_container.Panel2.PerformLayout();
            this.m_container.ResumeLayout(false);
            this.m_splitContainer.Panel1.ResumeLayout(false);
            this.m_splitContainer.Panel2.ResumeLayout(false);
            this.m_splitContainer.ResumeLayout(false);
            this.m_rightSplitContainer.Panel1.ResumeLayout(false);
            this.m_rightSplitContainer.ResumeLayout(false);
            this.m_topSplitContainer.Panel1.ResumeLayout(false);
            this.m_topSplitContainer.Panel2.ResumeLayout(false);
            this.m_topSplitContainer.Panel2.PerformLayout();
            this.m_topSplitContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        
        private System.ComponentModel.IContainer components;
        private ToolStripContainer m_toolStripContainer;
        private SplitContainer m_splitContainer;
        private TreeView m_samplesTree;
        private SplitContainer m_rightSplitContainer;
        /// <summary>
        /// Outer horizontal split: the upper part holds the tree and the content area, the fixed
        /// lower part holds the action buttons.
        /// </summary>
        private SplitContainer m_container;
        private Button m_openSampleButton;
        private Button m_runButton;
        /// <summary>
        /// Splits the description box from the toolbar strip with the language radio buttons, the
        /// navigation arrows and the link.
        /// </summary>
        private SplitContainer m_topSplitContainer;
        private RadioButton m_vbRadioButton;
        private RadioButton m_csharpRadioButton;
        private Button m_currentDirectoryButton;
        private RichTextBox m_descriptionTextBox;
        private Button m_extractSamplesButton;

        private Button m_previousSampleButton;
        private Button m_nextSampleButton;
        private ToolTip m_ToolTip;
        private LinkLabel m_webLink;
    }
}
