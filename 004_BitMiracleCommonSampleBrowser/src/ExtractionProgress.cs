/*
 * Event data that SampleExtractor.ExtractSamples hands to its optional progress handler after each
 * archive entry it does not exclude.
 */
using System;

namespace BitMiracle.Common.SampleBrowser
{
    internal class ExtractionProgress : EventArgs
    {
        /// <summary>
        /// Receives the loop index from ExtractSamples, so the first entry reports 0.
        /// </summary>
        private int m_numberOfExtractedFiles;
        private int m_totalNumberOfFiles;

        public ExtractionProgress(int numberOfExtractedFiles, int totalNumberOfFiles)
        {
            m_numberOfExtractedFiles = numberOfExtractedFiles;
            m_totalNumberOfFiles = totalNumberOfFiles;
        }

        public int NumberOfExtractedFiles
        {
            get { return m_numberOfExtractedFiles; }
        }

        public int TotalNumberOfFiles
        {
            get { return m_totalNumberOfFiles; }
        }
    }
}
