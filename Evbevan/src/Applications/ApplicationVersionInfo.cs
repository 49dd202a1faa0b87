/*
 * Holds one application version offered to a device: its serial, preset type, version, file name
 * and download URL. The constructor sets these once and nothing changes them later. IsValid checks
 * that the entry can be used.
 */
namespace Evbevan.Applications
{
    public class ApplicationVersionInfo
    {
        public string DeviceSerial { get; }
        public ApplicationVersionPresetType PresetType { get; }
        public ApplicationVersion Version { get; }
        public string FileName { get; }
        public string FullDownloadUrl { get; }

        public ApplicationVersionInfo(string pDeviceSerial, ApplicationVersionPresetType pPresetType, ApplicationVersion pVersion, string pFileName, string pFullDownloadUrl)
        {
            DeviceSerial = pDeviceSerial;
            PresetType = pPresetType;
            Version = pVersion;
            FileName = pFileName;
            FullDownloadUrl = pFullDownloadUrl;
        }

        /// <summary>
        /// Returns false if any of the three strings is null, empty or whitespace, or if Version is
        /// not above ApplicationVersion.Zero.
        /// </summary>
        public bool IsValid()
        {
            foreach (var lValue in new string[] { DeviceSerial, FileName, FullDownloadUrl })
            {
                if (string.IsNullOrWhiteSpace(lValue))
                {
                    return false;
                }
            }
            // A version equal to Zero counts as invalid, not just one below it.
            if (Version <= ApplicationVersion.Zero)
            {
                return false;
            }
            return true;
        }
    }
}
