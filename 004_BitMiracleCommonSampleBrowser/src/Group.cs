/*
 * Holds a sample group's title, description text and member samples, filled by SampleExtractor
 * while it parses the configuration.
 */
using System.Collections.Generic;

namespace BitMiracle.Common.SampleBrowser
{
    internal class Group
    {
        private string m_title = string.Empty;
        private string m_description = string.Empty;
        private List<Sample> m_samples = new List<Sample>();


        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        /// <summary>
        /// There is no setter, so SampleExtractor adds to and sorts this list in place.
        /// </summary>
        public List<Sample> Samples
        {
            get { return m_samples; }
        }
    }
}
