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
        /// Deletes Evbevan's folder on the headset, with the screenshots and logcat dumps it holds.
        /// </summary>
        public static void Delete(AdbProcessLauncher pAdbProcess, EvdezaAdbDevice pDevice)
        {
            pAdbProcess.GetNewProcessResponse(pAdbProcess.GetCommandForDevice(pDevice, "shell rm -rf " + pAdbProcess.NormalizePath(AppDirectories.HeadsetDataRoot))).ThrowIfError();
        }
    }
}
