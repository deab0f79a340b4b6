using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// The version configuration last had from the VCM service or from VersionData.xml.
    /// </summary>
    public sealed class TelbenoVcmConfiguration
    {
        private static readonly TelbenoVcmConfiguration s_current = new TelbenoVcmConfiguration();

        private TelbenoVcmConfiguration()
        {
        }

        public static TelbenoVcmConfiguration Current
        {
            get { return s_current; }
        }

        public bool ConfigLoaded { get; private set; }

        /// <summary>
        /// The versionupdate element: the status and expiry date of the installed version.
        /// </summary>
        public XElement VersionUpdate { get; private set; }

        /// <summary>
        /// The versionupdatedata element: the dialog data of each status.
        /// </summary>
        public XElement VersionUpdateData { get; private set; }

        /// <summary>
        /// Loads VersionData.xml of the user folder, if it is there.
        /// </summary>
        public void LoadConfigFromDisk()
        {
            string path = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "VersionData.xml";
            if (File.Exists(path))
            {
                LoadConfig(File.ReadAllText(path));
            }
        }

        /// <summary>
        /// Loads a versionconfig document.
        /// </summary>
        public void LoadConfig(string xml)
        {
            XDocument document = XDocument.Parse(xml);
            VersionUpdate = document.XPathSelectElement("versionconfig/versionupdate");
            VersionUpdateData = document.XPathSelectElement("versionconfig/versionupdatedata");
            ConfigLoaded = VersionUpdate != null && VersionUpdateData != null;
        }
    }
}
