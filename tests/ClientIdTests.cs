using Xunit;

namespace Telbeno.Lmo.Dialogs.Tests
{
    public class ClientIdTests
    {
        [Fact]
        public void HeadersAreLeftOutWhenTheCookieStoreCantBeRead()
        {
            // The Windows cookie store isn't there, so the page is asked without the headers.
            // ClientIdBrowser holds a WPF window, so its twin can't be loaded here.
            UserFolder.Create();

            Assert.Equal(string.Empty, ClientIdForm.GetHeader());
        }
    }
}
