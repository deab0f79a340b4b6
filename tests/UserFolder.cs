using System;
using System.IO;
using Telbeno.Lmo.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telbeno.Lmo.Dialogs.Tests
{
    /// <summary>
    /// A user folder of the test's own, made from the files that ship with the library, that the
    /// settings point at.
    /// </summary>
    internal static class UserFolder
    {
        public static string Create()
        {
            string folder = Path.Combine(Path.GetTempPath(), "telbeno-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserFolder")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            TelbenoConfiguration.TelbenoConfigurationInstance.SetSingleValue("TelbenoUserFolderPath", folder);
            return folder + Path.DirectorySeparatorChar;
        }
    }
}
