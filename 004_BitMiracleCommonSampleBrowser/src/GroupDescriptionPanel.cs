/*
 * Shows one sample group as a scrollable column: the group description at the top, then for each
 * sample a title link followed by its indented short description. The constructor creates all
 * controls once from the Group. updateControlPositions lays them out by hand and runs again on
 * every SizeChanged, so text rewraps to the new width. Clicking a title raises SampleLinkClicked
 * with the Sample stored in that link's Tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BitMiracle.Common.SampleBrowser
{
    internal partial class GroupDescriptionPanel : UserControl
    {
        /// <summary>
        /// Pixel values used by updateControlPositions; ShortDescriptionMaxHeight is the height of
        /// the layout box passed to MeasureString.
        /// </summary>
        private const int HorizontalMargin = 10;
        private const int SampleDescriptionIndent = 20;
        private const int TopMargin = 10;
        private const int DistanceBetweenLines = 10;
        private const int ShortDescriptionMaxHeight = 60;

        Label m_descriptionLabel = new Label();
        /// <summary>
        /// Parallel with m_sampleDescriptionLabels: index i of both lists belongs to the same
        /// sample, and updateControlPositions relies on this.
        /// </summary>
        List<LinkLabel> m_sampleLinks = new List<LinkLabel>();
        List<Label> m_sampleDescriptionLabels = new List<Label>();

        Group m_group;
        /// <summary>
        /// A 1x1 bitmap that exists only to obtain a Graphics for MeasureString; it is disposed in
        /// Dispose.
        /// </summary>
        Bitmap m_bmpForMeasuring = new Bitmap(1, 1);

        public GroupDescriptionPanel(Group group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            InitializeComponent();
            AutoScrollMargin = new Size(HorizontalMargin, TopMargin);
            m_group = group;
            // Controls must exist before positioning, since updateControlPositions walks the lists
            // filled here.
            buildContent();
            updateControlPositions();
        }

        #region public methods

        public Group Group
        {
            get { return m_group; }
        }

        public event EventHandler<SampleEventArgs> SampleLinkClicked;

        #endregion

        #region private methods

        private void buildContent()
        {
            // Replaces the label created by the field initializer; its Size is set later from the
            // measured text.
            m_descriptionLabel = new Label
            {
                AutoSize = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Left,
                Font = SystemFonts.MessageBoxFont,
                Text = Group.Description,
                UseMnemonic = false
            };

            this.Controls.Add(m_descriptionLabel);

            foreach (Sample sample in Group.Samples)
            {
                // Tag keeps the Sample so the click handler can recover it, and UseMnemonic false
                // shows '&' literally.
                LinkLabel sampleLink = new LinkLabel
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Left,
                    Tag = sample,
                    Text = sample.Title,
                    UseMnemonic = false
                };

                sampleLink.LinkClicked += sampleLink_LinkClicked;
                this.Controls.Add(sampleLink);
                m_sampleLinks.Add(sampleLink);

                // No Font is set here, so these labels use the panel's own Font, which is what the
                // two-argument getControlSize measures with.
                Label descriptionLabel = new Label
                {
                    AutoSize = false,
                    Anchor = AnchorStyles.Top | AnchorStyles.Left,
                    Text = sample.ShortDescription,
                    UseMnemonic = false
                };

                Controls.Add(descriptionLabel);
                m_sampleDescriptionLabels.Add(descriptionLabel);
            }
        }

        private void updateControlPositions()
        {
            // Positioning everything manually because TableLayoutPanel does not support controls
            // scrolling.
            m_descriptionLabel.Location = new Point(HorizontalMargin,
                                                    TopMargin);

            m_descriptionLabel.Size = getControlSize(m_descriptionLabel.Text, HorizontalMargin, m_descriptionLabel.Font);

            // Controls stack downward with DistanceBetweenLines between them: a 30 px high
            // description puts the first link at 10 + 30 + 10 = 50, and a 17 px link then puts its
            // description at 77.
            int distFromTop = TopMargin + m_descriptionLabel.Height + DistanceBetweenLines;

            for (int i = 0; i < m_sampleLinks.Count; ++i)
            {
                m_sampleLinks[i].Location = new Point(HorizontalMargin, distFromTop);
                distFromTop += (m_sampleLinks[i].Height + DistanceBetweenLines);

                Label sampleDescription = m_sampleDescriptionLabels[i];
                sampleDescription.Location = new Point(HorizontalMargin + SampleDescriptionIndent,
                                                       distFromTop);

                sampleDescription.Size = getControlSize(sampleDescription.Text, HorizontalMargin);

                distFromTop += (sampleDescription.Height + DistanceBetweenLines);
            }
        }

        /// <summary>
        /// Usable text width: for x = 10 on a 400 px wide panel this is 400 - 10 - 20 = 370.
        /// </summary>
        private int getDescriptionLabelWidth(int xLocation)
        {
            return Width - xLocation - SampleDescriptionIndent;
        }

        private Size getControlSize(string text, int x)
        {
            return getControlSize(text, x, Font);
        }

        private Size getControlSize(string text, int x, Font font)
        {
            int labelWidth = getDescriptionLabelWidth(x);
            Size measureSize = new Size(labelWidth, ShortDescriptionMaxHeight);
            using (Graphics gr = Graphics.FromImage(m_bmpForMeasuring))
            {
                SizeF size = gr.MeasureString(text, font, measureSize);
                // MeasureString returns floats and the cast truncates them, so adding 1 keeps room
                // for the whole text; 123.6 becomes 124.
                return new Size((int)size.Width + 1, (int)size.Height + 1);
            }
        }

        private void sampleLink_LinkClicked(object sender,
                                            LinkLabelLinkClickedEventArgs e)
        {
            // sender is the LinkLabel whose Tag was set in buildContent, and the event forwards
            // this sender rather than the panel.
            LinkLabel label = sender as LinkLabel;
            Sample sample = label.Tag as Sample;
            if (SampleLinkClicked != null)
                SampleLinkClicked(sender, new SampleEventArgs(sample));
        }

        private void GroupDescriptionPanel_SizeChanged(object sender,
                                                      EventArgs e)
        {
            updateControlPositions();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            if (disposing && m_bmpForMeasuring != null)
                m_bmpForMeasuring.Dispose();

            base.Dispose(disposing);
        }
    }
}
