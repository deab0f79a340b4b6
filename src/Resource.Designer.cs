namespace Telbeno.Lmo.Dialogs
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// The images of Resource.resx.
    /// </summary>
    internal static class Resource
    {
        private static readonly ResourceManager s_resourceManager = new ResourceManager("Telbeno.Lmo.Dialogs.Resource", typeof(Resource).Assembly);

        /// <summary>
        /// The spinner shown while the preferences are saved.
        /// </summary>
        internal static Bitmap PrefrencesWait
        {
            get { return (Bitmap)s_resourceManager.GetObject("PrefrencesWait"); }
        }
    }
}
