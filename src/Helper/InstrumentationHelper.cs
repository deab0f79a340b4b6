/*
 * Builds instrumentation records from the caller's arguments plus facts about the current user,
 * machine, add-in settings and moment, for Instrumentation.InstrumentLog to write.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;
using Telbeno.Lmo.Common;

namespace Telbeno.Lmo.Helper
{
    public static class InstrumentationHelper
    {
        /// <summary>
        /// The same record with Details left null.
        /// </summary>
        public static InstrumentationData PrepareInstrumentationData(string functionality, string category, string appType)
        {
            return PrepareInstrumentationData(functionality, category, appType, null);
        }

        /// <summary>
        /// An instrumentation record of this user, machine and moment.
        /// </summary>
        public static InstrumentationData PrepareInstrumentationData(string functionality, string category, string appType, string details)
        {
            // A missing user element leaves LNGUID null instead of failing.
            XElement user = Preferences.Current.UserPreferencesElement.Element("user");
            // The first IPv4 address of this host, or null when there is none, which leaves Ip
            // null.
            IPAddress address = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            // LmoVersion is the version of this helper's assembly and Resource the BrandName
            // setting; the screen size is that of the primary monitor, formatted invariantly, so
            // 1920 by 1080 gives "1920x1080".
            return new InstrumentationData
            {
                Functionality = functionality,
                Category = category,
                UserId = Environment.UserName,
                Timestamp = DateTime.UtcNow,
                AppType = appType,
                LmoVersion = typeof(InstrumentationHelper).Assembly.GetName().Version.ToString(),
                Details = details,
                LNGUID = user == null ? null : (string)user.Attribute("lnguid"),
                HostName = Environment.MachineName,
                Resource = TelbenoConfiguration.TelbenoConfigurationInstance.BrandName,
                Ip = address == null ? null : address.ToString(),
                OS = Environment.OSVersion.ToString(),
                Timezone = TimeZoneInfo.Local.Id,
                ScreenResolution = string.Format(CultureInfo.InvariantCulture, "{0}x{1}", SystemInformation.PrimaryMonitorSize.Width, SystemInformation.PrimaryMonitorSize.Height)
            };
        }
    }
}
