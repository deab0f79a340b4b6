using System;
using System.Windows;

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// A window with a text and a running progress bar, shown while a page loads.
    /// </summary>
    public partial class ProgressBarWindow : Window, IDisposable
    {
        private bool m_closed;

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
        /// Closes the window unless it is closed already.
        /// </summary>
        public void Dispose()
        {
            if (!m_closed)
            {
                Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            m_closed = true;
            base.OnClosed(e);
        }
    }
}
