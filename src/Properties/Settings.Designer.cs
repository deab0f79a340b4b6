namespace Telbeno.Lmo.Dialogs.Properties
{
    using System.Configuration;

    /// <summary>
    /// The library's application settings.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings s_default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return s_default; }
        }

        /// <summary>
        /// The version of the service interface the add-in speaks, "major.minor".
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("1.0")]
        public string LNIVersion
        {
            get { return (string)this["LNIVersion"]; }
        }
    }
}
