/*
 * Holds the descriptive data for one sample (its group, title, short and full descriptions, C# and
 * VB source text and project paths, main class name and a Unicode-font flag) as plain get/set
 * properties. It also provides a static comparison that orders samples by title.
 */
namespace BitMiracle.Common.SampleBrowser
{
    using System;

    internal class Sample
    {
        /// <summary>
        /// Left null until a caller assigns a group, unlike the string fields, which have defaults.
        /// </summary>
        private Group m_group;
        /// <summary>
        /// Each string field starts as an empty string, so its getter returns "" before any
        /// assignment. The setters do no checking, so null can still be stored.
        /// </summary>
        private string m_title = string.Empty;
        private string m_pathToDescription = string.Empty;
        private string m_shortDescription = string.Empty;
        private string m_description = string.Empty;
        private string m_sourceCodeCSharp = string.Empty;
        private string m_pathToProjectCSharp = string.Empty;
        private string m_sourceCodeVb = string.Empty;
        private string m_pathToProjectVb = string.Empty;
        private string m_mainClass = string.Empty;
        private bool m_useUnicodeFont;

        public Group Group
        {
            get { return this.m_group; }
            set { this.m_group = value; }
        }

        public string Title
        {
            get { return this.m_title; }
            set { this.m_title = value; }
        }

        public string PathToDescription
        {
            get { return this.m_pathToDescription; }
            set { this.m_pathToDescription = value; }
        }

        public string ShortDescription
        {
            get { return this.m_shortDescription; }
            set { this.m_shortDescription = value; }
        }

        public string Description
        {
            get { return this.m_description; }
            set { this.m_description = value; }
        }

        public string SourceCodeCSharp
        {
            get { return this.m_sourceCodeCSharp; }
            set { this.m_sourceCodeCSharp = value; }
        }

        public string PathToProjectCSharp
        {
            get { return this.m_pathToProjectCSharp; }
            set { this.m_pathToProjectCSharp = value; }
        }

        public string SourceCodeVb
        {
            get { return this.m_sourceCodeVb; }
            set { this.m_sourceCodeVb = value; }
        }

        public string PathToProjectVb
        {
            get { return this.m_pathToProjectVb; }
            set { this.m_pathToProjectVb = value; }
        }

        public string MainClass
        {
            get { return this.m_mainClass; }
            set { this.m_mainClass = value; }
        }

        public bool UseUnicodeFont
        {
            get { return this.m_useUnicodeFont; }
            set { this.m_useUnicodeFont = value; }
        }

        /// <summary>
        /// The signature matches Comparison&lt;Sample&gt;, so this can be passed directly to a
        /// sort. The same reference, including two nulls, gives 0, and a null sample sorts before
        /// any non-null one.
        /// </summary>
        public static int CompareAlphabetically(Sample first, Sample second)
        {
            if (object.ReferenceEquals(first, second))
                return 0;

            if (null == first)
                return -1;

            if (null == second)
                return 1;

            // Case is ignored, so "apple" and "Apple" compare equal, and "beta" sorts after
            // "Alpha" because B follows A once case is folded.
            return string.Compare(first.Title, second.Title, StringComparison.OrdinalIgnoreCase);
        }
    }
}
