using System;
using System.Windows;

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// A window with a text and a running progress bar, shown while a page loads.
    /// </summary>
    public partial class ProgressBarWindow : Window, IDisposable
    {
        public ProgressBarWindow()
        {
            InitializeComponent();
        }

        public string ProgressText
        {
            get { return txtProgress.Text; }
            set { txtProgress.Text = value; }
        }

        /// <summary>
        /// Closes the window if it is still open.
        /// </summary>
        public void Dispose()
        {
            if (IsLoaded)
            {
                Close();
            }
        }
    }
}
