/*
 * Carries the same fields as InstrumentationData in the form sent to a service; VCMData holds one,
 * and RetrieveConfig serializes it with XmlSerializer into the request body, so each public
 * property becomes an XML element.
 */
using System;

namespace LN.LMO.LNI.Shared.Contracts.Data
{
    /// <summary>
    /// An instrumentation record as it is sent to a service.
    /// </summary>
    public class InstrumentationDataRequest
    {
        public string Functionality { get; set; }
        public string Category { get; set; }
        public string UserId { get; set; }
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
