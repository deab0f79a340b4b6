/*
 * Shows a WPF progress window with a header, a message, an optional button and a hosted spinning
 * picture box. Callers can attach a BackgroundWorker; the button hides the window and requests
 * cancellation. With the four-argument constructor, closing the window also requests cancellation.
 * The two constructors load different spinner images, and only the four-argument one subscribes to
 * Closed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Telbeno.Lmo.Dialogs.Properties;
using Telbeno.Lmo.Logger;

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// Interaction logic for Dialog.xaml
    /// </summary>
    public partial class Dialog : Window
    {
        /// <summary>
        /// Backing field for BackgroundWorker; it is used here only to request cancellation.
        /// </summary>
        private BackgroundWorker _backgroundWorker;
        public string ProgressHeader
        {
            get
            {
                return this.txtHeader.Text;
            }
            set
            {
                this.txtHeader.Text = value;
            }
        }

        public string ProgressMessage
        {
            get
            {
                return this.txtMessage.Text;
            }
            set
            {
                this.txtMessage.Text = value;
            }
        }

        public string ButtonContent
        {
            get
            {
                return this.btnClose.Content.ToString();
            }
            set
            {
                this.btnClose.Content = value;
            }
        }

        /// <summary>
        /// false maps to Hidden, which keeps the button's layout space; Collapsed also reads back
        /// as false.
        /// </summary>
        public bool ButtonVisibility
        {
            get 
            {
                if (this.btnClose.Visibility == Visibility.Visible)
                {
                    return true;
                }  

                return false;
            }
            set
            {
                if (value)
                {
                    this.btnClose.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnClose.Visibility = Visibility.Hidden;
                }
            }
        }

        public BackgroundWorker BackgroundWorker
        {
            get { return _backgroundWorker; }
            set { _backgroundWorker = value; }
        }
        /// <summary>
        /// Uses the wait image and does not subscribe to Closed, so closing this instance cancels
        /// nothing.
        /// </summary>
        public Dialog()
        {
            try
            {
                InitializeComponent();
                this.spinningPictureBox.Image = (System.Drawing.Image)Properties.Resources.wait;
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        /// <summary>
        /// Every argument is applied after InitializeComponent, because the setters write straight
        /// into the XAML controls.
        /// </summary>
        public Dialog(string progressHeader, string progressMessage, bool topmost, string buttonContent)
        { 
            try
            {
                InitializeComponent();

                this.spinningPictureBox.Image = Dialogs.Resource.PrefrencesWait;
                this.ProgressHeader = progressHeader;
                this.ProgressMessage = progressMessage;
                this.Topmost = topmost;
                this.ButtonContent = buttonContent;

                this.Closed += new EventHandler(Dialog_Closed);
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Repaints the hosted spinner once the window is shown, so its image appears
                // without waiting for another paint.
                this.spinningPictureBox.Refresh();
                this.UpdateLayout();
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no worker, or one that does not support cancellation, the click does
                // nothing and the window stays visible.
                if (this.BackgroundWorker != null && this.BackgroundWorker.WorkerSupportsCancellation)
                {
                    // Hide leaves the window object open, so its Closed handler does not run here;
                    // CancelAsync only sets CancellationPending, which the worker has to check.
                    this.Hide();
                    this.BackgroundWorker.CancelAsync();
                }
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        /// <summary>
        /// Runs only for instances built with the four-argument constructor.
        /// </summary>
        void Dialog_Closed(object sender, EventArgs e)
        {
            try
            {
                if (this.BackgroundWorker != null && this.BackgroundWorker.WorkerSupportsCancellation)
                {
                    this.BackgroundWorker.CancelAsync();
                }
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        /// <summary>
        /// On instances built with the four-argument constructor, this also triggers Dialog_Closed
        /// and its cancellation request.
        /// </summary>
        public void CloseDialog()
        {
            this.Close();
        }
    }
}
