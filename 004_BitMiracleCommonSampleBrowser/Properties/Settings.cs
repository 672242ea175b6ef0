namespace BitMiracle.Common.SampleBrowser.Properties
{
    /// <summary>
    /// The user settings of the sample browser: the last selection, language and samples folder.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LastSelectedLanguageCSharp
        {
            get { return ((bool)(this["LastSelectedLanguageCSharp"])); }
            set { this["LastSelectedLanguageCSharp"] = value; }
        }

        /// <summary>
        /// The top-level node index of the selected group; -1 when the selection is an ungrouped
        /// sample.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int LastSelectedGroupIndex
        {
            get { return ((int)(this["LastSelectedGroupIndex"])); }
            set { this["LastSelectedGroupIndex"] = value; }
        }

        /// <summary>
        /// The sample index inside the group, or among the top-level nodes when no group is
        /// selected; -1 when the group itself is selected.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastSelectedSampleIndexInGroup
        {
            get { return ((int)(this["LastSelectedSampleIndexInGroup"])); }
            set { this["LastSelectedSampleIndexInGroup"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PathToSamples
        {
            get { return ((string)(this["PathToSamples"])); }
            set { this["PathToSamples"] = value; }
        }
    }
}
