/*
 * Shows a WPF error window with a settable message and button caption; OK hides the window instead
 * of closing it, so the same instance can be shown again.
 */
using System.Windows;

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// Interaction logic for ErrorDialog.xaml
    /// </summary>
    public partial class ErrorDialog : Window
    {
        public string Message
        {
            get
            {
                return ErrorText.Text;
            }
            set
            {
                ErrorText.Text = value;
            }
        }

        public string ButtonText
        {
            get
            {
                return btnOK.Content.ToString();
            }
            set
            {
                btnOK.Content = value;
            }
        }
        public ErrorDialog()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Hide keeps the window reusable, because a closed WPF window cannot be shown again.
            this.Hide();
        }
    }
}
