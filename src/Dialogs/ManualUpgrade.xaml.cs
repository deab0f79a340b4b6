/*
 * Runs the manual update check dialog. The constructor parses version XML, picks a download URL
 * that matches the OS bitness and works out where the installer goes under the common application
 * data folder. It then calls CheckForUpdatesNow, which asks the VCM service for configuration,
 * retrying once on a ServerException. That method writes Config.xml and VersionData.xml, rebuilds
 * the version document and switches the controls between an up-to-date layout and an
 * update-available layout. The download button is two-stage: it first starts an asynchronous
 * WebClient download, whose handlers report progress and completion, then launches the installer.
 * The settings view reads and rewrites the user's reminder choice in CommonClientData.xml.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Telbeno.Lmo.ClientProxy;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.ExceptionHandler;
using Telbeno.Lmo.Helper;
using Telbeno.Lmo.Logger;
using LN.LMO.LNI.Shared.Contracts.Data;
using Settings = Telbeno.Lmo.Dialogs.Properties.Settings;

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// Interaction logic for ManualUpgrade.xaml
    /// </summary>
    public partial class ManualUpgrade : Window, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Status attribute of the versionupdate element; the value "1" is taken as up to date, and
        /// anything else means a download URL is read.
        /// </summary>
        private string m_VersionStatus = string.Empty;
        /// <summary>
        /// Holds the parsed service result from the most recent check.
        /// </summary>
        private XDocument m_VersionConfigDocument;
        private XDocument m_VersionDocument;
        private XElement m_VersionUpdate;
        /// <summary>
        /// The versionerror element whose status matches m_VersionStatus; it is the window's
        /// DataContext and the source of both download URLs.
        /// </summary>
        private XElement m_VersionError;
        /// <summary>
        /// Stays empty when the status is "1", because neither the constructor nor
        /// CheckForUpdatesNow reads a URL in that case.
        /// </summary>
        private string url = string.Empty;
        private string LMOSetUpPath = string.Empty;
        private string LMOFolderPath = string.Empty;
        /// <summary>
        /// Set by the Cancel button before CancelAsync, so that Completed deletes the partial file
        /// instead of offering installation.
        /// </summary>
        private bool DownloadCancelled;
        /// <summary>
        /// When true, the download button launches the installer instead of downloading; each check
        /// resets it to false.
        /// </summary>
        private bool DownloadCompleted;
        /// <summary>
        /// A single client serves the whole dialog lifetime; Dispose releases it.
        /// </summary>
        WebClient webClient;
        /// <summary>
        /// Last client data document loaded by one of the settings handlers.
        /// </summary>
        XDocument clientDataFile;
        /// <summary>
        /// Built once at construction from the configured user folder path.
        /// </summary>
        string clientDataFilePath = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + @"CommonClientData.xml";
        private bool m_disposed;
        private bool? m_configUpdated;
        /// <summary>
        /// Holds the configuration elements from the service result; it is written to Config.xml
        /// and appended to cached version data when the service reports no change.
        /// </summary>
        private XDocument m_configDocument;
        /// <summary>
        /// Set from the Id attribute of the configuration in Config.xml, and reset to "0" whenever
        /// reading it fails.
        /// </summary>
        private string m_configId = "0";
        /// <summary>
        /// Tiny off-screen helper window that becomes this dialog's owner; Dispose closes it.
        /// </summary>
        Window window = new Window();

        #endregion

        #region Constructor
        /// <summary>
        /// ManualUpgrade constructor
        /// </summary>
        /// <param name="versionDataXml">Server information to be displayed in the dialog</param>
        public ManualUpgrade(string versionDataXml)
        {
            // Throws an XmlException if the XML is malformed, so the dialog is never built from
            // invalid input.
            m_VersionDocument = XDocument.Parse(versionDataXml);
            m_VersionUpdate = m_VersionDocument.XPathSelectElement("versionconfig/versionupdate");
            // If there is no versionupdate element or no status attribute, this throws a
            // NullReferenceException.
            m_VersionStatus = m_VersionUpdate.Attribute("status").Value;
            m_VersionError = m_VersionDocument.XPathSelectElement(string.Format(CultureInfo.CurrentCulture, "versionconfig/versionupdatedata/versionerror[@status='{0}']", m_VersionStatus));
            // Assigned before InitializeComponent, so bindings in the XAML resolve against the
            // versionerror element from their first evaluation.
            this.DataContext = m_VersionError;
            InitializeComponent();

            webClient = new WebClient();
            // Chooses download64Url on 64-bit Windows and download32Url otherwise; a missing
            // element throws here.
            if (!m_VersionStatus.Equals("1"))
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    url = m_VersionError.Element("download64Url").Value;
                }
                else
                {
                    url = m_VersionError.Element("download32Url").Value;
                }
            }

            // Keeps the last path segment as the file name: a URL ending in ".../files/setup.exe"
            // yields "setup.exe". An empty URL yields one empty segment, so the setup path becomes
            // the folder itself.
            string[] tempArr = url.Split(new char[] { '/' });
            // The setup path is the folder path below plus that file name.
            LMOSetUpPath = string.Format(CultureInfo.CurrentCulture, "{0}{1}ZalsaRen{1}Downloads{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.DirectorySeparatorChar) + tempArr[tempArr.Length - 1];
            LMOFolderPath = string.Format(CultureInfo.CurrentCulture, "{0}{1}ZalsaRen{1}Downloads{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.DirectorySeparatorChar);

            
            // Runs synchronously inside the constructor, so the service call and file writes
            // happen before the dialog appears, and its exceptions leave the constructor. It also
            // recomputes the URL and paths set above.
            CheckForUpdatesNow();

            //The below code fixes the issue with error dialog popping up before all controls of the window are initialized and Reference Count is incremented.
            //If this GUI is displayed using pure WPF controls as desired instead of Windows Form, this issue may not be encountered.
            window.Top = -100;
            window.Left = -100;
            window.Width = 1;
            window.Height = 1;
            window.WindowStyle = WindowStyle.ToolWindow;
            window.ShowInTaskbar = false;

            window.Show();

            // The helper window must be shown before it can act as Owner; it is hidden again right
            // after, so nothing extra stays visible.
            this.Owner = window;
            window.Hide();          
           
        }

        /// <summary>Opens the file stream if available; otherwise returns null</summary>
        /// <param name="fileToCheck">type FileInfo. Represents the properties and methods for the specified file.</param>
        /// <param name="mode">Specifies how the operating system should open a file  </param>
        /// <param name="access">Defines constants for read, write, or read/write access to a file.</param>
        public static FileStream TryAndGetFileStream(FileInfo fileToCheck, FileMode mode, FileAccess access)
        {
            // Returns null both for a null FileInfo and for any IOException, including
            // FileNotFoundException and sharing violations. Other exceptions, such as
            // UnauthorizedAccessException, still propagate to the caller.
            FileStream stream = null;
            try
            {
                if (fileToCheck != null)
                {                   
                    stream = fileToCheck.Open(mode, access);
                }
            }
            catch (IOException)
            {
                return null;
            }

            return stream;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// To display the download progress
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">DownloadProgressChangedEventArgs</param>
        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {              
            // WebClient raises this on the context that started the download, here the UI thread,
            // so the controls can be updated directly. Failures are only logged.
            try
            {
                txtProgressPercent.Visibility = Visibility.Visible;
                // ProgressPercentage runs from 0 to 100; for example, 42 shows as "42%".
                pbDownload.Value = e.ProgressPercentage;
                string progressPercent = e.ProgressPercentage.ToString();
                txtProgressPercent.Text = progressPercent + "%";
                txtProgressPercent.Foreground = System.Windows.Media.Brushes.WhiteSmoke;
            }
            catch (System.Exception ex)
            {
                AddInTrace.WriteException(ex); 
            }
        }

        /// <summary>
        /// To display the download information
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">AsyncCompletedEventArgs</param>
        private void Completed(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // A failed download is dropped like a cancelled one.
                if (e.Cancelled || e.Error != null)
                {
                    // Removes the partial installer so a later attempt does not find a truncated
                    // file.
                    if (File.Exists(LMOSetUpPath))
                    {
                        File.Delete(LMOSetUpPath);
                    }
                    this.Close();
                    return;
                }

                // Covers a cancel flag that was set even though the event did not report
                // cancellation.
                if (!this.DownloadCancelled)
                {                    
                    txtProgressText.Text = "Download complete. Click Install Now to proceed or Cancel to quit.";
                    txtProgressPercent.Text = "100% Complete";
                    // Re-enables the button that Download Now disabled; with DownloadCompleted
                    // set, its next click runs the installer.
                    this.DownloadCompleted = true;
                    this.btnDownloadNow.IsEnabled = true;
                }
                else
                {
                    File.Delete(LMOSetUpPath);
                    this.Close();
                }
            }
            catch
            {
                // Any failure while updating the UI also discards the file and closes the dialog.
                File.Delete(LMOSetUpPath);
                this.Close();
            }
        }
        #endregion

        /// <summary>
        /// Reads File stream in exclusive mode else waits for 1 second; null when there is no file
        /// </summary>
        private FileStream OpenClientDataStream()
        {
            // Retries once per second while the file exists but cannot be opened, for example
            // while another process holds it. It returns null as soon as the file is gone. Each
            // wait blocks the calling thread, here the UI thread, and there is no limit on the
            // number of attempts.
            FileInfo clientDataFile = new FileInfo(clientDataFilePath);
            FileStream clientDataStream = TryAndGetFileStream(clientDataFile, FileMode.Open, FileAccess.ReadWrite);

            while (clientDataStream == null && File.Exists(clientDataFilePath))
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
                clientDataStream = TryAndGetFileStream(clientDataFile, FileMode.Open, FileAccess.ReadWrite);
            }

            return clientDataStream;
        }

        //Event handler for OK button click
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {            
            // Declared outside the branches so that each branch's using statement can assign it.
            XmlTextWriter clientDataWriter = null;
            try
            {
                // IsChecked is a nullable bool, so Equals(true) is false for both null and false.
                // At most one of the three branches runs, tested in this order.
                if (rbCheckNow.IsChecked.Equals(true))
                {
                    #region rbCheckNow Checked

                    // If the file is missing, the stream is null and XDocument.Load throws. The
                    // catch at the end logs it and the dialog stays open.
                    using (FileStream clientDataStream = OpenClientDataStream())
                    {
                        clientDataFile = XDocument.Load(clientDataStream);
                        // Only the saved choice changes here, and the file is rewritten even when
                        // the element is absent.
                        XElement Remind = clientDataFile.Root.Element("UserManualUpdateSettings");
                        if (Remind != null)
                        {
                            Remind.Attribute("Value").Value = "rbCheckNow";
                        }
                        
                        // The writer wraps the same stream the document was read from, so the file
                        // is read and updated under one exclusive handle. A null encoding makes
                        // the writer use UTF-8.
                        using (clientDataWriter = new XmlTextWriter(clientDataStream,null))
                        {
                            // Loading left the position at the end of the stream. Truncating to 0
                            // also moves the position to 0, so the save replaces the old content
                            // instead of appending to it or leaving stale trailing bytes.
                            clientDataStream.SetLength(0);                           
                            clientDataWriter.Formatting = Formatting.Indented;
                            clientDataFile.Save(clientDataWriter);
                        }
                    }                    
                    // The dialog stays open, and a fresh check redraws it.
                    CheckForUpdatesNow();
                    #endregion
                }
                else if (rbRemind.IsChecked.Equals(true))
                {
                    #region rbRemind Checked
                    
                     using (FileStream clientDataStream = OpenClientDataStream())
                     {
                        clientDataFile = XDocument.Load(clientDataStream);
                        XElement Remind = clientDataFile.Root.Element("Remind");
                        if (Remind != null)
                        {
                            Remind.Attribute("Value").Value = "True";
                        }                       
                        XElement RemindTime = clientDataFile.Root.Element("RemindTime");
                        if (RemindTime != null)
                        {
                            // The reminder time is written in the current culture's default
                            // DateTime format.
                            RemindTime.Attribute("Value").Value = DateTime.Now.ToString();
                        }

                        XElement rbremind = clientDataFile.Root.Element("UserManualUpdateSettings");
                        if (rbremind != null)
                        {
                            rbremind.Attribute("Value").Value = "rbRemind";
                        }
                        using (clientDataWriter = new XmlTextWriter(clientDataStream,null))
                        {
                            clientDataStream.SetLength(0);
                            clientDataWriter.Formatting = Formatting.Indented;
                            clientDataFile.Save(clientDataWriter);
                        }
                    }                    
                    // Choosing remind-later ends the dialog once the file is saved.
                    this.Close();
                    #endregion
                }
                else if (rbDontRemind.IsChecked.Equals(true))
                {
                    #region rbDontRemind Checked
                    
                    using (FileStream clientDataStream = OpenClientDataStream())
                    {  
                        clientDataFile = XDocument.Load(clientDataStream);
                        XElement Remind = clientDataFile.Root.Element("Remind");
                        if (Remind != null)
                        {
                            Remind.Attribute("Value").Value = "False";
                        }                       
                        XElement RemindTime = clientDataFile.Root.Element("RemindTime");
                        if (RemindTime != null)
                        {
                            // DateTime.MinValue is written as the reminder time when reminders are
                            // turned off.
                            RemindTime.Attribute("Value").Value = System.DateTime.MinValue.ToString();
                        }

                        XElement rbDR = clientDataFile.Root.Element("UserManualUpdateSettings");
                        if (rbDR != null)
                        {
                            rbDR.Attribute("Value").Value = "rbDontRemind";
                        }
                        using (clientDataWriter = new XmlTextWriter(clientDataStream,null))
                        {
                            clientDataStream.SetLength(0);
                            clientDataWriter.Formatting = Formatting.Indented;
                            clientDataFile.Save(clientDataWriter);
                        }
                    }

                    this.Close();
                    #endregion
                }
            }                      
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex); 
            }
        }
        
        //Cancel button click event
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before CancelAsync so that Completed sees it whichever way the
            // cancellation is reported.
            this.DownloadCancelled = true;
            webClient.CancelAsync();
            this.Close();
        }

        //Install now and Download now button click event
        private void btnDownloadNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Install Now
                // The same button serves two stages: Download Now before a finished download,
                // Install Now after one.
                if (this.DownloadCompleted)
                {
                    try
                    {
                        // Process.Start on a file path uses the shell by default on .NET
                        // Framework, so the downloaded installer runs as if it were opened from
                        // Explorer.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = LMOSetUpPath,
                            WindowStyle = ProcessWindowStyle.Normal
                        });
                        this.Close();
                    }
                    catch (Exception ex)
                    {
                        // A start that the user turns down, whose message carries this text, just
                        // closes the dialog. Any other failure is rethrown to the outer catch,
                        // which logs it and leaves the dialog open.
                        if (!ex.Message.Contains("The operation was canceled by the user"))
                        {
                            throw ex;
                        }
                        else
                        {
                            this.Close();                            
                        }
                    }
                }
                #endregion
                #region Download now
                else
                {
                    // The label switches to Install Now straight away, but the button stays
                    // disabled until Completed enables it.
                    btnDownloadNow.Content = "Install Now";
                    btnDownloadNow.IsEnabled = false;
                    NoUpdateIcon.Visibility = Visibility.Hidden;
                    NewUpdateIcon.Visibility = Visibility.Hidden;
                    txtDownloadText.Visibility = Visibility.Visible;
                    txtProgressText.Visibility = Visibility.Visible;
                    txtProgressPercent.Visibility = Visibility.Visible;
                    pbDownload.Visibility = Visibility.Hidden;
                    tbAvailOne.Visibility = Visibility.Hidden;
                    tbAvailTwo.Visibility = Visibility.Hidden;
                    tbAvailThree.Visibility = Visibility.Hidden;
                    tbLatestOne.Visibility = Visibility.Hidden;
                    tbLatestTwo.Visibility = Visibility.Hidden;
                    tbLatestThree.Visibility = Visibility.Hidden;
                    tbCheckOne.Visibility = Visibility.Hidden;
                    tbCheckTwo.Visibility = Visibility.Hidden;
                    rbCheckNow.Visibility = Visibility.Hidden;
                    rbRemind.Visibility = Visibility.Hidden;
                    rbDontRemind.Visibility = Visibility.Hidden;
                    btnCheckSettings.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Visible;
                    btnOK.Visibility = Visibility.Hidden;
                    btnRefresh.Visibility = Visibility.Hidden;
                    txtDownloadText.Text = "You are now downloading and installing Telbeno® Draft.";
                    txtProgressText.Text = "Downloading files. Please wait..";
                    txtProgressPercent.Visibility = Visibility.Visible;
                    pbDownload.Visibility = Visibility.Visible;
                   
                    // The handlers are attached when a download starts; progress and completion
                    // then arrive through them.
                    webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
                    webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);

                    // CreateDirectory creates any missing parent folders too. DownloadFileAsync
                    // returns immediately, and an empty or malformed URL throws a
                    // UriFormatException here, which the catch logs.
                    if (Directory.Exists(LMOFolderPath))
                    {
                        webClient.DownloadFileAsync(new Uri(url), LMOSetUpPath);
                    }
                    else
                    {
                        Directory.CreateDirectory(LMOFolderPath);
                        webClient.DownloadFileAsync(new Uri(url), LMOSetUpPath);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {               
                AddInTrace.WriteException(ex); 
            }
        }

        //Check now settings button click event
        private void btnCheckSettings_Click(object sender, RoutedEventArgs e)
        {
            // Switches to the settings layout: the three reminder options with OK and Cancel, and
            // nothing else visible.
            NoUpdateIcon.Visibility = Visibility.Hidden;
            NewUpdateIcon.Visibility = Visibility.Hidden;
            tbAvailOne.Visibility = Visibility.Visible;
            tbAvailTwo.Visibility = Visibility.Hidden;
            tbAvailThree.Visibility = Visibility.Hidden;
            tbLatestOne.Visibility = Visibility.Hidden;
            tbLatestTwo.Visibility = Visibility.Hidden;
            tbLatestThree.Visibility = Visibility.Hidden;
            tbCheckOne.Visibility = Visibility.Visible;
            tbCheckTwo.Visibility = Visibility.Visible;
            rbCheckNow.Visibility = Visibility.Visible;
            rbDontRemind.Visibility = Visibility.Visible;
            rbRemind.Visibility = Visibility.Visible;
            btnOK.Visibility = Visibility.Visible;
            btnCancel.Visibility = Visibility.Visible;

            btnCheckSettings.Visibility = Visibility.Hidden;
            btnDownloadNow.Visibility = Visibility.Hidden;
            btnRefresh.Visibility = Visibility.Hidden;

            txtDownloadText.Visibility = Visibility.Hidden;
            txtProgressText.Visibility = Visibility.Hidden;
            txtProgressPercent.Visibility = Visibility.Hidden;
            pbDownload.Visibility = Visibility.Hidden;
           
            using (FileStream clientDataStream = OpenClientDataStream())
            {
                // A missing file gives a null stream, which is kept as a null document rather than
                // loaded.
                clientDataFile = clientDataStream == null ? null : XDocument.Load(clientDataStream);
            }

            // Without the client data file or its setting, no choice is preselected.
            XElement rbUserManualUpdate = clientDataFile?.Root.Element("UserManualUpdateSettings");
            if (rbUserManualUpdate != null)
            {
                // The three checks are independent, so a stored value that matches none of them
                // leaves every radio button as it was.
                if (rbUserManualUpdate.Attribute("Value").Value == "rbCheckNow")
                {
                    rbCheckNow.IsChecked = true;
                }
                if (rbUserManualUpdate.Attribute("Value").Value == "rbRemind")
                {
                    rbRemind.IsChecked = true;
                }
                if (rbUserManualUpdate.Attribute("Value").Value == "rbDontRemind")
                {
                    rbDontRemind.IsChecked = true;
                }
            }
        }

        //Refresh button click event
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Runs the whole check again, including the service call and the file writes.
            CheckForUpdatesNow();
        }

        /// <summary>Replaces the placeholder in the message</summary>
        /// <param name="versionDocument">Server information XML as an XDocument</param>
        /// <param name="m_currentStatus">A value indicating the status to be set in the version update UI</param>
        /// <returns>New message data post update from server XML</returns>
        private string ReplacePlaceholders(XDocument versionDocument, VersionStatus m_currentStatus)
        {
            // Both lookups compare the status attribute with the enum's numeric value.
            XElement versionUpdate = versionDocument.XPathSelectElement(string.Format(CultureInfo.CurrentCulture, "versionconfig/versionupdate[@status='{0}']", (int)m_currentStatus));
            XElement versionError = versionDocument.XPathSelectElement(string.Format(CultureInfo.CurrentCulture, "versionconfig/versionupdatedata/versionerror[@status='{0}']", (int)m_currentStatus));

            // Bailout if any of the element is null. To exclude the replacement of expiryDate is not provided
            if (versionUpdate == null || versionError == null)
            {
                // The document is returned unchanged when either element for that status is
                // missing.
                return versionDocument.ToString();
            }

            XElement expiryDateElement = versionUpdate.Element("expirydate");
            XElement versionMessageElement = versionError.Element("versionmessage");

            // Bailout if any of the element is null. 
            if (expiryDateElement == null || versionMessageElement == null)
            {
                // An expiry date or message that is not present means there is nothing to
                // substitute.
                return versionDocument.ToString();
            }

            // Search for the versionmessage text nodes that contain the value %EXPIRY_DATE%
            var textNodes = versionMessageElement.DescendantNodes().Where(node => node.NodeType == XmlNodeType.Text && ((XText)node).Value.Contains("%EXPIRY_DATE%"));

            // Replace the %EXPIRY_DATE% with the actual expiry date value from the versionUpdate element
            foreach (XText text in textNodes)
            {
                // Replace the value %EXPIRY_DATE% with the expiryDate value
                text.Value = text.Value.Replace("%EXPIRY_DATE%", expiryDateElement.Value);
            }
                
            return versionDocument.ToString();
        }
        
        /// <summary>
        /// Gets the latest version from version xml
        /// </summary>
        /// <returns>Version data XML as a string</returns>
        private string GetNewVersionDoc()
        {
            // Builds the version document from VersionData.xml when that file exists, and from the
            // VCM configuration singleton otherwise.
            XDocument versionDataDocument = null;
            XElement versionUpdate = null;
            XElement versionData = null;

            var path = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "VersionData.xml";
            

            //Load the version data XML from NTFS if it exists; otherwise, it is constructed from VCM
            if (TelbenoVcmConfiguration.Current.ConfigLoaded)
            {
                if (File.Exists(path))
                {
                    // FileShare.ReadWrite lets other processes keep the file open for writing
                    // while it is read.
                    using (var fileStream = new FileStream(path, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        versionDataDocument = XDocument.Load(fileStream);
                    }
                    versionUpdate = versionDataDocument.XPathSelectElement("versionconfig/versionupdate");
                    versionData = versionDataDocument.XPathSelectElement("versionconfig/versionupdatedata");

                    if (versionUpdate == null || versionData == null)
                    {
                        // An empty string cannot be parsed, so the caller's XDocument.Parse throws
                        // on it.
                        return string.Empty;
                    }

                    AddInTrace.WriteLine("DisplayVersionDialog: Previous version data loaded from version data XML from NTFS");
                }
                else
                {
                    //The version data is loaded from VCM config
                    versionUpdate = new XElement(TelbenoVcmConfiguration.Current.VersionUpdate);
                    versionData = new XElement(TelbenoVcmConfiguration.Current.VersionUpdateData);
                    // The new document has the same versionconfig shape that the file would have.
                    versionDataDocument = new XDocument(new XElement("versionconfig", versionUpdate, versionData));
                    AddInTrace.WriteLine("DisplayVersionDialog: Loaded version data from VCM config since version data XML does not exist on NTFS.");
                }
            }

            return versionDataDocument.ToString();
        }
        //Refresh
        private void CheckForUpdatesNow()
        {
           
            // The loop makes at most two passes. If the first pass gets a ServerException,
            // isSuccessMessage stays false and retry becomes true, so the call is made again. A
            // second ServerException throws. A success on either pass sets retry back to false,
            // which ends the loop.
            bool isSuccessMessage = false;
            string xmlString = null;
            bool retry = false;          

            do
            {                
                // Read version data xml from NTFS if it exists
                TelbenoVcmConfiguration.Current.LoadConfigFromDisk();              

                string configResult = string.Empty;
                XmlNodeList oTemp = null;
                string strFilePath_1 = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + @"VersionConfig.xml";
               
                // If VersionConfig.xml is missing, oTemp stays null, and reading the product id
                // below throws a NullReferenceException. That exception is wrapped by its catch.
                if (File.Exists(strFilePath_1))
                {
                    XmlDocument oDocTemp = new XmlDocument();
                    // With no resolver, external DTDs and entities in the file are not fetched.
                    oDocTemp.XmlResolver = null;
                    oDocTemp.Load(strFilePath_1);
                    oTemp = oDocTemp.GetElementsByTagName("VCMProductId");
                }

                try
                { 
                    
                    // Send the HTTP connection to determine if the config has been changed
                    VCMMgr objVCM = new VCMMgr();
                    VCMData objVCMData = new VCMData();
                    // XmlNodeList's indexer returns null when there is no VCMProductId element, so
                    // that case also ends in a NullReferenceException.
                    objVCMData.ProductId = oTemp[0].InnerText;
                    System.Version assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    string buildVersion = String.Format(CultureInfo.CurrentCulture,"{0}.{1}.{2}{3}", assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build, assemblyVersion.Revision);
                    objVCMData.BuildVersion = buildVersion;
                    objVCMData.ETagId = "0";
                    objVCMData.Instrumentationdata = populateInstrumentationData("vcm");                    

                    // Only major.minor is sent; a setting of "3.1.7" gives "3.1". A malformed
                    // setting throws from the Version constructor and leaves this method uncaught.
                    System.Version LNIVersion = new Version(Settings.Default.LNIVersion);
                    objVCMData.LNIVersion = LNIVersion.Major + "." + LNIVersion.Minor;
        
                    configResult = objVCM.RetrieveConfig(objVCMData);
                    

                    isSuccessMessage = true;

                    // The HTTP call is success. Then determine if the HTTP connection config is not changed and a version data can be read from VersionData
                    // XML file. If yes read the configuration and version details from the XML instead of configuring from HTTP service call. If no read from 
                    // HTTP service call

                    if (configResult == "Not Modified" && TelbenoVcmConfiguration.Current.ConfigLoaded)
                    {
                        // Returns null when VersionData.xml is absent; XDocument.Parse below then
                        // throws on that null.
                        configResult = ReadVersionDataFromVersionDataXml();
                    }
                    AddInTrace.WriteLine("HttpGetOfficeConfig Result: " + configResult);   
                }
                catch (ServerException srvEx)
                {
                    AddInTrace.WriteException(srvEx);   
                    // The second failure ends the check.
                    if (retry)
                    {
                        throw new TelbenoServiceException(srvEx);
                    }
                }
                catch (NullReferenceException nullEx)
                {
                    // VersionConfig.xml or its VCMProductId is missing.
                    throw new TelbenoServiceException("Exception occurred while reading VersionConfig.xml", nullEx);
                }
                catch (WebException webEx)
                {
                    // An HTTP 304 counts as success only while a configuration is loaded, and the
                    // cached data is used in its place. Any other web failure is logged and
                    // wrapped.
                    if (webEx.Status == WebExceptionStatus.ProtocolError)
                    {
                        var response = webEx.Response as HttpWebResponse;
                        if (response != null && response.StatusCode == HttpStatusCode.NotModified)
                        {
                            AddInTrace.WriteLine("HttpGetOfficeConfig Result: HTTP Status 304, Not Modified");
                            if (TelbenoVcmConfiguration.Current.ConfigLoaded)
                            {
                                configResult = ReadVersionDataFromVersionDataXml();
                                isSuccessMessage = true;
                            }
                        }
                    }
                    if (!isSuccessMessage)
                    {
                        AddInTrace.WriteException(webEx);  
                        throw new TelbenoServiceException(webEx);
                    }
                }
                catch (TelbenoServiceException svcEx)
                {
                    // Exception handling for HTTP service call failure ( like wrong username and password , site down) should also be handled 
                    AddInTrace.WriteException(svcEx); 
                    throw;
                }
      
                // After a failed first pass this is empty, but the loop runs again before it is
                // used.
                xmlString = configResult;

                if (!isSuccessMessage && !retry)
                {
                    retry = true;
                }
                else
                {
                    retry = false;
                }
            } while (retry);          

            // The singleton is loaded from the result before the files are written, because
            // WriteVersionDataToDisk reads its version elements.
            TelbenoVcmConfiguration.Current.LoadConfig(xmlString);            
            
           
            m_VersionConfigDocument = XDocument.Parse(xmlString);            

            XDocument configDownloadedDocument = XDocument.Parse(xmlString);
            // XDocument allows a single root element, so more than one configuration element makes
            // the next line throw. With none, an empty document is written to Config.xml.
            var configElements = new List<XElement>(configDownloadedDocument.Descendants("configuration"));
            m_configDocument = new XDocument(configElements);
            WriteConfigToDisk();
            // The version data is written before GetNewVersionDoc, so that method reads the file
            // that was just saved.
            WriteVersionDataToDisk();

            #region UpdateVersionDetails

            
            XDocument versionDocument = XDocument.Parse(GetNewVersionDoc());
            // Expiry placeholders are filled only from the versionupdate whose status equals this
            // fixed value.
            VersionStatus isVersionFileAvailable = VersionStatus.LmoIsNotUpToDate;

           
            // Placeholders are replaced on a fresh parse of the version document, and the result
            // is parsed again to become the dialog's document.
            m_VersionDocument = XDocument.Parse(ReplacePlaceholders(XDocument.Parse(versionDocument.ToString()), isVersionFileAvailable), LoadOptions.None);
            m_VersionUpdate = m_VersionDocument.XPathSelectElement("versionconfig/versionupdate");
            m_VersionStatus = m_VersionUpdate.Attribute("status").Value;
            m_VersionError = m_VersionDocument.XPathSelectElement(string.Format(CultureInfo.CurrentCulture, "versionconfig/versionupdatedata/versionerror[@status='{0}']", m_VersionStatus));
            this.DataContext = m_VersionError;           

            if (!m_VersionStatus.Equals("1"))
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    url = m_VersionError.Element("download64Url").Value;
                }
                else
                {
                    url = m_VersionError.Element("download32Url").Value;
                }
            }

            string[] tempArr = url.Split(new char[] { '/' });
            LMOSetUpPath = string.Format(CultureInfo.CurrentCulture, "{0}{1}ZalsaRen{1}Downloads{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.DirectorySeparatorChar) + tempArr[tempArr.Length - 1];
            LMOFolderPath = string.Format(CultureInfo.CurrentCulture, "{0}{1}ZalsaRen{1}Downloads{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.DirectorySeparatorChar);
           
            // Resetting both flags makes the next click of the download button start a new
            // download.
            DownloadCompleted = false;
            DownloadCancelled = false;

            // if LMO is up to date
            if (m_VersionStatus.Equals("1"))
            {
                NewUpdateIcon.Visibility = Visibility.Hidden;
                NoUpdateIcon.Visibility = Visibility.Visible;
                tbAvailOne.Visibility = Visibility.Visible;
                tbAvailTwo.Visibility = Visibility.Hidden;
                tbAvailThree.Visibility = Visibility.Hidden;
                tbLatestOne.Visibility = Visibility.Visible;
                // Both version lines show the same VersionInformation app setting.
                tbLatestTwo.Text = "Version\u00A0on\u00A0your\u00A0computer: " + System.Configuration.ConfigurationManager.AppSettings["VersionInformation"];
                tbLatestTwo.Visibility = Visibility.Visible;
                tbLatestThree.Text = "Version\u00A0on\u00A0the\u00A0web: " + System.Configuration.ConfigurationManager.AppSettings["VersionInformation"];
                tbLatestThree.Visibility = Visibility.Visible;
                tbCheckOne.Visibility = Visibility.Hidden;
                tbCheckTwo.Visibility = Visibility.Hidden;
                rbCheckNow.Visibility = Visibility.Hidden;
                rbRemind.Visibility = Visibility.Hidden;
                rbDontRemind.Visibility = Visibility.Hidden;

                btnCheckSettings.Visibility = Visibility.Visible;
                btnDownloadNow.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;
                btnOK.Visibility = Visibility.Hidden;
                btnRefresh.Visibility = Visibility.Visible;

                txtDownloadText.Visibility = Visibility.Hidden;
                txtProgressText.Visibility = Visibility.Hidden;
                txtProgressPercent.Visibility = Visibility.Hidden;
                pbDownload.Visibility = Visibility.Hidden;
                pbDownload.Focus();
            }
            // if LMO is out of date and newer is available
            else
            {
                NewUpdateIcon.Visibility = Visibility.Visible;
                NoUpdateIcon.Visibility = Visibility.Hidden;
                tbAvailOne.Visibility = Visibility.Visible;
                tbAvailTwo.Visibility = Visibility.Visible;
                tbAvailThree.Visibility = Visibility.Visible;
                tbLatestOne.Visibility = Visibility.Hidden;
                tbLatestTwo.Visibility = Visibility.Hidden;
                tbLatestThree.Visibility = Visibility.Hidden;
                tbCheckOne.Visibility = Visibility.Hidden;
                tbCheckTwo.Visibility = Visibility.Hidden;
                rbCheckNow.Visibility = Visibility.Hidden;
                rbRemind.Visibility = Visibility.Hidden;
                rbDontRemind.Visibility = Visibility.Hidden;
                btnOK.Visibility = Visibility.Hidden;
                btnRefresh.Visibility = Visibility.Hidden;

                btnCheckSettings.Visibility = Visibility.Visible;
                btnDownloadNow.Visibility = Visibility.Visible;
                btnDownloadNow.Content = "Download Now";
                btnDownloadNow.IsEnabled = true;
                btnCancel.Visibility = Visibility.Visible;

                txtDownloadText.Visibility = Visibility.Hidden;
                txtProgressText.Visibility = Visibility.Hidden;
                txtProgressPercent.Visibility = Visibility.Hidden;
                pbDownload.Visibility = Visibility.Hidden;
            }
            #endregion
        }

        /// <summary>
        /// Maps a class type to an instrumentation functionality for Word. Any other string leaves
        /// a default InstrumentationData, whose values are copied as they are. This file only
        /// passes "vcm".
        /// </summary>
        private static InstrumentationDataRequest populateInstrumentationData(string classType)
        {
            InstrumentationDataRequest instrumentationData = new InstrumentationDataRequest();
            InstrumentationData responseInstrumentationData = new InstrumentationData();
            switch (classType)
            {
                case "background":
                    responseInstrumentationData = InstrumentationHelper.PrepareInstrumentationData(InstrumentationFunctionality.OFFICE_CONFIG_UPDATE_BACKGROUND.ToString(), null, OfficeAppType.WINWORD.ToString(), null);
                    break;
                case "search":
                    responseInstrumentationData = InstrumentationHelper.PrepareInstrumentationData(InstrumentationFunctionality.OFFICE_CONFIG_UPDATE_SEARCH.ToString(), null, OfficeAppType.WINWORD.ToString(), null);
                    break;
                case "suggest":
                    responseInstrumentationData = InstrumentationHelper.PrepareInstrumentationData(InstrumentationFunctionality.OFFICE_CONFIG_UPDATE_SUGGEST.ToString(), null, OfficeAppType.WINWORD.ToString(), null);
                    break;
                case "formsprecedents":
                    responseInstrumentationData = InstrumentationHelper.PrepareInstrumentationData(InstrumentationFunctionality.OFFICE_CONFIG_UPDATE_FORMSPRECEDENTS.ToString(), null, OfficeAppType.WINWORD.ToString(), null);
                    break;
                case "vcm":
                    responseInstrumentationData = InstrumentationHelper.PrepareInstrumentationData(InstrumentationFunctionality.VCM.ToString(), null, OfficeAppType.WINWORD.ToString(), null);
                    break;
            }
            // The prepared data is copied field by field into the request type that the service
            // call takes.
            instrumentationData.Functionality = responseInstrumentationData.Functionality;
            instrumentationData.Category = responseInstrumentationData.Category;
            instrumentationData.UserId = responseInstrumentationData.UserId;
            instrumentationData.Timestamp = responseInstrumentationData.Timestamp;
            instrumentationData.AppType = responseInstrumentationData.AppType;
            instrumentationData.LmoVersion = responseInstrumentationData.LmoVersion;
            instrumentationData.Details = responseInstrumentationData.Details;
            instrumentationData.LNGUID = responseInstrumentationData.LNGUID;
            instrumentationData.HostName = responseInstrumentationData.HostName;
            instrumentationData.Resource = responseInstrumentationData.Resource;
            instrumentationData.Ip = responseInstrumentationData.Ip;
            instrumentationData.OS = responseInstrumentationData.OS;
            instrumentationData.Timezone = responseInstrumentationData.Timezone;
            instrumentationData.ScreenResolution = responseInstrumentationData.ScreenResolution;
            return instrumentationData;
        }

        private string ReadVersionDataFromVersionDataXml()
        {

            // Rebuilds the service result's shape from cached files: versionupdate,
            // versionupdatedata and then configuration under one root. The configuration
            // extraction in CheckForUpdatesNow needs that shape.
            var path = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "VersionData.xml";
            XDocument versionDataDocument = null;

            if (!File.Exists(path))
            {
                // A null return tells the caller there is no cached version data.
                return null;
            }

            if (m_configDocument == null)
            {
                // Loads Config.xml only when no configuration is held in memory; a failure there
                // arrives as a wrapped service exception.
                ReadConfigFromDisk();
            }

            // Process file even if we are not interested in anything else, it also confirms to available configuration
            using (var fileStream = new FileStream(path, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                versionDataDocument = XDocument.Load(fileStream);
            }

            if (m_configDocument != null)
            {
                // Element on the document returns the root only when the root's name is
                // configuration.
                XElement configurationElement = m_configDocument.Element("configuration");
                if (configurationElement != null)
                {
                    // A copy is appended, so m_configDocument keeps its own element.
                    versionDataDocument.Root.Add(new XElement(configurationElement));
                }
            }

            AddInTrace.WriteLine("ReadVersionDataFromVersionDataXml: Loading version data and config from version data and config XML");

            return versionDataDocument.ToString();
        }

        private void ReadConfigFromDisk()
        {
            try
            {
                string path = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "Config.xml";
                using (FileStream fileStream = new FileStream(path, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    m_configDocument = XDocument.Load(fileStream);
                }

                var id = from firstItem in m_configDocument.Descendants("configuration") select firstItem.Attribute("Id").Value;
                // Single throws an InvalidOperationException for zero or several configuration
                // elements, and a missing Id attribute throws a NullReferenceException. Both are
                // caught below.
                m_configId = id.Single();
            }
            catch (FileNotFoundException exception)
            {
                // Every failure resets the id to "0" before rethrowing as a service exception.
                m_configId = "0";
                throw new TelbenoServiceException("Config.xml file not found", exception);
            }
            catch (InvalidOperationException exception)
            {
                m_configId = "0";
                throw new TelbenoServiceException("Exception occurred while reading local UI template", exception);
            }
            catch (NullReferenceException exception)
            {
                m_configId = "0";
                throw new TelbenoServiceException("Exception occurred while reading local UI template", exception);
            }
        }
       
        /// <summary>
        /// To write config document to Config.xml
        /// </summary>
        private void WriteConfigToDisk()
        {
            try
            {
                string path = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "Config.xml";
                // Passing false overwrites Config.xml instead of appending to it.
                using (StreamWriter streamWriter = new StreamWriter(path, false))
                {
                    string configText = m_configDocument.ToString();
                    streamWriter.Write(configText);
                }
            }
            catch (DirectoryNotFoundException exception)
            {
                throw new TelbenoServiceException("Config directory not found", exception);
            }
            catch (IOException exception)
            {
                throw new TelbenoServiceException("Config.xml file not found", exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                throw new TelbenoServiceException("Exception occurred while writing config file to disk", exception);
            }
        }

        /// <summary>
        /// Saves the singleton's version elements as VersionData.xml under a versionconfig root.
        /// </summary>
        private void WriteVersionDataToDisk()
        {
            string path = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "VersionData.xml";
            XDocument versionDataDocument = null;
            XElement versionUpdate = null;
            XElement versionData = null;

            try
            {
                versionUpdate = new XElement(TelbenoVcmConfiguration.Current.VersionUpdate);
                versionData = new XElement(TelbenoVcmConfiguration.Current.VersionUpdateData);
                versionDataDocument = new XDocument(new XElement("versionconfig", versionUpdate, versionData));
                versionDataDocument.Save(path);
                AddInTrace.WriteLine("WriteVersionDataToDisk: Version data is saved in VersionData.xml.");
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the check continues and GetNewVersionDoc reads
                // whatever file or configuration is already there.
                AddInTrace.WriteException(ex);
            }
        }

        #region Dispose
        /// <summary>Closes a previously opened stream, such as a file stream.</summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            // The finalizer is suppressed because the explicit call has already released
            // everything.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>This method is used to free unmanaged resources.</summary>
        /// <param name="disposing">if disposing equals true, managed and unmanaged 
        ///resources are disposed. if false, only unmanaged resources are released.</param>
        private void Dispose(bool disposing)
        {
            // The guard makes repeated calls do nothing.
            if (!this.m_disposed)
            {
                // If disposing is true, dispose all managed and unmanaged resources.
                if (disposing)
                {
                    // Managed objects are only touched when called from Dispose(), because during
                    // finalization they may already have been collected.
                    webClient.Dispose();
                    window.Close();
                }
            }

            this.m_disposed = true;
        }

        /// <summary>Destructor</summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Destructor calls Dispose(false) to free unmanaged resources.")]
        ~ManualUpgrade()
        {
            // Passes false, so the finalizer releases no managed objects.
            this.Dispose(false);
        }
        #endregion Dispose
    }
}
