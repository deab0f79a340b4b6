/*
 * Hosts a web browser that opens the client ID entry page and picks the chosen client ID and
 * research description out of the URL of the page it lands on. On load, the page URL is built from
 * configuration and requested with headers taken from the stored remember cookie (GetHeader). Each
 * completed page is passed to WbClientIDDocumentCompleted, which parses the landing-page URL,
 * hands the values to ClientIdManager and to the form's own properties, and then closes the form.
 * However the form closes, it reports OK and disposes itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Helper;
using Telbeno.Lmo.Logger;
using Telbeno.Lmo.Dialogs.Properties;

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// Form to navigate to LCA page
    /// </summary>

    public class ClientIdForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Shows the LCA pages; the URL of every page it finishes loading is checked for the client
        /// ID landing page.
        /// </summary>
        private System.Windows.Forms.WebBrowser wbClientID;

        /// <summary>
        /// Form Creation
        /// </summary>
        public ClientIdForm()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        /// <summary>
        /// property for client id.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Set together with ClientId, and only after a landing-page URL with a non-empty client ID
        /// has been parsed.
        /// </summary>
        public string ResearchDescriptionValue { get; set; }

        /// <summary>
        /// Form load event.
        /// Navigates to LCA in the webbrowser control.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
         [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings")]
        private void ClientIdFormLoad(object sender, EventArgs e)
        {
            try
            {
                // The return URL is the service URL followed by the return path, wrapped in double
                // quotes. It replaces the placeholder in the entry-page path, and the result is
                // appended to the domain URL.
                string urlToBrowse = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("LCADomainUrl") +
                                     TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("EnterClientIdUrl")
                                     .Replace("{EnterClientIdReturnUrl}", "\"" + TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("LMOLAServiceUrl") + TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("EnterClientIdReturnUrl") + "\"");
                // Null post data makes this a GET request; the fourth argument supplies the extra
                // request headers built by GetHeader.
                wbClientID.Navigate(urlToBrowse, "_self", null, GetHeader());
                // Added once per load; every page that finishes loading from now on, including
                // intermediate ones, passes through the URL parser.
                wbClientID.DocumentCompleted += WbClientIDDocumentCompleted;
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        /// <summary>
        /// Returns the four token headers plus a Content-Type line, separated by CRLF with none
        /// after the last line, or an empty string if anything fails.
        /// </summary>
        public static string GetHeader()
        {
            string headerValue = string.Empty;
            try
            {
                string headerOne = string.Empty;
                string headerTwo = string.Empty;
                string headerThree = string.Empty;
                string headerFour = string.Empty;
                // The tokens come from the remember cookie stored for the configured cookie
                // domain; positions 0, 1, 2 and 4 are used and position 3 is not sent.
                string[] tokens = CommonFunctions.GetTokens(CommonFunctions.GetRememberCookie(CookieHelper.GetUriCookieContainer(new Uri(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("CookieDomainUrl")))));
                headerOne = "X-LN-Request: " + tokens[0];
                headerTwo = "X-LN-Application: " + tokens[1];
                headerThree = "X-LN-Session: " + tokens[2];
                headerFour = "LmoVersion: " + tokens[4];
                // headerValue is assigned only here, so an exception from any earlier step, such
                // as fewer than five tokens, leaves the empty string for the return below.
                headerValue = "Content-Type: application/x-www-form-urlencoded\r\n" + headerOne + "\r\n" + headerTwo + "\r\n" + headerThree + "\r\n" + headerFour;
                return headerValue;
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
            return headerValue;
        }

        /// <summary>
        /// hid event which parses the returned url and fetches clientId
        /// when the web page is loaded.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">WebBrowserDocumentCompletedEventArgs</param>
        private void WbClientIDDocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                string result = e.Url.ToString();
                // Only landing-page URLs count, and a URL that still contains the literal "{0}" is
                // ignored.
                if (result.Contains("ClientIdLandingPage") && !result.Contains("{0}"))
                {
                    // Keeps the text after the last '/'. For example,
                    // ".../ClientIdLandingPage/ABC1?desc=Tax" becomes "ABC1?desc=Tax", giving
                    // client ID "ABC1" and description "Tax".
                    result = result.Substring(result.LastIndexOf("/") + 1);
                    // If that text has no '?', LastIndexOf returns -1 and Substring throws; the
                    // exception is logged and the form stays open.
                    string clientId = result.Substring(0, result.LastIndexOf("?"));
                    string researchdesc = result.Substring(result.LastIndexOf("=") + 1);
                    // The case-insensitive literal "null" in either part is treated as no value.
                    if (researchdesc.ToLower().Equals("null"))
                    {
                        researchdesc = string.Empty;
                    }
                    if (clientId.ToLower().Equals("null"))
                    {
                        clientId = string.Empty;
                    }

                    // An empty client ID leaves the form open and changes no state, so the user
                    // stays on the page.
                    if (!string.IsNullOrEmpty(clientId))
                    {
                        // The shared ClientIdManager is updated before the form's own properties,
                        // setting the value, then the state, then the description.
                        ClientIdManager.SetClientIdValue(clientId);
                        ClientIdManager.SetState(ClientIdState.Valid);
                        ClientIdManager.SetResearchDescriptionValue(researchdesc);
                        this.DialogResult = System.Windows.Forms.DialogResult.OK;
                        this.ClientId = clientId;
                        this.ResearchDescriptionValue = researchdesc;
                        this.Close();
                    }
                }
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        /// <summary>
        /// Form closed event
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">FormClosedEventArgs</param>
        private void ClientIdForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            try
            {
                //We do not really care about being cancelled.
                //we just need the client id from the prefs so we should always return OK
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                // Component.Dispose() calls the virtual Dispose(true), which reaches the override
                // below.
                base.Dispose();
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">bool</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }

                // The base Form dispose also releases the child controls, including the browser.
                base.Dispose(disposing);
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        private void InitializeComponent()
        {
            try
            {
                this.wbClientID = new System.Windows.Forms.WebBrowser();
                this.SuspendLayout();
                // wbClientID
                // 
                this.wbClientID.Location = new System.Drawing.Point(1, 0);
                this.wbClientID.MinimumSize = new System.Drawing.Size(20, 20);
                this.wbClientID.Name = "wbClientID";
                this.wbClientID.ScrollBarsEnabled = false;
                this.wbClientID.Size = new System.Drawing.Size(756, 488);
                this.wbClientID.TabIndex = 2;
                // 
                // ClientIdForm
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(757, 464);
                this.Controls.Add(this.wbClientID);
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                this.Name = "ClientIdForm";
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                this.Text = "TelbenoNexis®: Client";
                this.TopMost = true;
                this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ClientIdForm_FormClosed);
                this.Load += new System.EventHandler(ClientIdFormLoad);
                this.ResumeLayout(false);
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        #endregion
    }
}
