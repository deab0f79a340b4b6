namespace Telbeno.Lmo.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;

    using Telbeno.Lmo.Common;
    using Telbeno.Lmo.ExceptionHandler;
    using Telbeno.Lmo.Logger;

    /// <summary>
    /// Interaction logic for VersionDialog.xaml
    /// </summary>
    public partial class VersionDialog
    {
        #region Private Member Variables
        // version dialog data
        private XDocument m_VersionDocument = null;
        private XElement m_VersionUpdate = null;
        private XElement m_VersionError = null;

        // version dialog status
        private string m_VersionStatus = null;
        #endregion Private Member Variables

        #region VersionDialog
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="versionDataXml">xml data containing all version information for every version</param>
        /// <param name="statusValue">upgrade, downgrade or inconsistent</param>
        public VersionDialog(string versionDataXml, string statusValue)
        {
            // Any parse or lookup failure is only traced. The window is still constructed,
            // possibly without title, message or loaded components.
            try
            {
                // parse the version xml
                m_VersionDocument = XDocument.Parse(versionDataXml);

                // get the node in the xml indicating the new version upgrade location
                m_VersionUpdate =
                    m_VersionDocument.XPathSelectElement(
                        "versionconfig/versionupdate");

                // save the version status
                m_VersionStatus = statusValue;

                // get the node in the xml which will update the dialog based on the version status
                m_VersionError =
                    m_VersionDocument.XPathSelectElement(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "versionconfig/versionupdatedata/versionerror[@status='{0}']",
                            m_VersionStatus));

                // DataContext is set before InitializeComponent so that bindings in the XAML
                // resolve against the matching versionerror element when they are first evaluated.
                // It is null when no element has a status equal to statusValue.
                DataContext = m_VersionError;

                // initialize the component
                InitializeComponent();

                // Set the dialog title
                SetDialogTitle();

                // Set the dialog message
                SetDialogMessage();
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }
        #endregion VersionDialog

        #region SetDialogTitle
        /// <summary>
        /// Set the dialog title
        /// </summary>
        private void SetDialogTitle()
        {
            // If no versionerror matched the status, m_VersionError is null. The resulting
            // exception is traced here, and no title is set.
            try
            {
                // Load the values for the dialog title 
                XElement dialogTitle =
                        m_VersionError.XPathSelectElement(
                            "versiondialogtitle");
                // A missing versiondialogtitle element leaves the window's default title in place.
                if (dialogTitle != null)
                {
                    Title = dialogTitle.Value.Trim();
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }
        #endregion SetDialogTitle

        #region SetDialogMessage
        /// <summary>
        /// Set the dialog message
        /// </summary>
        private void SetDialogMessage()
        {
            try
            {
                // Load the values for the dialog message 
                XElement message =
                        m_VersionError.XPathSelectElement(
                            "versionmessage");
                // A missing versionmessage element leaves DialogMessage empty.
                if (message != null)
                {
                    FormatTextAndAddInlines(DialogMessage, message);
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// Set the version dialog message
        /// </summary>
        private static void FormatTextAndAddInlines(TextBlock control, XElement element)
        {
            try
            {
                StringBuilder sb = null;

                // A null element leaves the TextBlock empty instead of throwing.
                if (null == element) return;

                using (var reader = element.CreateReader())
                {
                    // initialize
                    string currentElementName = null;
                    int isBoldCount = 0;
                    int isItalicsCount = 0;
                    int isUnderlineCount = 0;
                    string lastNodeValue = null;

                    // The message is read as a stream of start, end and text nodes, so nesting is
                    // tracked with counters: <b><b>x</b></b> raises isBoldCount to 2, and x stays
                    // bold until the count returns to 0.
                    while (reader.Read())
                    {
                        // The names are compared in upper case, so <B>, <b>, <BR> and <br/> are
                        // treated alike.
                        var xmlElementName = reader.Name.ToUpperInvariant();
                        char previousChar;
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element: // when tag has started (opening)
                                switch (xmlElementName)
                                {
                                    case "B":
                                        isBoldCount++;
                                        break;
                                    case "I":
                                        isItalicsCount++;
                                        break;
                                    case "U":
                                        isUnderlineCount++;
                                        break;
                                    // An empty <br/> reports only an Element node, so it adds one
                                    // line break. A <br></br> pair reports both Element and
                                    // EndElement and adds two.
                                    case "BR":
                                        control.Inlines.Add(new LineBreak());
                                        break;
                                    default:
                                        break;
                                }

                                currentElementName = xmlElementName;
                                break;
                            case XmlNodeType.EndElement: // when tag is ended (closing)
                                switch (xmlElementName)
                                {
                                    case "B":
                                        isBoldCount--;
                                        break;
                                    case "I":
                                        isItalicsCount--;
                                        break;
                                    case "U":
                                        isUnderlineCount--;
                                        break;
                                    case "BR":
                                        control.Inlines.Add(new LineBreak());
                                        break;
                                    default:
                                        break;
                                }

                                currentElementName = xmlElementName;
                                break;
                            case XmlNodeType.Text:
                            case XmlNodeType.Whitespace:
                                // create the string builder
                                if (null == sb)
                                {
                                    sb = new StringBuilder(reader.Value.Length);
                                }
                                else
                                {
                                    // The builder is reused across text nodes, so it must be
                                    // cleared before each one or earlier text would leak into the
                                    // next run.
                                    sb.Clear(); // reset the string builder
                                    sb.EnsureCapacity(reader.Value.Length);
                                }

                                // replace special characters
                                // if there is no expected tag after white space, 
                                // add white space to inline, if there is next line, there is tag
                                // for example, <br/> tag, new line
                                lastNodeValue = reader.Value.Replace('\n', ' ');
                                lastNodeValue = lastNodeValue.Replace('\t', ' ');

                                // Trim multiple spaces with single space.  
                                // We should Do this here to avoid trimming any multiple spaces from the beginning of the string
                                previousChar = '\0';
                                foreach (char c in lastNodeValue)
                                {
                                    // Only consecutive spaces are collapsed: "a\n\n  b" becomes "a
                                    // " plus "b" after the tab and newline mapping, then "a b".
                                    // The first space of a run is always kept, so a text node
                                    // never loses a single leading space here.
                                    if (previousChar != ' ' || c != ' ')
                                        sb.Append(c);
                                    previousChar = c;
                                }

                                lastNodeValue = sb.ToString();

                                // Leading whitespace is dropped only for the first text node
                                // directly after a BR start or end tag; any other element or text
                                // node in between resets currentElementName and keeps the space.
                                if (currentElementName == "BR") // if <br/> tag, strip off leading space
                                {
                                    lastNodeValue = lastNodeValue.TrimStart(null);
                                }

                                // Whitespace-only nodes can trim to an empty string; these are
                                // skipped so no empty Run is added.
                                if (lastNodeValue.Length > 0)
                                {
                                    var run = new Run { Text = lastNodeValue };
                                    // apply setting
                                    if (isBoldCount > 0)
                                    {
                                        run.FontWeight = FontWeights.Bold;
                                    }

                                    if (isItalicsCount > 0)
                                    {
                                        run.FontStyle = FontStyles.Italic;
                                    }

                                    if (isUnderlineCount > 0)
                                    {
                                        run.TextDecorations = TextDecorations.Underline;
                                    }

                                    // The first inline in the block has its leading whitespace
                                    // removed so the message never starts indented. Later runs
                                    // keep one space, which separates them from the previous run.
                                    if (control.Inlines.Count == 0)
                                    {
                                        run.Text = run.Text.TrimStart(null);
                                    }
                                    // add run into inline, inline is auto-added into textblock
                                    control.Inlines.Add(run);
                                }

                                // The reset ensures only the text node directly after a tag sees
                                // that tag's name. This limits the BR rule to the following node.
                                currentElementName = null;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }
        #endregion SetDialogMessage

        #region RemindMeLaterClick
        /// <summary>
        /// Event Handler for Remind me later button
        /// Closes current dialog
        /// </summary>
        /// <param name="sender">Object that initiated the event</param>
        /// <param name="e">RoutedEventArgs</param>
        private void RemindMeLaterClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }
        #endregion RemindMeLaterClick

        #region InstallNowClick
        /// <summary>
        /// Event Handler for Install Now button
        /// Closes current dialog and starts the auto updater service
        /// </summary>
        /// <param name="sender">Object that initiated the event</param>
        /// <param name="e">RoutedEventArgs</param>
        private void InstallNowClick(object sender, RoutedEventArgs e)
        {
            int delayBeforeCallingAutoUpdater = 0;
            // The dialog closes before the updater starts. It stays closed even if starting the
            // process fails and an exception is rethrown below.
            Close();
            try
            {
                // Existing LMO
                if (File.Exists(TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoFolderPath + "OfficeLmoAutoUpdaterService.exe"))
                {
                    // Process for AutoUpdater Service; only its handle is released here
                    using (Process.Start(
                        TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoFolderPath
                        + "OfficeLmoAutoUpdaterService.exe",
                        "/i LmoInstaller"))
                    {
                    }

                    // Wait the configured number of seconds (10 by default) after calling the Autoupdater service.
                    if (!int.TryParse(ConfigurationManager.AppSettings["DelayBeforeCallingAutoUpdater"], out delayBeforeCallingAutoUpdater))
                    {
                        delayBeforeCallingAutoUpdater = 10;
                    }

                    // This blocks the calling UI thread for the whole delay. A negative configured
                    // value other than -1 makes TimeSpan-based Sleep throw
                    // ArgumentOutOfRangeException, which is wrapped by the general catch.
                    Thread.Sleep(TimeSpan.FromSeconds(delayBeforeCallingAutoUpdater));
                }
            }
            catch (Win32Exception win32Exception)
            {
                AddInTrace.WriteException(win32Exception);
                // Every failure is traced and then rethrown wrapped in TelbenoBusinessException,
                // so unlike the other handlers in this class, errors here reach the caller.
                throw new TelbenoBusinessException("VersionDialog.InstallNow_Click", win32Exception);

            }
            catch (FileNotFoundException fileNotFoundException)
            {
                AddInTrace.WriteException(fileNotFoundException);
                throw new TelbenoBusinessException("VersionDialog.InstallNow_Click", fileNotFoundException);

            }
            catch (ObjectDisposedException objectDisposedException)
            {
                AddInTrace.WriteException(objectDisposedException);
                throw new TelbenoBusinessException("VersionDialog.InstallNow_Click", objectDisposedException);

            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
                throw new TelbenoBusinessException("VersionDialog.InstallNow_Click", ex);
            }
        }
        #endregion InstallNowClick
    }
}
