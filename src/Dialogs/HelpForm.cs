/*
 * Shows a help dialog whose body is an HTML page read from an assembly resource and then rewritten
 * in place to suit TelbenoConfiguration.Adaptation. The constructor builds the controls, with
 * sizes chosen by adaptation, fills the version label and loads the page. Once the page has
 * loaded, HtmlWebBrowserDocumentCompleted sets texts, links and the logo, hides rows, and hooks
 * page elements to the public click handlers. Those handlers log an instrumentation record, close
 * the dialog and start a mail message or a file through the shell. Other link navigations are
 * cancelled and handed to the shell, and each time the dialog becomes visible, VersionData.xml
 * decides whether the latest-version link shows.
 */
#region Namespaces

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Helper;
using Telbeno.Lmo.Logger;
using Instrumentation = Telbeno.Lmo.Diagnostics.Service.Instrumentation;

#endregion

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// Help dialog for the add-in. The layout, the embedded page's texts, links and logo, and which
    /// rows are hidden all depend on TelbenoConfiguration.Adaptation, which is read both when the
    /// controls are built and after the page loads.
    /// </summary>
    public class HelpForm : Form
    {
        #region Constructors and Destructor
        /// <summary>
        /// Order matters: InitializeComponent creates lblVersion and htmlWebBrowser, which the next
        /// calls use. Any exception stops the remaining steps and is only traced, so a partly built
        /// dialog can still be shown.
        /// </summary>
        public HelpForm()
        {
            try
            {
                // Reads TelbenoConfiguration.Adaptation to choose panel, browser, button and
                // client sizes, so the adaptation must be set before the form is constructed.
                InitializeComponent();
                InitializeVersion();
                VisibleChanged += HelpFormVisibleChanged;
                // Only sets the page text here; the page loads later, and its element wiring
                // happens in HtmlWebBrowserDocumentCompleted.
                LoadLinksFromConfigFile();
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// Stays null until InitHelpForm has run.
        /// </summary>
        public Action<Uri> NavigateDelegate
        {
            get { return _navigateDelegate; }
        }

        /// <summary>
        /// InitHelpForm points this at NavigateCallback, the same target as NavigateDelegate; a
        /// caller may replace it afterwards.
        /// </summary>
        public Action<Uri> NavigateHelpClickDelegate { get; set; }

        /// <summary>
        /// Its name is written as text into every instrumentation record the dialog logs. If it is
        /// never set, the record carries the enum's default member.
        /// </summary>
        public OfficeAppType OfficeAppType { get; set; }

        /// <summary>
        /// Raised by the page's lmoFeedback element, which is hooked in
        /// HtmlWebBrowserDocumentCompleted. The dialog closes first, and the rest of the method
        /// touches no control, so it still runs after the close.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public void lmoFeedback_Click(object sender, HtmlElementEventArgs e)
        {
            Instrumentation.Current.InstrumentLog(
                InstrumentationHelper.PrepareInstrumentationData(InstrumentationFunctionality.HelpPage.ToString(),
                    InstrumentationCategory.HelpFeedback.ToString(), OfficeAppType.ToString()));
            Close();

            // The HelpFeedbackEmailId configuration value becomes the mailto target.
            string mailId = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpFeedbackEmailId");

            try
            {
                // Succeeds only if a running instance of the mail client is registered under this
                // ProgID. A COMException means none was found.
                Marshal.GetActiveObject("Outlook.Application");
            }
            catch (COMException)
            {
                // When this code already runs inside the mail client's own process, it does not
                // start a second copy. The check is a case-sensitive substring test on the process
                // name.
                if (!Process.GetCurrentProcess().ProcessName.Contains("OUTLOOK"))
                {
                    Process.Start("outlook.exe");
                    // Fixed two-second pause so the freshly started client can come up before the
                    // mailto URI is passed to the shell. The UI thread is blocked for that time.
                    System.Threading.Thread.Sleep(2000);
                }
            }

            // The shell resolves the mailto scheme to the registered mail handler. The address is
            // not escaped, so it is used as written in configuration.
            Process.Start("mailto:" + mailId);
        }

        /// <summary>
        /// Same steps as lmoFeedback_Click, but it logs HelpNonTechSupport and writes to the
        /// HelpHelpSupportEmailId address. It is hooked only for LawyerEdition10004 and 360LA.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public void lmoHelpSupport_Click(object sender, HtmlElementEventArgs e)
        {
            Instrumentation.Current.InstrumentLog(
                InstrumentationHelper.PrepareInstrumentationData(InstrumentationFunctionality.HelpPage.ToString(),
                    InstrumentationCategory.HelpNonTechSupport.ToString(), OfficeAppType.ToString()));
            Close();

            string mailId = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpHelpSupportEmailId");

            try
            {
                Marshal.GetActiveObject("Outlook.Application");
            }
            catch (COMException)
            {
                if (!Process.GetCurrentProcess().ProcessName.Contains("OUTLOOK"))
                {
                    Process.Start("outlook.exe");
                    System.Threading.Thread.Sleep(2000);
                }
            }

            Process.Start("mailto:" + mailId);
        }

        /// <summary>
        /// Same steps as lmoFeedback_Click, but it logs HelpTechSupport and writes to
        /// HelpTechSupportEmailId. The page element is hooked only for TelbenoLawyerEdition10004.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public void lmoTechinicalSupport_Click(object sender, HtmlElementEventArgs e)
        {
            Instrumentation.Current.InstrumentLog(
                InstrumentationHelper.PrepareInstrumentationData(InstrumentationFunctionality.HelpPage.ToString(),
                    InstrumentationCategory.HelpTechSupport.ToString(), OfficeAppType.ToString()));
            Close();

            string mailId = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpTechSupportEmailId");

            try
            {
                Marshal.GetActiveObject("Outlook.Application");
            }
            catch (COMException)
            {
                if (!Process.GetCurrentProcess().ProcessName.Contains("OUTLOOK"))
                {
                    Process.Start("outlook.exe");
                    System.Threading.Thread.Sleep(2000);
                }
            }

            Process.Start("mailto:" + mailId);
        }

        /// <summary>
        /// Hooked only for EnterpriseSolutions. It logs the same HelpNonTechSupport category as
        /// lmoHelpSupport_Click, then opens a message file from the user folder.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public void lmoDemoDocs_Click(object sender, HtmlElementEventArgs e)
        {
            Instrumentation.Current.InstrumentLog(
                InstrumentationHelper.PrepareInstrumentationData(InstrumentationFunctionality.HelpPage.ToString(),
                    InstrumentationCategory.HelpNonTechSupport.ToString(), OfficeAppType.ToString()));
            Close();

            // Plain concatenation, so TelbenoUserFolderPath must already end with a path
            // separator. VersionData.xml below depends on the same rule.
            string filePath =
                TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath +
                "Demo Documents\\Doe v. Example Corp.msg";

            // ProcessStartInfo is left at its defaults, which on .NET Framework use the shell, so
            // the file opens in whatever application is registered for its extension.
            using (
                Process process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = filePath
                    }
                })
            {
                // Disposing the Process object at the end of the using block only releases the
                // handle; the started application keeps running. A missing file makes Start throw,
                // and that exception leaves the handler untraced.
                process.Start();
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Opens the URI with the shell's default handler; a null URI does nothing. Only
        /// InvalidOperationException is shown to the user and traced, and other exceptions from
        /// Process.Start reach the caller.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public void NavigateCallback(Uri uri)
        {
            try
            {
                if (uri != null)
                {
                    Process.Start(new ProcessStartInfo(uri.ToString()));
                }
            }
            catch (InvalidOperationException invalidOperationException)
            {
                MessageBox.Show(invalidOperationException.Message, "Add-in Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                AddInTrace.WriteException(invalidOperationException);
            }
        }

        /// <summary>
        /// Must be called before NavigateDelegate is used; until then both delegate properties are
        /// null, or hold whatever a caller assigned.
        /// </summary>
        public void InitHelpForm()
        {
            try
            {
                _navigateDelegate = NavigateCallback;
                NavigateHelpClickDelegate = _navigateDelegate;
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// Reads the embedded page and hands it to the browser as DocumentText. The handlers are
        /// attached after the text is set because the load completes later on the UI message loop,
        /// so DocumentCompleted is still caught.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        void LoadLinksFromConfigFile()
        {
            try
            {
                var helpPageResource = string.Empty;
               
                // Manifest resource names are the default namespace plus folder plus file name, so
                // renaming or moving the .htm file breaks this lookup.
                var helpPageName = "Telbeno.Lmo.Dialogs.HelpForm.htm";

                using (
                    var sr = new StreamReader(GetType().Assembly.GetManifestResourceStream(helpPageName)))
                {
                    helpPageResource = sr.ReadToEnd();
                }
                htmlWebBrowser.DocumentText = helpPageResource;
                // Scroll bars are off, so the page must fit the browser size that
                // InitializeComponent picks per adaptation.
                htmlWebBrowser.ScrollBarsEnabled = false;
                htmlWebBrowser.DocumentCompleted += HtmlWebBrowserDocumentCompleted;
                htmlWebBrowser.Navigating += HtmlWebBrowserNavigating;
                htmlWebBrowser.Visible = true;
                htmlWebBrowser.Show();
            }

            
            catch (NullReferenceException ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// Runs for every navigation, including link clicks inside the page. A navigation is
        /// cancelled and opened by the shell instead, unless no element is active, in which case it
        /// goes ahead in the embedded browser.
        /// </summary>
        private void HtmlWebBrowserNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            var element = htmlWebBrowser.Document.ActiveElement;

            // These four ids are left alone because their clicks run the C# handlers hooked in
            // HtmlWebBrowserDocumentCompleted rather than opening a URL. The tech support id is
            // checked as lmoTechnicalSupport, the id that HtmlWebBrowserDocumentCompleted hooks.
            if (element != null && element.Id != "lmoFeedback" && element.Id != "lmoHelpSupport" 
                && element.Id != "lmoDemoDocs" && element.Id != "lmoTechnicalSupport")
            {
                e.Cancel = true;
                Process.Start(e.Url.ToString());
            }
        }

        /// <summary>
        /// Attached to the whole document, so it sees every click. The focused element at that
        /// moment decides the category, and ids other than the three below log nothing.
        /// </summary>
        private void DocumentClick(object sender, HtmlElementEventArgs e)
        {
            try
            {
                var element = htmlWebBrowser.Document.ActiveElement;

                if (element != null)
                {
                    string instrumentationCategory = null;

                    switch (element.Id)
                    {
                        case "lmoHelp":
                            instrumentationCategory = InstrumentationCategory.HelpLmoHelp.ToString();
                            break;

                        // Both ids share one category, so usage data cannot tell the two links
                        // apart.
                        case "lmoSupport":
                        case "lmoSupportTraining":
                            instrumentationCategory = InstrumentationCategory.HelpLmoSupport.ToString();
                            break;
                    }

                    if (!string.IsNullOrEmpty(instrumentationCategory))
                    {
                        Instrumentation.Current.InstrumentLog(
                            InstrumentationHelper.PrepareInstrumentationData(
                                InstrumentationFunctionality.HelpPage.ToString(),
                                instrumentationCategory, OfficeAppType.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// Runs after each load of the page and rebuilds its adaptation-specific parts. The
        /// branches are keyed on TelbenoLawyerEdition10004, Telbeno360LA, WordRake and
        /// EnterpriseSolutions, and any other adaptation takes the else paths. Any exception stops
        /// the remaining edits and is only traced, leaving the page partly adapted.
        /// </summary>
        private void HtmlWebBrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {


                // The enum member's name forms part of a configuration key. For example, with
                // WordRake the help URL is read from lmoHelpUrl_WordRake.
                string telbenoAdaptation = TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.ToString();

                //Format the URL's
                var lmoHelpUrl =
                        string.Format(CultureInfo.CurrentCulture,
                        TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue(string.Format("lmoHelpUrl_{0}", telbenoAdaptation)),
                        string.Format(Preferences.Current.GetEntitlementMappingForCurrentUser()));
                // Each URL is read on every load, so configuration changes show up the next time
                // the page is loaded. Some values are used only by certain adaptations.
                var lmoAboutUrl =
                        TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpAboutUrl");
                var lmoTermsUrl =
                        TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpTermsUrl");
                var lmoCopyRightsUrl =
                        TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpCopyrightsUrlUrl");
                var lmoFaqUrl =
                        TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpFAQUrl");
                var lmoTrainingUrl =
                        TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpTrainingUrl");
                var lmoPolicyUrl =
                        TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpPolicyUrl");
                var lmoAboutWordRakeUrl =
                    TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpAboutWordRakeUrl");
                var lmoDownloadUrl =
                        TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpDownloadUrl");
                var guidesUrl =
                   TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpGuidesUrl");
                var lmoDraftSiteUrl =
                TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpTelbenoDraftSite");
                var aboutContractCompanionUrl =
                    TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HelpAboutContractCompanionUrl");
                //Set the format url's to the tags
                var webBrowser = sender as WebBrowser;

                // Set on every completed load so that script errors in the embedded page raise no
                // dialogs.
                htmlWebBrowser.ScriptErrorsSuppressed = true;

                if (webBrowser != null)
                {
                    // The page's document exists only once it has loaded, so its clicks are
                    // handled from here.
                    htmlWebBrowser.Document.Click -= DocumentClick;
                    // The -= before += keeps one subscription per load; removing a handler that is
                    // not attached does nothing. The same pattern is used for each element handler
                    // below.
                    htmlWebBrowser.Document.Click += DocumentClick;
                    var lmoFeedBackTag = htmlWebBrowser.Document.GetElementById("lmoFeedback");

                    if (lmoFeedBackTag != null)
                    {
                        // The default text is written first, and only TelbenoLawyerEdition10004
                        // replaces it.
                        lmoFeedBackTag.InnerText = "Feedback";

                        if (TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004)
                            { lmoFeedBackTag.InnerText = "Give us your Feedback"; }

                        lmoFeedBackTag.Click -= lmoFeedback_Click;
                        lmoFeedBackTag.Click += lmoFeedback_Click;
                    }
                    var lmoImageSourceTag = htmlWebBrowser.Document.GetElementById("lmoImage");

                    if (lmoImageSourceTag != null)
                    {
						// LawyerEdition10004 and 360LA get one logo at a fixed 160 by 40. Every
						// other adaptation gets a logo chosen by the Windows high-contrast
						// setting, with only its height set to 25 so the width follows the image.
						if (TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004 || TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.Telbeno360LA)
                        {
                            // Plain concatenation, so TelbenoFolderPath must end with a path
                            // separator for the file URL to resolve.
                            lmoImageSourceTag.SetAttribute("src",
                                TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoFolderPath +
                                "Help\\LN_Logo_RGB.png");
                            lmoImageSourceTag.SetAttribute("Height", "40");
                            lmoImageSourceTag.SetAttribute("Width", "160");
                        }
                        else
                        {
                            lmoImageSourceTag.SetAttribute("src",
                                SystemInformation.HighContrast
                                    ? TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoFolderPath +
                                      "Help\\HighContrast-LNLogo.png"
                                    : TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoFolderPath +
                                      "Help\\LN_logo.png");

                            lmoImageSourceTag.SetAttribute("Height", "25");
                        }
                        // The alt text comes from configuration rather than the page, so it
                        // follows the brand for every adaptation.
                        lmoImageSourceTag.SetAttribute("alt", TelbenoConfiguration.TelbenoConfigurationInstance.BrandName);
                    }

                    HtmlElement lmoHelpSupportTag, lmoHelpTag, lmoDownloadTag, lmoPartitionTag, lmoGuideTag;

                    // This branch and its else fill mutually exclusive rows: support, download,
                    // partition and guides for LawyerEdition10004 and 360LA, or only the lmoHelp
                    // link for the rest.
                    if (TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004 || TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.Equals(TelbenoAdaptation.Telbeno360LA))
                    {
                        lmoHelpSupportTag = webBrowser.Document.GetElementById("lmoHelpSupport");

                        if (lmoHelpSupportTag != null)
                        {
                            lmoHelpSupportTag.InnerText = "Help and Support";

                            if (TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004)
                            { lmoHelpSupportTag.InnerText = "Non-Technical Support"; }

                            lmoHelpSupportTag.Click -= lmoHelpSupport_Click;
                            lmoHelpSupportTag.Click += lmoHelpSupport_Click;
                        }
                        lmoHelpTag = webBrowser.Document.GetElementById("lmoHelp");

                        if (lmoHelpTag != null)
                        { lmoHelpTag.SetAttribute("onclick", ""); }

                        lmoDownloadTag = webBrowser.Document.GetElementById("lmoDownload");

                        if (lmoDownloadTag != null)
                        {
                            lmoDownloadTag.InnerText = "Download";

                            if (TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004)
                            { lmoDownloadTag.InnerText = "Update to Latest Version"; }

                            lmoDownloadTag.SetAttribute("href", lmoDownloadUrl);
                        }

                        lmoPartitionTag = webBrowser.Document.GetElementById("lmoPartition");

                        if (lmoPartitionTag != null)
                        { lmoPartitionTag.Style = "HEIGHT: 10px"; }

                        lmoGuideTag = webBrowser.Document.GetElementById("lmoGuidesTraining");

                        if (lmoGuideTag != null)
                        {
                            lmoGuideTag.InnerText = "User Guides and Training";

                            if (TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004)
                            { lmoGuideTag.InnerText = "How-to-Guides & Tutorials"; }

                            lmoGuideTag.SetAttribute("href", guidesUrl);
                        }
                    }
                    else
                    {
                        lmoHelpTag = webBrowser.Document.GetElementById("lmoHelp");

                        if (lmoHelpTag != null)
                        {
                            lmoHelpTag.InnerText = "Help";
                            // The formatted help URL is written to data-href, not href, so href is
                            // left as the page has it.
                            lmoHelpTag.SetAttribute("data-href", lmoHelpUrl);
                        }
                    }
                    // TelbenoLawyerEdition10004 alone shows the technical support and draft site
                    // rows; every other adaptation hides them with inline styles.
                    HtmlElement lmoTechnicalSupportTag, lmoDraftSiteTag;

                    if (TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004)
                    {
                        lmoTechnicalSupportTag = webBrowser.Document.GetElementById("lmoTechnicalSupport");

                        if (lmoTechnicalSupportTag != null)
                        {
                            lmoTechnicalSupportTag.InnerText = "Technical Support";
                            lmoTechnicalSupportTag.Click -= lmoTechinicalSupport_Click;
                            lmoTechnicalSupportTag.Click += lmoTechinicalSupport_Click;
                        }
                        lmoDraftSiteTag = webBrowser.Document.GetElementById("lmoDraftSite");

                        if (lmoDraftSiteTag != null)
                        {
                            lmoDraftSiteTag.InnerText = "Telbeno® Draft website";
                            lmoDraftSiteTag.SetAttribute("href", lmoDraftSiteUrl);
                        }
                    }
                    else
                    {
                        HtmlElement trTechSupportTag, trDraftSiteTag, trDownloadTag;

                        trTechSupportTag = webBrowser.Document.GetElementById("trTechSupport");

                        if (trTechSupportTag != null)
                        {
                            trTechSupportTag.Style = "display:none";
                        }

                        trDraftSiteTag = webBrowser.Document.GetElementById("trDraftSite");

                        if (trDraftSiteTag != null)
                        {
                            trDraftSiteTag.Style = "display:none";
                        }

                        // WordRake and EnterpriseSolutions also lose the download row, and the
                        // other non-10004 adaptations keep it with the page's own href.
                        if (TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.WordRake || TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.EnterpriseSolutions)
                        {
                            trDownloadTag = webBrowser.Document.GetElementById("trDownload");

                            if (trDownloadTag != null)
                            { trDownloadTag.Style = "display:none"; }
                        }
                    }

                    HtmlElement lmoHelpLinks, lmoLinks;

                    // The link row template depends on both the adaptation and the user's
                    // WordRakeWord entitlement. A 10004 or 360LA user without that entitlement
                    // gets the same template as the other adaptations.
                    if ((TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004 || TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.Equals(TelbenoAdaptation.Telbeno360LA))
                        && Preferences.Current.TelbenoUserEntitlement.WordRakeWord)
                    {
                        lmoHelpLinks = webBrowser.Document.GetElementById("trHelpLinks");

                        if (lmoHelpLinks != null)
                        {
                            // The resource template's numbered placeholders must match this
                            // argument order: about, about WordRake, terms, contract companion. A
                            // brace-count mismatch makes string.Format throw, which skips every
                            // later edit.
                            lmoHelpLinks.InnerHtml = string.Format(CommonFunctions.GetFromResource("HelpTagsLMOPAC"),
                                lmoAboutUrl,
                                lmoAboutWordRakeUrl, lmoTermsUrl, aboutContractCompanionUrl);
                        }

                        lmoLinks = webBrowser.Document.GetElementById("tdCopyRightLink");

                        if (lmoLinks != null)
                        {
                            lmoLinks.InnerHtml = string.Format(CommonFunctions.GetFromResource("CopyRightLMOPAC"),
                                lmoPolicyUrl,
                                DateTime.Now.Year.ToString());
                        }
                    }
                    else
                    {
						lmoHelpLinks = webBrowser.Document.GetElementById("trHelpLinks");

						if (lmoHelpLinks != null)
						{
							// This template takes about, terms, policy and contract companion,
							// which is a different order from the LMOPAC one, so the two resources
							// are not interchangeable.
							lmoHelpLinks.InnerHtml = string.Format(CommonFunctions.GetFromResource("HelpTagsLMOLA"), lmoAboutUrl,
								lmoTermsUrl, lmoPolicyUrl, aboutContractCompanionUrl);

							if(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.EnterpriseSolutions)
							{
								// These elements exist only in the markup just inserted above, so
								// the lookup must follow the InnerHtml assignment. Both are hidden
								// only when both are found.
								var anchorCC = webBrowser.Document.GetElementById("anchorCC");
								var separatorCC = webBrowser.Document.GetElementById("separatorCC");

								if(anchorCC != null && separatorCC != null)
									anchorCC.Style = separatorCC.Style = "display:none";
							}
						}

						lmoLinks = webBrowser.Document.GetElementById("tdCopyRightLink");

						if (lmoLinks != null)
						{
							// Here the year is {0}; this template takes no URL argument.
							lmoLinks.InnerHtml = string.Format(CommonFunctions.GetFromResource("CopyRightLMO"), DateTime.Now.Year.ToString());
						}
					}

                    var lmoCopyRightTag = webBrowser.Document.GetElementById("lmoCopyright");

                    if (lmoCopyRightTag != null)
                    {
                        lmoCopyRightTag.SetAttribute("href", lmoCopyRightsUrl);

                        // Setting target to an empty value removes the page's chosen target for
                        // these two adaptations.
                        if (TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004 || TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.Equals(TelbenoAdaptation.Telbeno360LA))
                        { lmoCopyRightTag.SetAttribute("target", ""); }
                    }
                    // The two nested tests together mean neither LawyerEdition10004 nor 360LA:
                    // every other adaptation gets the support link pointing at the FAQ URL.
                    if (!TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.Equals(TelbenoAdaptation.TelbenoLawyerEdition10004))
                    {
                        if (!TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.Equals(TelbenoAdaptation.Telbeno360LA))
                        {
                            var lmoSupportTag = webBrowser.Document.GetElementById("lmoSupportTraining");

                            if (lmoSupportTag != null)
                            {
                                lmoSupportTag.InnerText = "Support & Training";
                                lmoSupportTag.SetAttribute("href", lmoFaqUrl);
                            }
                        }
                    }

                    // This test and the next are complementary: EnterpriseSolutions hooks the demo
                    // documents link, and every other adaptation hides its row.
                    if (TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.Equals(TelbenoAdaptation.EnterpriseSolutions))
                    {
                        var lmoDemoDocsTag = webBrowser.Document.GetElementById("lmoDemoDocs");

                        if (lmoDemoDocsTag != null)
                        {
                            lmoDemoDocsTag.InnerText = "Demo Documents";
                            lmoDemoDocsTag.Click -= lmoDemoDocs_Click;
                            lmoDemoDocsTag.Click += lmoDemoDocs_Click;
                        }
                        // Same element and style as the 10004/360LA partition edit; for
                        // EnterpriseSolutions it is set here because that earlier branch did not
                        // run.
                        var lmoPartitionDemoDocsTag = webBrowser.Document.GetElementById("lmoPartition");

                        if (lmoPartitionDemoDocsTag != null)
                        {
                            lmoPartitionDemoDocsTag.Style = "HEIGHT: 10px";
                        }
                    }
                    if (!TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.Equals(TelbenoAdaptation.EnterpriseSolutions))
                    {
                        var trDemoDocs = webBrowser.Document.GetElementById("trDemoDocs");

                        if (trDemoDocs != null)
                        {
                            trDemoDocs.Style = "display:none";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// Runs on every show, not just the first, so edits to VersionData.xml between shows change
        /// whether the link appears.
        /// </summary>
        private void HelpFormVisibleChanged(object sender, EventArgs e)
        {
            try
            {
                if (Visible)
                {
                    SetGetLatestVersionLinkVisibility();
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        #endregion

        #region Control Events

        #region Help Form Events

        private void InitializeVersion()
        {
            try
            {
                string labelMetaData = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("Version");
                lblVersion.Text = @"Version " + Assembly.GetExecutingAssembly().GetName().Version + labelMetaData;
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        private void HelpFormLoad(object sender, EventArgs e) { }

        #endregion
        #region Common Events

        /// <summary>
        /// The OK button reports Cancel, so a caller of ShowDialog cannot tell OK from closing the
        /// window.
        /// </summary>
        private void BtnOkClick(object sender, EventArgs e)
        {
            try
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// The link is hidden first, so a missing file, a missing element or attribute, or any
        /// exception, including malformed XML, leaves it hidden.
        /// </summary>
        private void SetGetLatestVersionLinkVisibility()
        {
            try
            {
                string versionFilePath = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "VersionData.xml";
                GetLatestVersionLink.Visible = false;
                if (File.Exists(versionFilePath))
                {
                    XDocument xdoc = XDocument.Load(versionFilePath);
                    XElement xmlElementVersionUpdate = xdoc.XPathSelectElement("versionconfig/versionupdate");
                    if (xmlElementVersionUpdate != null)
                    {
                        XAttribute versionStatusAttribute = xmlElementVersionUpdate.Attribute("status");
                        if (versionStatusAttribute != null)
                        {
                            VersionStatus version;
                            // Enum parsing accepts member names and numeric text. Unparsable text
                            // counts as NoError, which keeps the link hidden.
                            if (!VersionStatus.TryParse(versionStatusAttribute.Value, out version))
                            {
                                version = VersionStatus.NoError;
                            }

                            // The comparison uses underlying enum values, so only members valued
                            // above NoError can show the link.
                            if (version > VersionStatus.NoError)
                            {
                                // The attribute's raw text, not the parsed name, goes into the
                                // XPath. For example, status "2" parses to a member but matches
                                // only a versionerror whose status is literally "2". A quote in
                                // the text would break the expression and be traced.
                                string getlatestVersionUrl = string.Format(CultureInfo.CurrentCulture,
                                    "versionconfig/versionupdatedata/versionerror[@status='{0}']/downloadUrl", versionStatusAttribute.Value);
                                XElement xmlElementDownloadUrl = xdoc.XPathSelectElement(getlatestVersionUrl);
                                if (xmlElementDownloadUrl != null)
                                {
                                    GetLatestVersionLink.Visible = true;
                                    // The link spans the whole label text, in place of that of an
                                    // earlier show, and its LinkData carries the URL that
                                    // GetLatestVersionLinkLinkClicked opens.
                                    GetLatestVersionLink.Links.Clear();
                                    GetLatestVersionLink.Links.Add(0, GetLatestVersionLink.Text.Length, xmlElementDownloadUrl.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        private void GetLatestVersionLinkLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // LinkData holds the download URL stored by SetGetLatestVersionLinkVisibility; an
                // empty or non-string value opens nothing.
                var url = e.Link.LinkData as string;
                if (!string.IsNullOrEmpty(url))
                {
                    Process.Start(url);
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// Exceptions during disposal are traced and not rethrown, so the caller never sees them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        #endregion

        #endregion

        #region Privates
        /// <summary>
        /// Backs NavigateDelegate; it is assigned only by InitHelpForm.
        /// </summary>
        private Action<Uri> _navigateDelegate;
        #endregion

        #region Designer generated code

        private IContainer components = new Container();
        private Panel pnHelp;
        private Label lblTopSplitter;
        private Label lblVersion;
        private Button btnOK;
        /// <summary>
        /// Starts hidden; SetGetLatestVersionLinkVisibility decides on each show whether it appears
        /// and which URL it opens.
        /// </summary>
        private LinkLabel GetLatestVersionLink;
        /// <summary>
        /// Its size, and the panel, button and client sizes, are picked by adaptation when
        /// InitializeComponent runs, with LawyerEdition10004 tallest and 360LA next. Changing the
        /// page's content height for an adaptation needs matching size changes there, because
        /// scroll bars are off.
        /// </summary>
        private WebBrowser htmlWebBrowser;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                pnHelp = new Panel();
                htmlWebBrowser = new WebBrowser();
                GetLatestVersionLink = new System.Windows.Forms.LinkLabel();
                lblTopSplitter = new Label();
                lblVersion = new Label();
                btnOK = new Button();
                pnHelp.SuspendLayout();
                SuspendLayout();
                pnHelp.BackColor = System.Drawing.SystemColors.Window;
                pnHelp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                pnHelp.Controls.Add(htmlWebBrowser);
                pnHelp.Controls.Add(GetLatestVersionLink);
                pnHelp.Controls.Add(lblTopSplitter);
                pnHelp.Controls.Add(lblVersion);
                pnHelp.Location = new System.Drawing.Point(13, 13);
                pnHelp.Margin = new System.Windows.Forms.Padding(2);
                pnHelp.Name = "pnHelp";
				if (TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004)
				{
					 pnHelp.Size = new System.Drawing.Size(549, 325);
				}
				else if(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.Telbeno360LA)
				{
					pnHelp.Size = new System.Drawing.Size(549, 283);
				}
				else
				{
					pnHelp.Size = new System.Drawing.Size(549, 263);
				}
				pnHelp.TabIndex = 0;

                htmlWebBrowser.Location = new System.Drawing.Point(20, 43);
                htmlWebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
                htmlWebBrowser.Name = "htmlWebBrowser";

				if(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004)
				{
					htmlWebBrowser.Size = new System.Drawing.Size(625, 300);
				}
                else if(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.Telbeno360LA)
                {
                    htmlWebBrowser.Size = new System.Drawing.Size(625, 239);
                }
                else
				{
					htmlWebBrowser.Size = new System.Drawing.Size(625, 219);
				}
				htmlWebBrowser.TabIndex = 36;

                GetLatestVersionLink.AutoSize = true;
                GetLatestVersionLink.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                GetLatestVersionLink.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
                GetLatestVersionLink.Location = new System.Drawing.Point(114, 24);
                GetLatestVersionLink.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
                GetLatestVersionLink.Name = "GetLatestVersionLink";
                GetLatestVersionLink.Size = new System.Drawing.Size(131, 16);
                GetLatestVersionLink.TabIndex = 35;
                GetLatestVersionLink.TabStop = true;
                GetLatestVersionLink.Text = "Get Latest Version";
                GetLatestVersionLink.Visible = false;
                GetLatestVersionLink.LinkClicked += GetLatestVersionLinkLinkClicked;

                lblTopSplitter.AutoSize = true;
                lblTopSplitter.ForeColor = System.Drawing.SystemColors.HighlightText;
                lblTopSplitter.Location = new System.Drawing.Point(-8, 87);
                lblTopSplitter.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
                lblTopSplitter.Name = "lblTopSplitter";
                lblTopSplitter.Size = new System.Drawing.Size(308, 13);
                lblTopSplitter.TabIndex = 32;
                lblTopSplitter.Text = "___________________________________________";
                lblTopSplitter.TextAlign = System.Drawing.ContentAlignment.TopCenter;

                lblVersion.AutoSize = true;
                lblVersion.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                lblVersion.Location = new System.Drawing.Point(17, 26);
                lblVersion.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
                lblVersion.Name = "lblVersion";
                lblVersion.Size = new System.Drawing.Size(0, 14);
                lblVersion.TabIndex = 29;
                lblVersion.ForeColor = System.Drawing.SystemColors.ControlText;

                btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

				if(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004)
				{
					btnOK.Location = new System.Drawing.Point(477, 360);
				}
                else if(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.Telbeno360LA)
                {
                    btnOK.Location = new System.Drawing.Point(477, 307);
                }
                else
				{ 
					btnOK.Location = new System.Drawing.Point(477, 287);
				}
				btnOK.Name = "btnOK";
                btnOK.Size = new System.Drawing.Size(87, 23);
                btnOK.TabIndex = 6;
                btnOK.Text = "OK";
                btnOK.UseVisualStyleBackColor = true;
                btnOK.Click += BtnOkClick;

                AutoScaleDimensions = new System.Drawing.SizeF(7.0F, 13.0F);
                AutoScaleMode = AutoScaleMode.Font;
                BackColor = System.Drawing.SystemColors.Window;

				if(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.TelbenoLawyerEdition10004)
				{
					ClientSize = new System.Drawing.Size(575, 400);
				}
                else if(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation == TelbenoAdaptation.Telbeno360LA)
                {
                    ClientSize = new System.Drawing.Size(575, 340);
                }
                else
				{
					ClientSize = new System.Drawing.Size(575, 320);
				}
				Controls.Add(btnOK);
                Controls.Add(pnHelp);
                Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                FormBorderStyle = FormBorderStyle.FixedDialog;
                Margin = new System.Windows.Forms.Padding(2);
                MaximizeBox = false;
                MinimizeBox = false;
                Name = "HelpForm";
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterScreen;
                Text = @" TelbenoNexis® Help";
                Load += HelpFormLoad;
                pnHelp.ResumeLayout(false);
                pnHelp.PerformLayout();
                ResumeLayout(false);
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }
        #endregion
    }
}
