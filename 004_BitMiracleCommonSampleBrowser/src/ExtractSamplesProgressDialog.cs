/*
 * A modal dialog that runs ExtractSamples on a BackgroundWorker once the form is shown, turning
 * each progress callback into a percentage for the bar. The caller must set SampleExtractor and
 * TargetPath before showing it. The progress and completion events run on the UI thread, where the
 * bar and DialogResult are set. Setting DialogResult is what closes the form when it was shown
 * with ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BitMiracle.Common.SampleBrowser
{
    /// <summary>
    /// Extracts the samples into TargetPath on a background thread while showing the progress.
    /// Closes with DialogResult.OK when done; on a failure the error is shown and the dialog closes
    /// with DialogResult.Abort.
    /// </summary>
    internal class ExtractSamplesProgressDialog : Form
    {
        private SampleExtractor m_sampleExtractor;
        private string m_targetPath;
        private ProgressBar m_progressBar = new ProgressBar();
        private Label m_label = new Label();
        private BackgroundWorker m_worker = new BackgroundWorker();

        public ExtractSamplesProgressDialog()
        {
            Text = "Extracting samples";
            Font = SystemFonts.MessageBoxFont;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Without the control box, the dialog has no close button while extraction runs.
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 80);

            m_label.Text = "Extracting samples...";
            m_label.SetBounds(12, 12, 336, 20);
            m_progressBar.SetBounds(12, 40, 336, 24);
            Controls.Add(m_label);
            Controls.Add(m_progressBar);

            m_worker.WorkerReportsProgress = true;
            m_worker.DoWork += worker_DoWork;
            m_worker.ProgressChanged += worker_ProgressChanged;
            m_worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        public SampleExtractor SampleExtractor
        {
            get { return m_sampleExtractor; }
            set { m_sampleExtractor = value; }
        }

        public string TargetPath
        {
            get { return m_targetPath; }
            set { m_targetPath = value; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Started here rather than in the constructor, so the worker captures the UI thread's
            // context for its progress and completion events.
            m_worker.RunWorkerAsync();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            m_sampleExtractor.ExtractSamples(m_targetPath,
                (_sender, progress) =>
                {
                    // The reported number is a zero-based index; excluded entries are never
                    // reported, so the bar may stop short of the end.
                    int percent = (progress.NumberOfExtractedFiles + 1) * 100 / progress.TotalNumberOfFiles;
                    // For example, with 40 files, index 9 gives 10*100/40 = 25 percent.
                    // ReportProgress needs WorkerReportsProgress, which the constructor sets.
                    m_worker.ReportProgress(percent);
                });
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Clamped because setting Value above Maximum throws.
            m_progressBar.Value = Math.Min(e.ProgressPercentage, m_progressBar.Maximum);
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown in DoWork arrives here as e.Error.
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.Abort;
                return;
            }

            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_worker.Dispose();

            base.Dispose(disposing);
        }
    }
}
