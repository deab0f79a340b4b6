using System;
using System.Xml.Linq;
using Telbeno.Lmo.Helper;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// The user's client id, kept in the clientid element of the user preferences.
    /// </summary>
    public static class ClientIdManager
    {
        private static XElement ClientIdElement
        {
            get { return Preferences.Current.UserPreferencesElement.Element("clientid"); }
        }

        /// <summary>
        /// Whether the client id is validated ("True" or "False"), and the address of the
        /// validation page, empty when the old landing page is in use.
        /// </summary>
        public static string[] RetrieveClientValidationFlag()
        {
            return new[] { (string)ClientIdElement.Attribute("validation"), (string)ClientIdElement.Attribute("validationurl") };
        }

        public static bool IsMandatoryClientId()
        {
            return (bool)ClientIdElement.Attribute("mandatory");
        }

        public static void SetClientIdValue(string clientId)
        {
            ClientIdElement.SetAttributeValue("value", clientId);
        }

        public static void SetState(ClientIdState state)
        {
            ClientIdElement.SetAttributeValue("state", state);
        }

        public static void SetResearchDescriptionValue(string researchDescription)
        {
            ClientIdElement.SetAttributeValue("researchdescription", researchDescription);
        }

        public static void SetDescPermId(string descPermId)
        {
            ClientIdElement.SetAttributeValue("descpermid", descPermId);
        }
    }
}
