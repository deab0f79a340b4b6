/*
 * Shows a WPF message window whose layout depends on how many strings it is given. One string sets
 * only the message text; three fill a message, an italic branding part and a second part; four
 * fill a heading, message, link text and closing text, with the link pointing to a URL from
 * configuration. On OK, any existing element named by AlertOptionName is removed from the user
 * preferences element and is added back only while the checkbox is checked. Cancel closes the
 * window without touching preferences.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Helper;

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomMessage.xaml.
    /// </summary>
    public partial class CustomMessage : Window
    {
        /// <summary>
        /// Name of the preferences element written on OK; the parameterized constructor defaults it
        /// to "suppressalertversion".
        /// </summary>
        private string alertOptionName;
        public string AlertOptionName
        {
            get
            {
                return alertOptionName;
            }

            set
            {
                alertOptionName = value;
            }
        }
        /// <summary>
        /// Leaves AlertOptionName null and all texts as defined in the XAML.
        /// </summary>
        public CustomMessage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// parameterized constructor to write  custom alert option name to preference UI.
        /// </summary>
        /// <param name="messages">string[].</param>
        /// <param name="optionName">string.</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public CustomMessage(string[] messages, string optionName = "suppressalertversion")
        {
            this.InitializeComponent();
            AlertOptionName = optionName;
            // A null array, or a length of 2 or of more than 4, leaves every text at its XAML
            // value.
            if (messages != null && messages.Length.Equals(1))
            {
                this.CustomHeading.Visibility = Visibility.Collapsed;
                this.CustomMessageText.Text = messages[0];
            }

            else if (messages != null && messages.Length.Equals(3))
            {
                this.CustomHeading.Visibility = Visibility.Collapsed;
                this.CustomMessageText.Text = messages[0];
                this.CMTextForBrandingItalics.Text = messages[1];
                this.CustomMessageTextPart2.Text = messages[2];
            }
            else if (messages != null && messages.Length.Equals(4))
            {
                this.CustomHeadingText.Text = messages[0];
                this.CustomMessageText.Text = messages[1];
                this.CustomLinkText.Text = messages[2];
                this.CustomMessageEndText.Text = messages[3];

                // The Uri constructor throws on a value that is not a valid absolute URI, and
                // nothing here catches it, so construction fails.
                string downloadUrl = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("IE11DownloadLink");
                this.CustomMessageLink.NavigateUri = new Uri(downloadUrl);
                this.CustomMessageLink.RequestNavigate += (sender, e) =>
                    {
                        // Opens the link target with the shell's default handler instead of
                        // navigating inside the window.
                        Process.Start(e.Uri.ToString());
                    };
            }
        }

        /// <summary>
        /// If suppress checkbox is checked on click of OK, xml element added to preferences.xml, else removed from preferences.xml.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            
            XElement currentPreferenceElement = Preferences.Current.UserPreferencesElement;
            // Element returns only the first match, so a single earlier entry is cleared before
            // the current choice is written.
            if (currentPreferenceElement.Elements(AlertOptionName).Any())
            {
                currentPreferenceElement.Element(AlertOptionName).Remove();
            }

            // IsChecked is a nullable bool; null or false both skip the add, so the preference
            // ends up absent.
            if (ShowMessage.IsChecked.Equals(true))
            {
                // Only reached when checked, so the attribute is always "true", for example
                // suppressalertversion value="true". This changes the in-memory element; nothing
                // here saves it.
                XElement suppressAlert = new XElement(AlertOptionName, new XAttribute("value", ShowMessage.IsChecked.ToString().ToLowerInvariant()));
                currentPreferenceElement.Add(suppressAlert);
            }

            this.Close();
        }

        /// <summary>
        /// CloseEventthatis fired on click of cancel.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
