/*
 * Shows a web page in a separate COM browser window and waits for that page to report a client ID,
 * or a cancel, through the address it navigates to. ShowClientIdBrowser opens and sizes the
 * window, sends cookie-derived headers from GetHeader, and finds the process that owns the window.
 * A worker task then polls every two seconds through CaptureClientIdWindow and GetMetadata until a
 * result is read, the process exits, the window stops answering, or the configured timeout passes.
 * Only when a result arrives in time does NavigateUrl pass the values to ClientIdManager. The
 * finally block always closes the progress window and ends the popup's process if it is still
 * running.
 */
namespace Telbeno.Lmo.Dialogs
{
    #region Using Directives
    using Telbeno.Lmo.Common;
    using Telbeno.Lmo.Helper;
    using Telbeno.Lmo.Logger;
    using mshtml;
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Forms;
    #endregion

    public class ClientIdBrowser : IDisposable
    {
        #region Private Members
        private const string Clientidmeta = "LMO_CLIENT_ID_VAL";
        private const string Researchmeta = "LMO_RDF_KEY";
        /// <summary>
        /// Parsed once per process; the next line passes throwOnError true, so an unregistered
        /// class makes the static initializer throw on first use of this class.
        /// </summary>
        private static Guid ieMediumClsid = Guid.Parse("{D5E8041D-920F-45e9-B8FB-B1DEB82C6E5E}");
        private static Type ieMediumType = Type.GetTypeFromCLSID(ieMediumClsid, true);
        /// <summary>
        /// Minutes the worker task may run before the session counts as timed out; 5 when the
        /// setting does not parse.
        /// </summary>
        private double _browserTimeout;
        private double _clientIDProgressBarTimeout;
        private bool _disposed;
        /// <summary>
        /// Document read from the popup's process on each poll; it is cleared before each read so
        /// that a failed read never leaves the previous page to be parsed.
        /// </summary>
        private IHTMLDocument3 _document;
        /// <summary>
        /// Process whose main window handle equals the popup's HWND; it stays null when no process
        /// matches.
        /// </summary>
        private Process _process;
        /// <summary>
        /// Written by the worker task and read by the calling thread after Wait returns, so it is
        /// the result the two threads share.
        /// </summary>
        private bool _clientIdSet;
        private WebBrowser _wbClientID;
        private ProgressBarWindow progressbar;
        /// <summary>
        /// Late-bound COM window; every property and method call on it is resolved at run time and
        /// fails only when reached.
        /// </summary>
        private dynamic ClientIdPopup;
        #endregion

        #region Public Member
        public string ClientId { get; set; }
        public string ResearchDescriptionValue { get; set; }
        #endregion
        /// <summary>
        /// Read from the landing-page address by GetMetadata and kept for SetClientID; it is set
        /// even on a pass that returns false.
        /// </summary>
        string descPermId;
        /// <summary>
        /// Gets the Header information.
        /// </summary>
        /// <returns>
        /// Header Value
        /// </returns>
        public static string GetHeader()
        {
            string header = string.Empty;

            try
            {
                string lnRequest = string.Empty;
                string lnApplication = string.Empty;
                string lnSession = string.Empty;
                string lnPOSTINGVersion = string.Empty;
                // The remember cookie for the configured domain is split into tokens, and indices
                // 0, 1, 2 and 4 are used, so fewer than five tokens throws here.
                string[] aryCookieTokens = CommonFunctions.GetTokens(CommonFunctions.GetRememberCookie(CookieHelper.GetUriCookieContainer
                                                (new Uri(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("CookieDomainUrl")))));
                lnRequest = "X-LN-Request: " + aryCookieTokens[0];
                lnApplication = "X-LN-Application: " + aryCookieTokens[1];
                lnSession = "X-LN-Session: " + aryCookieTokens[2];
                lnPOSTINGVersion = "LmoVersion: " + aryCookieTokens[4];
                // Lines are joined with CRLF and the last one has no trailing break, so the string
                // can be passed as the headers argument of Navigate.
                header = "Content-Type: application/x-www-form-urlencoded\r\n" +
                        lnRequest + "\r\n" +
                        lnApplication + "\r\n" +
                        lnSession + "\r\n" +
                        lnPOSTINGVersion;
                return header;
            }
            catch (Exception ex)
            {
                // Any failure, such as too few tokens, is logged and header is still empty, so
                // Navigate then sends no extra headers.
                AddInTrace.WriteException(ex);
                return header;
            }
        }

