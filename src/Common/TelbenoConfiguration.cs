using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml.Linq;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// The add-in's settings. They are read from Telbeno.Lmo.Settings.xml beside this library; a
    /// key in the appSettings of the host's own configuration file takes precedence.
    /// </summary>
    public sealed class TelbenoConfiguration
    {
        private const string SettingsFileName = "Telbeno.Lmo.Settings.xml";
        private static readonly TelbenoConfiguration s_instance = new TelbenoConfiguration();
        private readonly Dictionary<string, string> m_settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private TelbenoConfiguration()
        {
            // CodeBase is where the library was installed, also when the host runs a shadow copy.
            TelbenoFolderPath = Path.GetDirectoryName(new Uri(typeof(TelbenoConfiguration).Assembly.CodeBase).LocalPath) + Path.DirectorySeparatorChar;
            foreach (XElement setting in XDocument.Load(TelbenoFolderPath + SettingsFileName).Root.Elements("add"))
            {
                m_settings[(string)setting.Attribute("key")] = (string)setting.Attribute("value");
            }
        }

        public static TelbenoConfiguration TelbenoConfigurationInstance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// The folder of the add-in's files, ending with a separator.
        /// </summary>
        public string TelbenoFolderPath { get; private set; }

        /// <summary>
        /// The folder of the user's files, ending with a separator: the setting
        /// TelbenoUserFolderPath, relative to the host's folder, or else the user's application
        /// data folder.
        /// </summary>
        public string TelbenoUserFolderPath
        {
            get
            {
                string userFolder = GetSingleValue("TelbenoUserFolderPath");
                userFolder = string.IsNullOrEmpty(userFolder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telbeno")
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Environment.ExpandEnvironmentVariables(userFolder));
                return Path.GetFullPath(userFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
        }

        public TelbenoAdaptation Adaptation
        {
            get { return (TelbenoAdaptation)Enum.Parse(typeof(TelbenoAdaptation), GetSingleValue("Adaptation")); }
        }

        public string BrandName
        {
            get { return GetSingleValue("BrandName"); }
        }

        /// <summary>
        /// The value of a setting, or null when no setting has that key.
        /// </summary>
        public string GetSingleValue(string key)
        {
            string value = ConfigurationManager.AppSettings[key];
            if (value == null)
            {
                m_settings.TryGetValue(key, out value);
            }

            return value;
        }

        /// <summary>
        /// Sets a setting for the rest of this process, where the host's configuration doesn't
        /// hold it.
        /// </summary>
        public void SetSingleValue(string key, string value)
        {
            m_settings[key] = value;
        }
    }
}
