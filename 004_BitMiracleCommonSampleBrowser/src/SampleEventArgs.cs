using System;

namespace BitMiracle.Common.SampleBrowser
{
    /// <summary>
    /// Carries the sample whose link was clicked in a GroupDescriptionPanel.
    /// </summary>
    internal class SampleEventArgs : EventArgs
    {
        private Sample m_sample;

        public SampleEventArgs(Sample sample)
        {
            m_sample = sample;
        }

        public Sample Sample
        {
            get { return m_sample; }
        }
    }
}
