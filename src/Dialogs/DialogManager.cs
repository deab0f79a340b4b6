/*
 * Shows at most one progress Dialog at a time across all managers, using a static flag. A
 * constructor shows a dialog only when the flag is clear; otherwise RunningDialog stays null and
 * the manager does nothing. The five-argument constructor also starts a five-second
 * DispatcherTimer that makes the dialog's button visible once. ClearDialog clears the flag, closes
 * the dialog, disposes its spinner and stops the timer. The flag is cleared only by ClearDialog,
 * so until then every later constructor skips its dialog.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using Telbeno.Lmo.Logger;

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// DialogManager.
    /// </summary>
    public class DialogManager : IDisposable
    {
        /// <summary>
        /// Null when another dialog was already open at construction time or when the empty
        /// constructor was used.
        /// </summary>
        public Dialog RunningDialog { get; private set; }

        /// <summary>
        /// Static, so it is shared by all managers. Constructors set it and only ClearDialog clears
        /// it.
        /// </summary>
        private static bool IsDialogOpen;

        /// <summary>
        /// This is use when you will not close the dialog securely, call ClearDialog method.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Shows nothing; ClearDialog is a no-op on such an instance because RunningDialog stays
        /// null.
        /// </summary>
        public DialogManager() { }

        public DialogManager(string progressHeader, string progressMessage, bool topmost, string buttonContent)
        {
            try
            {
                if (!IsDialogOpen)
                {
                    IsDialogOpen = true;
                    // Uses the parameterless Dialog constructor, so closing the window does not
                    // cancel any background worker.
                    this.RunningDialog = new Dialog(); 
                    this.RunningDialog.ProgressHeader = progressHeader;
                    this.RunningDialog.ProgressMessage = progressMessage;
                    this.RunningDialog.Topmost = topmost;
                    this.RunningDialog.ButtonContent = buttonContent;
                    // Lets the WPF window receive keyboard input when it is shown from a Windows
                    // Forms message loop.
                    ElementHost.EnableModelessKeyboardInterop(RunningDialog);
                    this.RunningDialog.Show();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike the four-argument overload, this one sets the initial button visibility, skips
        /// keyboard interop and starts the reveal timer.
        /// </summary>
        public DialogManager(string progressHeader, string progressMessage, bool topmost, string buttonContent, bool buttonVisibility)
        {
            try
            {
                if (!IsDialogOpen)
                {
                    IsDialogOpen = true;
                    this.RunningDialog = new Dialog();
                    this.RunningDialog.ProgressHeader = progressHeader;
                    this.RunningDialog.ProgressMessage = progressMessage;
                    this.RunningDialog.Topmost = topmost;
                    this.RunningDialog.ButtonContent = buttonContent;
                    this.RunningDialog.ButtonVisibility = buttonVisibility;
                    this.RunningDialog.Show();
                    this.StartTimer();
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        private void StartTimer()
        {
            try
            {
                // A DispatcherTimer ticks on the dispatcher of the thread that created it, here
                // the one building the dialog.
                timer = new DispatcherTimer();
                timer.Tick += new EventHandler(timer_Tick);
                timer.Interval = new TimeSpan(0, 0, 5);
                timer.Start();
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // When the flag is already clear, the timer is not stopped here and keeps ticking
                // every five seconds.
                if (IsDialogOpen)
                {
                    // The dialog stays open, so the flag stays set until ClearDialog closes it.
                    // Marshals the change onto the dialog's UI thread.
                    this.RunningDialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                        (Action)(() =>
                        {
                            try
                            {
                                this.RunningDialog.ButtonVisibility = true;
                            }
                            catch (Exception)
                            {

                                throw;
                            }
                        }));
                    // Stopped after the first reveal, so the button is made visible only once.
                    timer.Stop();
                }
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        /// <summary>
        /// Closes and disposes the dialog of this manager, if it showed one, and stops its timer,
        /// so that the timer can't touch the dialog of another manager later.
        /// </summary>
        public void ClearDialog()
        {
            try
            {
                if (IsDialogOpen && this.RunningDialog != null)
                {
                    // Cleared before closing, so a new manager can show a dialog as soon as this
                    // one is gone.
                    IsDialogOpen = false;
                    this.RunningDialog.Close();
                    // Disposes only the spinner picture box; the window itself was closed on the
                    // line above.
                    this.Dispose();
                    if (timer != null)
                    {
                        timer.Stop();
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// When RunningDialog is null, the inner call throws, and the exception is logged rather
        /// than raised.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                this.RunningDialog.spinningPictureBox.Dispose();
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }
        }
    }
}
