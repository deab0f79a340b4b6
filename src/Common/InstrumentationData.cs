/*
 * Plain record of one use of the add-in; InstrumentationHelper.PrepareInstrumentationData fills
 * every property, and Instrumentation.InstrumentLog writes them as one tab-separated line.
 */
using System;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// One instrumentation record: what was used, by whom, where and when.
    /// </summary>
    public class InstrumentationData
    {
        public string Functionality { get; set; }
        public string Category { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Set from DateTime.UtcNow by the helper, so it is UTC; the log writes it in the
        /// round-trip "o" format.
        /// </summary>
        public DateTime Timestamp { get; set; }
        public string AppType { get; set; }
        public string LmoVersion { get; set; }
        public string Details { get; set; }
        public string LNGUID { get; set; }
        public string HostName { get; set; }
        public string Resource { get; set; }
        public string Ip { get; set; }
        public string OS { get; set; }
        public string Timezone { get; set; }
        public string ScreenResolution { get; set; }
    }
}
