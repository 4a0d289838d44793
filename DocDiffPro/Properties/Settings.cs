/*
 * Exposes user-scoped settings through ApplicationSettingsBase, all through the single shared
 * instance returned by Default. Each property reads and writes the indexer entry that has its own
 * name. Until a user value is saved, the entry holds the default given in the property's
 * attribute.
 */
namespace DocDiffPro.Properties
{
    /// <summary>
    /// User settings kept between runs: the window placement and the dates of the last
    /// identification and version check, as MainWindow reads and saves them.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one instance so that reads and writes from several threads go
        /// through a lock, and every caller of Default shares it.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// When no user value exists, "100, 100" is parsed into a Point. The indexer returns
        /// object, so each cast must match the type stored under that name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100, 100")]
        public global::System.Drawing.Point WindowPos
        {
            get
            {
                return ((global::System.Drawing.Point)(this["WindowPos"]));
            }
            set
            {
                this["WindowPos"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1200, 800")]
        public global::System.Drawing.Size WindowSize
        {
            get
            {
                return ((global::System.Drawing.Size)(this["WindowSize"]));
            }
            set
            {
                this["WindowSize"] = value;
            }
        }

        /// <summary>
        /// Both date entries default to the empty string and are kept as plain text, so any parsing
        /// is left to whoever reads them.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastIdentifyDate
        {
            get
            {
                return ((string)(this["LastIdentifyDate"]));
            }
            set
            {
                this["LastIdentifyDate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastCheckDate
        {
            get
            {
                return ((string)(this["LastCheckDate"]));
            }
            set
            {
                this["LastCheckDate"] = value;
            }
        }
    }
}
