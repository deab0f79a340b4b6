/*
 * Appends instrumentation records to Instrumentation.log in the user folder; both overloads end in
 * the collection one, which opens the file, writes one line a record and closes it.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using Telbeno.Lmo.Common;

namespace Telbeno.Lmo.Diagnostics.Service
{
    /// <summary>
    /// Records instrumentation data in Instrumentation.log of the user folder, one tab-separated
    /// line a record.
    /// </summary>
    public sealed class Instrumentation
    {
        private static readonly Instrumentation s_current = new Instrumentation();

        private Instrumentation()
        {
        }

        public static Instrumentation Current
        {
            get { return s_current; }
        }

        public void InstrumentLog(InstrumentationData data)
        {
            InstrumentLog(new Collection<InstrumentationData> { data });
        }

        /// <summary>
        /// File.AppendText creates the log when it is absent, so even an empty collection leaves
        /// the file behind.
        /// </summary>
        public void InstrumentLog(Collection<InstrumentationData> data)
        {
            using (StreamWriter writer = File.AppendText(TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "Instrumentation.log"))
            {
                foreach (InstrumentationData item in data)
                {
                    // Fourteen columns in a fixed order that differs from the property order:
                    // timestamp first, then functionality, category, app type and details; a null
                    // field gives an empty column.
                    writer.WriteLine(string.Join("\t", item.Timestamp.ToString("o", CultureInfo.InvariantCulture), item.Functionality, item.Category, item.AppType,
                        item.Details, item.UserId, item.LNGUID, item.LmoVersion, item.HostName, item.Resource, item.Ip, item.OS, item.Timezone, item.ScreenResolution));
                }
            }
        }
    }
}
