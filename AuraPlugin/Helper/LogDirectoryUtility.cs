/*
 * Resolves Windows known-folder paths through shell32 and decides which log directory to use.
 * CheckAccessOrDefault tests an existing directory with IsThisDirectoryWritable. It falls back to
 * the caller's default path when that test fails or when creating the directory throws. It reports
 * only whether the fallback was taken, so the caller must switch to its own default path when it
 * gets true.
 */
using System;
using System.Runtime.InteropServices;
namespace AuraPlugin.Helper
{
    public static class LogDirectoryUtility
    {
        #region public API for accessing the protected Win32's functionality
        /// <summary>
        /// PreserveSig false turns a failing HRESULT into an exception and makes the trailing out
        /// pointer the string return value. Flags 0 and a zero token ask for the calling user's
        /// folder.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Unicode, ExactSpelling =true, PreserveSig = false)]
        private static extern string SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)]
            Guid rfid,
            uint dwFlags,
            int hToken = 0);

        public static string GetDownloadDirPath()
        {
            Guid locationGuid = new Guid("374DE290-123F-4565-9164-39C4925E467B");
            return SHGetKnownFolderPath(locationGuid, 0);
        }

        public static string GetAppDataRoamingDirPath()
        {
            Guid locationGuid = new Guid("{3EB685DB-65F9-4CF6-A03A-E3EF65729F3D}");
            return SHGetKnownFolderPath(locationGuid, 0);
        }
        #endregion


        #region Private helper methods, for doing host specific directory operations
        private static bool IsThisDirectoryWritable(string dirPath)
        {
            try
            {
                // Creating a randomly named file with DeleteOnClose proves that the directory can
                // be written to, and disposing the stream removes the file again. Any exception,
                // such as denied access or a vanished folder, becomes false.
                using (System.IO.File.Create(System.IO.Path.Combine(dirPath, System.IO.Path.GetRandomFileName()), 1, System.IO.FileOptions.DeleteOnClose))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Check if 'Directory' exists at given path and then check if its a valid 'log' directory.
        /// If not, use the default 'log' directory; returns true when it is used.
        /// </summary>
        /// <param name="dirPath">Directory path from Avaya Client</param>
        /// <param name="defaultPath">Default 'log' directory, called by caller.</param>
        public static bool CheckAccessOrDefault(string dirPath, string defaultPath)
        {
            bool returnDefaultPath = false;
            if (System.IO.Directory.Exists(dirPath))
            {
                bool isWritable = IsThisDirectoryWritable(dirPath);
                if (!isWritable)
                {
                    dirPath = defaultPath;
                    returnDefaultPath = true;
                }
            }

            // An existing directory ends the loop at once, and a missing one is created. If
            // creating dirPath throws, the filter swaps in defaultPath and loops once more. If
            // defaultPath itself can't be created, the filter is false and the exception reaches
            // the caller. A directory created here, or an existing defaultPath, is never tested
            // for writability.
            while (true)
            {
                if (System.IO.Directory.Exists(dirPath))
                {
                    break;
                }
                try
                {
                    System.IO.Directory.CreateDirectory(dirPath);
                }
                catch (Exception ) when (dirPath != defaultPath)
                {
                    dirPath = defaultPath;
                    returnDefaultPath = true;
                    continue;
                }
                break;
            }
            return returnDefaultPath;
        }
        #endregion
    }
}
