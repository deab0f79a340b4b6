using System;
using System.Net;
using System.Resources;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// Functions shared by the dialogs.
    /// </summary>
    public static class CommonFunctions
    {
        private static readonly ResourceManager s_resources = new ResourceManager("Telbeno.Lmo.Dialogs.Common.CommonResources", typeof(CommonFunctions).Assembly);

        /// <summary>
        /// A text of the add-in's resources.
        /// </summary>
        public static string GetFromResource(string name)
        {
            return s_resources.GetString(name);
        }

        /// <summary>
        /// The value of the remember cookie that the sign-in page set for the cookie domain, or
        /// null when there is none.
        /// </summary>
        public static string GetRememberCookie(CookieContainer cookies)
        {
            TelbenoConfiguration configuration = TelbenoConfiguration.TelbenoConfigurationInstance;
            Cookie cookie = cookies.GetCookies(new Uri(configuration.GetSingleValue("CookieDomainUrl")))[configuration.GetSingleValue("RememberCookieName")];
            return cookie == null ? null : cookie.Value;
        }

        /// <summary>
        /// The '|'-separated tokens of an escaped cookie value.
        /// </summary>
        public static string[] GetTokens(string cookieValue)
        {
            return Uri.UnescapeDataString(cookieValue).Split('|');
        }
    }
}
