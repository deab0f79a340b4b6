namespace Telbeno.Lmo.Dialogs.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// The images of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager s_resourceManager = new ResourceManager("Telbeno.Lmo.Dialogs.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// The spinner of the progress dialog.
        /// </summary>
        internal static Bitmap wait
        {
            get { return (Bitmap)s_resourceManager.GetObject("wait"); }
        }
    }
}
