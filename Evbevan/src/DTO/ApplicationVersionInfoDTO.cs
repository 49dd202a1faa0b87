using System;
using Evbevan.Applications;

namespace Evbevan.DTO
{
    /// <summary>
    /// The server's JSON for the latest company app of a headset.
    /// </summary>
    public class ApplicationVersionInfoDTO
    {
        public string deviceSerial;
        public string presetType;
        public string version;
        public string fileName;
        public string fullDownloadUrl;

        /// <summary>
        /// Converts to an <see cref="ApplicationVersionInfo"/>; an unknown preset type reads as Unknown.
        /// </summary>
        public ApplicationVersionInfo ToApplicationVersionInfo()
        {
            ApplicationVersionPresetType lPresetType = Enum.TryParse(presetType, true, out ApplicationVersionPresetType lParsed) && Enum.IsDefined(lParsed)
                ? lParsed
                : ApplicationVersionPresetType.Unknown;
            return new ApplicationVersionInfo(deviceSerial, lPresetType, ApplicationVersion.Parse(version), fileName, fullDownloadUrl);
        }
    }
}