        #region Public Methods
        /// <summary>
        /// Shows the client id browser.
        /// </summary>
        /// <param name="strNavigation">The str navigation.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void ShowClientIdBrowser(string strNavigation)
        {
            try
            {
                // A capture of an earlier call on this instance does not end this one.
                _clientIdSet = false;
                // The setting is read again on every call, so a changed value takes effect for the
                // next window.
                if (!double.TryParse(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("BrowserTimeOut"), out _browserTimeout))
                {
                    _browserTimeout = 5;
                }

                if (!double.TryParse(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("ClientIDProgressBarTimeOut"), out _clientIDProgressBarTimeout))
                {
                    _clientIDProgressBarTimeout = 3;
                }
                #region WebBrowser loading
                if (progressbar == null)
                {
                    progressbar = new ProgressBarWindow();
                }
                // "Matter" is shown only for the LMO08 and LMO11 adaptations; every other
                // adaptation shows "Client ID".
                progressbar.ProgressText = string.Format(CultureInfo.CurrentCulture, "Please wait while we are loading {0} Browser........", !(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.Equals(TelbenoAdaptation.LMO08))
                    && !(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.Equals(TelbenoAdaptation.LMO11)) ? "Client ID" : "Matter");
                progressbar.Topmost = true;
                // Pending messages are pumped before the progress window shows, because the thread
                // is blocked for the rest of the call.
                System.Windows.Forms.Application.DoEvents();
                progressbar.Show();
                // The popup starts without address, status or menu bars and without resizing;
                // later steps enable resizing only for pages outside the LCA domain.
                ClientIdPopup = Activator.CreateInstance(ieMediumType);
                ClientIdPopup.TheaterMode = false;
                ClientIdPopup.AddressBar = false;
                ClientIdPopup.StatusBar = false;
                ClientIdPopup.MenuBar = false;
                ClientIdPopup.Resizable = false;
                string[] clientIdValidationFlag = ClientIdManager.RetrieveClientValidationFlag();
                // Browser bars are changed only when a client ID is mandatory, the first
                // validation flag parses as true and the second is empty; a flag that is not
                // "True" or "False" makes bool.Parse throw into the outer catch.
                if (ClientIdManager.IsMandatoryClientId() && bool.Parse(clientIdValidationFlag[0]) &&
                    string.IsNullOrEmpty(clientIdValidationFlag[1]))
                {
                    // Each comma-separated entry is hidden; an entry that is not a GUID becomes
                    // Guid.Empty inside ShowBrowserBar.
                    string[] valuesCLSID = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("HiddenBrowserCLSIDs").Split(new char[] { ',' });
                    for (int i = 0; i < valuesCLSID.Length; i++)
                    {
                        ShowBrowserBar(ClientIdPopup, valuesCLSID[i], false);
                    }
                    valuesCLSID = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("CustomBrowserCLSIDs").Split(new char[] { ',' });
                    for (int i = 0; i < valuesCLSID.Length; i++)
                    {
                        // When the registry check fails, the toolbar is turned off instead; the
                        // check does not depend on which entry is being processed.
                        if (CheckClsIdExists(valuesCLSID[i]))
                        {
                            ShowBrowserBar(ClientIdPopup, valuesCLSID[i], true);
                        }
                        else
                        {
                            ClientIdPopup.ToolBar = 0;
                        }
                    }
                }
                else
                {
                    ClientIdPopup.ToolBar = 0;
                }
                
                double screenHeight = SystemParameters.WorkArea.Height;
                double screenWidth = SystemParameters.WorkArea.Width;
                //Changes for launching variable sized LCA with height and width after clientid search.
                string lcaDomain = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("LCADomainUrl");
                // An address containing the LCA domain gets a fixed 650x520 window; any other
                // address gets a resizable 750x700 window.
                if (!strNavigation.Contains(lcaDomain))
                {
                    ClientIdPopup.Resizable = true;
                    ClientIdPopup.Height = 700; 
                    ClientIdPopup.Width = 750;
                }
                else
                {
                    ClientIdPopup.Height = 520;
                    ClientIdPopup.Width = 650;
                }
                  
                // The difference is cast to int before halving, so the division is integral: a
                // work area 1041 high with a 700 high window gives 341 / 2 = 170.
                ClientIdPopup.Top = (int)(screenHeight - ClientIdPopup.Height) / 2;
                ClientIdPopup.Left = (int)(screenWidth - ClientIdPopup.Width) / 2;
                ClientIdPopup.Visible = true;
                #endregion
                // The handle is kept as a long so that the process search below can compare it
                // with each MainWindowHandle.
                long long_hWnd = (long)ClientIdPopup.HWND;
                NativeMethods.SetForegroundWindow(new IntPtr(long_hWnd));
                // The flags, target frame and post data are null; only the headers from GetHeader
                // are sent with the request.
                ClientIdPopup.Navigate(strNavigation, null, null, null, GetHeader());
                // The short pause lets the popup start its navigation before the progress window
                // is removed.
                Thread.Sleep(250);
                #region WebBrowser closing
                progressbar.Close();
                progressbar.Dispose();
                progressbar = null;
                #endregion

                #region Check for every process
                // Every running process is scanned; if none owns the popup window, _process stays
                // null, the worker exits at once, and no value is stored.
                Process[] proc = Process.GetProcesses();
                foreach (var p in proc)
                {
                    if ((long)p.MainWindowHandle == long_hWnd)
                    {
                        _process = p;
                        break;
                    }
                }
                #endregion

                #region Infinate loop till the screen closes or Client Id gets set
                // Wait returns false only when the task is still running after _browserTimeout
                // minutes, for example 5 minutes gives 300000 ms.
                if (!Task.Factory.StartNew(() =>
                {
                    bool failed = false;
                    // The loop ends when a result is read, when the popup's process exits, or
                    // after a pass in which the window's address could not be read.
                    while (!_clientIdSet && _process != null && !_process.HasExited && !failed)
                    {
                        if (!_clientIdSet)
                        {
                            // Each pass waits two seconds before polling, so a result is seen at
                            // the earliest about two seconds after the page shows it.
                            Thread.Sleep(2000);
                            try
                            {
                                if (!(ClientIdPopup.LocationURL.ToString() == strNavigation))
                                {
                                    //Infinate loop is because we still need to capture the screen when the clientid window is closed by cancel click
                                    failed = false;
                                }
                            }
                            catch
                            {
                                // A throw while reading LocationURL ends the loop after this pass;
                                // one capture still runs first.
                                failed = true;
                            }
                        }
                        // A cancel address also returns true here, so it ends the loop the same
                        // way a captured ID does.
                        _clientIdSet = CaptureClientIdWindow();

                        string buttonText = (!(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.Equals(TelbenoAdaptation.LMO08))
    && !(TelbenoConfiguration.TelbenoConfigurationInstance.Adaptation.Equals(TelbenoAdaptation.LMO11)) ? "Set Client ID" : "Set Matter ID");
                        if (!failed)
                        {
                            // The window title is set on each pass that did not fail, because the
                            // page can change it as it navigates.
                            NativeMethods.SetWindowText((IntPtr)ClientIdPopup.HWND, buttonText);
                        }
                    }
                }).Wait((int)TimeSpan.FromMinutes(_browserTimeout).TotalMilliseconds))
                {
                    // The flag is cleared so that the else branch below does not store anything
                    // after a timeout.
                    _clientIdSet = false;
                    System.Windows.Forms.MessageBox.Show("Your Client ID entry session has timed out because of either inactivity or network connectivity. Please try again."
                           , CommonFunctions.GetFromResource("TelbenoAlvefenCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }
                #endregion
                // After a timeout, a capture the worker makes late is not stored.
                else if (_clientIdSet)
                {
                    // Reached only when the worker ended in time with a result.
                    NavigateUrl();
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
            finally
            {
                // The progress window may still be open when an exception occurred before the
                // normal close above.
                if (progressbar != null)
                {
                    progressbar.Close();
                    progressbar.Dispose();
                    progressbar = null;
                }
                if (_process != null && !_process.HasExited)
                {
                    // If the window does not accept the close request, the process is killed so
                    // that it does not outlive this call.
                    if (!_process.CloseMainWindow())
                    {
                        _process.Kill();
                    }
                }
            }
        }
        #endregion

        #region Private Methods
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage(@"Microsoft.Usage", @"CA1801:ReviewUnusedParameters", MessageId = @"CLSID")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool CheckClsIdExists(string CLSID)
        {
            // Returns true only when the subkey named by the "CRMRegKey" setting opens under
            // HKLM\SOFTWARE\Classes; a missing key or any exception gives false.
            Microsoft.Win32.RegistryKey pKey = Microsoft.Win32.Registry.LocalMachine;
            try
            {
                bool exists = false;
                pKey = pKey.OpenSubKey("SOFTWARE\\Classes\\" + TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("CRMRegKey"));
                if (pKey != null)
                {
                    exists = true;
                    pKey.Close();
                }
                else
                {
                    exists = false;
                }
                return exists;
            }
            catch { return false; }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ShowBrowserBar(SHDocVw.IWebBrowser2 ieInstance, string id, bool show)
        {
            try
            {
                //CLSID corresponding to Browser Help Object or ToolBar
                Guid clsid;
                // An unparsable id becomes Guid.Empty, so the bar call is still made and any
                // failure is logged below.
                if (!Guid.TryParse(id, out clsid))
                {
                    clsid = Guid.Empty;
                }

                // Format "B" gives the braced form, such as
                // {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}, and is passed as a boxed object by
                // reference as the interop signature needs.
                object guid = clsid.ToString("B");
                object visible = show;
                object param = null;
                // For showing, a hide call is made first, so a bar that is already visible goes
                // through hide and then show.
                if (show)
                {
                    object notVisible = false;
                    ieInstance.ShowBrowserBar(ref guid, ref notVisible, ref param);
                }
                ieInstance.ShowBrowserBar(ref guid, ref visible, ref param);
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        private bool GetMetadata()
        {
            try
            {
                //Get metadata to get the Client Id & Research Description
                if (_document != null)
                {
                    // The first branch below is taken whenever the second validation flag is
                    // empty; the second branch is tried only when that flag has a value.
                    string url = (_document as HTMLDocumentClass).url;

                    #region Temporary code until new website is live
                    if (string.IsNullOrEmpty(ClientIdManager.RetrieveClientValidationFlag()[1]))
                    {
                        if ((url.Contains("ClientIdLandingPage")) && (!url.Contains("{0}")))
                        {
                            // The parts are split on '?': a sample tail
                            // ClientIdLandingPage?ABC?rd=Notes?p=77 gives cid ABC, rval Notes and
                            // descPermId 77; fewer than four parts throws into the catch.
                            string[] sCILPRDParams = url.Split(new char[] { '?' });
                            string cid = sCILPRDParams[1];
                            string[] rdValue = sCILPRDParams[2].Split(new char[] { '=' });
                            string rval = rdValue[1];
                            rdValue = sCILPRDParams[3].Split(new char[] { '=' });                            
                            descPermId = rdValue[1];
                            // A literal "null" in any case counts as no value.
                            if (rval.ToLower(CultureInfo.CurrentCulture).Equals("null"))
                            {
                                rval = string.Empty;
                            }
                            if (cid.ToLower(CultureInfo.CurrentCulture).Equals("null"))
                            {
                                cid = string.Empty;
                            }

                            if (descPermId.ToLower(CultureInfo.CurrentCulture).Equals("null"))
                            {
                                descPermId = string.Empty;
                            }

                            // With an empty cid there is no return here, and the method falls
                            // through to the cancel check below.
                            if (!string.IsNullOrEmpty(cid))
                            {
                                ClientId = cid;
                                ResearchDescriptionValue = rval;
                                return true;
                            }
                        }
                    }
                    //Temporary code
                    else if ((url.Contains("ClientIdLandingPage")) && (url.Contains("token")) && (url.Contains("description")))
                    {
                        // The client ID and description are the first two '&' pairs of the sixth
                        // '?'-separated part; only the ID is URL-unescaped.
                        string[] splitUrl = url.Split(new char[] { '?' })[5].Split(new char[] { '&' });
                        string[] clidSplit = splitUrl[0].Split(new char[] { '=' });
                        string[] descSplit = splitUrl[1].Split(new char[] { '=' });

                        if (clidSplit[1].ToLower(CultureInfo.CurrentCulture).Equals("null"))
                        {
                            clidSplit[1] = string.Empty;
                        }

                        if (descSplit[1].ToLower(CultureInfo.CurrentCulture).Equals("null"))
                        {
                            descSplit[1] = string.Empty;
                        }
                        if (!string.IsNullOrEmpty(clidSplit[1]))
                        {
                            ClientId = Uri.UnescapeDataString(clidSplit[1]);
                            ResearchDescriptionValue = descSplit[1];
                            return true;
                        }
                    }
                    //End of temporary code
                    #endregion

                    string[] urlMatch = url.Split(new char[] { '?' });
                    if (urlMatch.Length > 4)
                    {
                        // The cancel check reads the fifth '?'-separated part; shorter addresses
                        // are no cancel.
                        string[] splitChar = urlMatch[4].Split(new char[] { '=' });
                        // A match returns true without changing ClientId, so NavigateUrl stores a
                        // value only if ClientId is already non-empty.
                        if (splitChar[0].Equals("action", StringComparison.CurrentCultureIgnoreCase)
                                    && splitChar[1].Equals("cancel", StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }

                // Also the result when no document could be read or no pattern matched, so polling
                // continues.
                return false;
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
                return false;
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool CaptureClientIdWindow()
        {
            try
            {
                // The process id, not the window handle, is passed to get the document; any
                // exception is logged and counts as no result.
                _document = null;
                _document = NativeMethods.documentFromDOM((uint)_process.Id);
                return GetMetadata();
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
            return false;
        }

        /// <summary>
        /// The ID and state are always passed on; description and descPermId are passed only when
        /// non-empty, so an empty value makes no call for them.
        /// </summary>
        private void SetClientID(ClientIdState state)
        {
            try
            {
                ClientIdManager.SetClientIdValue(ClientId);
                ClientIdManager.SetState(state);
                if (!string.IsNullOrEmpty(ResearchDescriptionValue))
                {
                    ClientIdManager.SetResearchDescriptionValue(ResearchDescriptionValue);
                }

                //Get DescPermId for SSO
                if (!string.IsNullOrEmpty(descPermId))
                {
                    ClientIdManager.SetDescPermId(descPermId);
                }

            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings")]
        private void NavigateUrl()
        {
            try
            {
                // Values are passed on only with a non-empty ClientId; a cancel with no earlier ID
                // stores nothing.
                if (_clientIdSet && !string.IsNullOrEmpty(ClientId))
                {
                    SetClientID(ClientIdState.New);
                }

                // Leaves the flag set to true whether or not a value was stored.
                _clientIdSet = true;
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }


        #endregion

        #region IDisposable Members
        ///<summary>
        /// Dispose method to restore resources that are created hrere.
        ///</summary>
        public void Dispose()
        {
            try
            {
                // Finalization is suppressed only after Dispose(true) returns without throwing;
                // otherwise the exception is logged.
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// Common dispose function to dispose all manage and unmanage resources used
        /// </summary>
        /// <param name="disposing">pass false if called from finalize</param>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // _disposed is set even when disposing is false, so a later Dispose(true) does not
                // release the process.
                if (!_disposed)
                {
                    if (disposing)
                    {
                        // _process is set only when the popup's process was found, and
                        // _wbClientID is not created here.
                        _process?.Close();
                        _process?.Dispose();
                        _wbClientID?.Dispose();
                    }
                }
                _disposed = true;
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }
        #endregion
    }
}
