using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using LN.LMO.LNI.Shared.Contracts.Data;
using Telbeno.Lmo.Common;

namespace Telbeno.Lmo.ClientProxy
{
    /// <summary>
    /// What the VCM service is asked with.
    /// </summary>
    public class VCMData
    {
        public string ProductId { get; set; }
        public string BuildVersion { get; set; }

        /// <summary>
        /// The ETag of the configuration held already; RetrieveConfig sets it to that of the
        /// configuration it returns.
        /// </summary>
        public string ETagId { get; set; }
        public InstrumentationDataRequest Instrumentationdata { get; set; }
        public string LNIVersion { get; set; }
    }

    /// <summary>
    /// The VCM service answered with an error.
    /// </summary>
    [Serializable]
    public class ServerException : Exception
    {
        public ServerException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Client of the VCM service, which serves the version configuration of a product.
    /// </summary>
    public class VCMMgr
    {
        /// <summary>
        /// Posts the request data to the address of the VcmConfigUrl setting, with the held ETag
        /// in If-None-Match. Returns the version configuration XML, or "Not Modified" when the
        /// held one is current.
        /// </summary>
        public string RetrieveConfig(VCMData vcmData)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("VcmConfigUrl"));
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers[HttpRequestHeader.IfNoneMatch] = "\"" + vcmData.ETagId + "\"";
            using (Stream body = request.GetRequestStream())
            {
                new XmlSerializer(typeof(VCMData)).Serialize(body, vcmData);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException exception)
            {
                response = exception.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
            }

            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                if (response.StatusCode == HttpStatusCode.NotModified)
                {
                    return "Not Modified";
                }

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new ServerException(string.Format("VCM service error {0}: {1}", (int)response.StatusCode, text));
                }

                vcmData.ETagId = (response.Headers[HttpResponseHeader.ETag] ?? string.Empty).Trim('"');
                return text;
            }
        }
    }
}
