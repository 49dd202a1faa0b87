using Evdeza.Processes.External.ADB;
using Evbevan.Devices;

namespace Evbevan.Directories
{
    /// <summary>
    /// Evbevan's own data on a headset.
    /// </summary>
    public static class EvbevanData
    {
        /// <summary>
        /// Deletes Evbevan's whole folder on the headset (AppDirectories.HeadsetDataRoot) and all it holds:
        /// screenshots, logcat dumps, logs and the archived app sessions.
        /// </summary>
        public static void Delete(AdbProcessLauncher pAdbProcess, EvdezaAdbDevice pDevice)
        {
            pAdbProcess.GetNewProcessResponse(pAdbProcess.GetCommandForDevice(pDevice, "shell rm -rf " + pAdbProcess.NormalizePath(AppDirectories.HeadsetDataRoot))).ThrowIfError();
        }
    }
}
