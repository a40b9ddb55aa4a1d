namespace ValneVio.Properties
{
    /// <summary>
    /// The library's user-changeable settings.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Font family of the tree editor's node titles.
        /// </summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("Segoe UI")]
        public string LabelTextFontFamily
        {
            get { return (string)this["LabelTextFontFamily"]; }
            set { this["LabelTextFontFamily"] = value; }
        }
    }
}
