using System;
using System.Windows.Forms;
using Telbeno.Lmo.Common;

namespace Telbeno.Lmo.Dialogs.Example
{
    /// <summary>
    /// Opens the help dialog as the add-in does, with a user folder whose version data reports a
    /// newer version.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            using (HelpForm helpForm = new HelpForm { OfficeAppType = OfficeAppType.Word })
            {
                helpForm.InitHelpForm();
                helpForm.ShowDialog();
            }
        }
    }
}
