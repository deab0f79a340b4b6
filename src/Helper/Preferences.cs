using System.IO;
using System.Xml.Linq;
using Telbeno.Lmo.Common;

namespace Telbeno.Lmo.Helper
{
    /// <summary>
    /// The user's preferences (Preferences.xml of the user folder), kept in memory so that every
    /// reader sees the changes the dialogs make, and written to Preferences.xml on each change so
    /// that the next start reads them; and the configuration (Config.xml).
    /// </summary>
    public sealed class Preferences
    {
        private static readonly Preferences s_current = new Preferences();
        private XElement m_userPreferences;
        private string m_userPreferencesPath;

        private Preferences()
        {
        }

        public static Preferences Current
        {
            get { return s_current; }
        }

        /// <summary>
        /// The preferences element of the user folder's Preferences.xml, loaded once for each
        /// user folder; a change of it is saved to that file.
        /// </summary>
        public XElement UserPreferencesElement
        {
            get
            {
                string path = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "Preferences.xml";
                if (m_userPreferences == null || m_userPreferencesPath != path)
                {
                    XDocument document = XDocument.Load(path);
                    document.Changed += (sender, e) => document.Save(path);
                    m_userPreferences = document.Root;
                    m_userPreferencesPath = path;
                }

                return m_userPreferences;
            }
        }

        /// <summary>
        /// Config.xml of the user folder, as it is on disk.
        /// </summary>
        public XDocument ConfigDocument
        {
            get { return XDocument.Load(TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "Config.xml"); }
        }

        public TelbenoUserEntitlement TelbenoUserEntitlement
        {
            get { return new TelbenoUserEntitlement((bool)UserPreferencesElement.Element("entitlement").Attribute("wordrakeword")); }
        }

        /// <summary>
        /// The name of the user's entitlement, which the help address carries.
        /// </summary>
        public string GetEntitlementMappingForCurrentUser()
        {
            return (string)UserPreferencesElement.Element("entitlement").Attribute("mapping");
        }
    }

    /// <summary>
    /// What the user is entitled to.
    /// </summary>
    public class TelbenoUserEntitlement
    {
        public TelbenoUserEntitlement(bool wordRakeWord)
        {
            WordRakeWord = wordRakeWord;
        }

        public bool WordRakeWord { get; private set; }
    }
}
