/*
 * Runs VCMMgr over HTTP against a new VcmServer process for each test. The tests check that builds
 * at or above latestbuild get status 1 and older builds get 2. They also check that the answer's
 * download address fetches the installer, that a repeated request gives "Not Modified", and that
 * an unknown product id throws ServerException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Telbeno.Lmo.ClientProxy;
using Telbeno.Lmo.Common;
using Xunit;

namespace Telbeno.Lmo.Dialogs.Tests
{
    /// <summary>
    /// VCMMgr against the VCM stand-in (stubs/VcmServer), started for each test on a free
    /// loopback port that the VcmConfigUrl setting points at.
    /// </summary>
    public sealed class VcmTests : IDisposable
    {
        private readonly Process m_server;

        public VcmTests()
        {
            // Binding port 0 lets the system pick a free port, which is read back and then
            // released so the server can listen on it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VcmServer.exe");
            // Shell execution must be off for standard output to be redirected, and the redirect
            // is what lets the constructor wait below.
            m_server = Process.Start(new ProcessStartInfo(server, port.ToString()) { UseShellExecute = false, RedirectStandardOutput = true });

            // The stand-in writes its first line once it listens.
            m_server.StandardOutput.ReadLine();
            // Set only after the server listens, so the first request cannot reach a closed port.
            TelbenoConfiguration.TelbenoConfigurationInstance.SetSingleValue("VcmConfigUrl", "http://127.0.0.1:" + port + "/vcm/config");
        }

        public void Dispose()
        {
            // The server loops forever, so it has to be killed.
            m_server.Kill();
            m_server.Dispose();
        }

        [Theory]
        [InlineData("1.1.00", "1")]
        [InlineData("1.0.00", "2")]
        public void TheServiceAnswersWithTheStatusOfTheBuild(string buildVersion, string status)
        {
            // "1.1.00" parses as 1.1.0 and "1.0.00" as 1.0.0, so the file's latestbuild is above
            // 1.0.0 and at most 1.1.0.
            TelbenoVcmConfiguration.Current.LoadConfig(new VCMMgr().RetrieveConfig(ProductRequest(buildVersion)));

            Assert.True(TelbenoVcmConfiguration.Current.ConfigLoaded);
            Assert.Equal(status, TelbenoVcmConfiguration.Current.VersionUpdate.Attribute("status").Value);
            // The server rewrites only versionupdate's status; the versionerror statuses come
            // straight from the file.
            Assert.Equal(new[] { "1", "2" }, TelbenoVcmConfiguration.Current.VersionUpdateData.Elements("versionerror").Select(error => error.Attribute("status").Value));
        }

        [Fact]
        public void TheInstallerAddressOfTheAnswerDownloads()
        {
            XDocument answer = XDocument.Parse(new VCMMgr().RetrieveConfig(ProductRequest("1.0.00")));
            string installer = Path.GetTempFileName();

            using (WebClient webClient = new WebClient())
            {
                // The server made this address absolute against the request URL, so it reaches its
                // /downloads/ path on the same port.
                webClient.DownloadFile(new Uri(answer.Descendants("download64Url").First().Value), installer);
            }

            Assert.Equal(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "downloads", "Setup64.msi")), File.ReadAllText(installer));
        }

        [Fact]
        public void TheHeldETagGivesNotModified()
        {
            VCMData request = ProductRequest("1.0.00");
            VCMMgr vcm = new VCMMgr();
            // The server answers 304 only when If-None-Match equals the answer's hash, so the
            // second call on this VCMMgr must carry the first answer's ETag.
            vcm.RetrieveConfig(request);

            Assert.Equal("Not Modified", vcm.RetrieveConfig(request));
        }

        [Fact]
        public void AnUnknownProductGivesServerException()
        {
            // No UNKNOWN.xml sits beside the server, so it answers 404.
            Assert.Throws<ServerException>(() => new VCMMgr().RetrieveConfig(new VCMData { ProductId = "UNKNOWN", ETagId = "0" }));
        }

        // The request ManualUpgrade makes: the product id of VersionConfig.xml, the build, no configuration held.
        private static VCMData ProductRequest(string buildVersion)
        {
            XDocument versionConfig = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserFolder", "VersionConfig.xml"));
            // An ETagId of "0" never equals the quoted hash, so a full answer always comes back.
            return new VCMData { ProductId = versionConfig.Root.Element("VCMProductId").Value, BuildVersion = buildVersion, ETagId = "0" };
        }
    }
}
