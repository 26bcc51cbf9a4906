using System;
using System.IO;

namespace GaldaVio.Common
{
    /// <summary>
    /// Folders of the user that the programs save exports and downloads to.
    /// </summary>
    public enum KnownFolder
    {
        Documents,
        Downloads,
        GaldaVioUpdates,
    }

    /// <summary>
    /// Finds the path of a known folder of the current user.
    /// </summary>
    public static class KnownFolders
    {
        /// <summary>
        /// Returns the folder's path; with verify set, the folder is created when it is missing.
        /// </summary>
        public static string GetPath(KnownFolder folder, bool verify = true)
        {
            string path;
            switch (folder)
            {
                case KnownFolder.Downloads:
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                    break;
                case KnownFolder.GaldaVioUpdates:
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GaldaVio", "Updates");
                    break;
                default:
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    break;
            }

            if (verify && !Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }
    }
}
