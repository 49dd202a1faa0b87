using System;
using System.IO;
using Evbevan.Devices;

namespace Evbevan.Directories
{
    /// <summary>
    /// The program's local folders, under its own folder, and its folders on the headsets.
    /// </summary>
    public static class AppDirectories
    {
        #region Local

        /// <summary>
        /// Gets the program's folder.
        /// </summary>
        public static string GetApplicationDirectory()
        {
            return AppContext.BaseDirectory;
        }

        /// <summary>
        /// Gets the folder of the Log_* and Crash_* files.
        /// </summary>
        public static string EvbevanLogsRoot => Path.Combine(GetApplicationDirectory(), "Logs");

        public static string TempDownloadsRoot => Path.Combine(GetApplicationDirectory(), "Temp", "Downloads");

        public static string TempUpdaterRoot => Path.Combine(GetApplicationDirectory(), "Temp", "Updater");

        public static string TempHeadsetsDataRoot => Path.Combine(GetApplicationDirectory(), "Temp", "Headsets");

        /// <summary>
        /// Gets the local screenshots folder of a headset (not created here).
        /// </summary>
        public static string GetScreenshotsDirectoryForDevice(EvdezaAdbDevice pDevice)
        {
            return Path.Combine(TempHeadsetsDataRoot, pDevice.Serial, "Screenshots");
        }

        /// <summary>
        /// Gets the local folder of a headset's temporary files (not created here).
        /// </summary>
        public static string GetTempFilesDirectoryForDevice(EvdezaAdbDevice pDevice)
        {
            return Path.Combine(TempHeadsetsDataRoot, pDevice.Serial, "Temp");
        }

        #endregion

        #region Headset

        /// <summary>
        /// Gets Evbevan's own folder on the headset's sdcard.
        /// </summary>
        public static string HeadsetDataRoot => "sdcard/Evbevan";

        public static string HeadsetScreenshotsDirectory => Path.Combine(HeadsetDataRoot, "Screenshots");

        /// <summary>
        /// Gets the company app's data folder on the headset (it holds files/...).
        /// </summary>
        public static string GetHeadsetEvdezaAppDirectory(EvdezaAdbDevice pDevice)
        {
            return Path.Combine("sdcard", "Android", "data", pDevice.EvdezaPackageName);
        }

        #endregion

        #region Methods

        public static void CreateIfNecessary(string pDirectoryPath)
        {
            if (!Directory.Exists(pDirectoryPath))
            {
                Directory.CreateDirectory(pDirectoryPath);
            }
        }

        /// <summary>
        /// Deletes a folder and all it holds; a missing folder is no error.
        /// </summary>
        public static void DeleteDirectory(string pDirectoryPath)
        {
            if (Directory.Exists(pDirectoryPath))
            {
                Directory.Delete(pDirectoryPath, true);
            }
        }

        #endregion
    }
}
