/*
 * Writes a VersionData.xml into a fresh user folder and opens HelpForm. Status 2 shows
 * GetLatestVersionLink carrying the versionerror's downloadUrl as link data; status 1 hides it.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Telbeno.Lmo.Dialogs.Tests
{
    public class HelpFormTests
    {
        /// <summary>
        /// The address is only compared against LinkData and is never fetched.
        /// </summary>
        private const string DownloadUrl = "http://127.0.0.1:8080/download/latest";

        [Theory]
        [InlineData("2", true)]
        [InlineData("1", false)]
        public void AnUpdateInTheVersionDataShowsTheGetLatestVersionLink(string status, bool visible)
        {
            File.WriteAllText(UserFolder.Create() + "VersionData.xml",
                "<versionconfig><versionupdate status='" + status + "' /><versionupdatedata>" +
                "<versionerror status='" + status + "'><downloadUrl>" + DownloadUrl + "</downloadUrl></versionerror>" +
                "</versionupdatedata></versionconfig>");

            using (HelpForm helpForm = new HelpForm())
            {
                // In Windows Forms a child reports Visible as false while its form is hidden, so
                // the form must be shown before the check.
                helpForm.Show();
                LinkLabel link = (LinkLabel)helpForm.Controls.Find("GetLatestVersionLink", true).Single();

                Assert.Equal(visible, link.Visible);
                Assert.Equal(visible, link.Links.Cast<LinkLabel.Link>().Any(l => (string)l.LinkData == DownloadUrl));
                helpForm.Close();
            }
        }
    }
}
