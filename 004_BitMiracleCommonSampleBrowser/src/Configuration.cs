namespace BitMiracle.Common.SampleBrowser
{
    /// <summary>
    /// Build-time choices of the sample browser.
    /// </summary>
    internal static class Configuration
    {
        /// <summary>
        /// When true, ungrouped samples and the samples of each group are listed by title rather
        /// than in the order of samples.xml.
        /// </summary>
        public static bool SortSamplesAlphabetically = true;
    }
}
