using System;
using System.Linq;
using Evbevan.Update;

namespace Evbevan.DTO
{
    /// <summary>
    /// The server's JSON for Evbevan's version history and updater.
    /// </summary>
    public class EvbevanUpdateInfoDTO
    {
        public class VersionDTO
        {
            public string version;
            public bool isBetaVersion;
            public bool isMandatory;
            public string updateArchiveUrl;
            public string applicationFileName;
        }

        public VersionDTO[] versionHistory;
        public string updaterArchiveUrl;
        public string updaterApplicationFileName;

        /// <summary>
        /// Converts to an <see cref="EvbevanUpdateInfo"/>; each version is a System.Version string.
        /// </summary>
        public EvbevanUpdateInfo ToUpdateInfo()
        {
            return new EvbevanUpdateInfo(
                (versionHistory ?? new VersionDTO[0]).Select(x => new EvbevanUpdateVersionInfo(Version.Parse(x.version), x.isBetaVersion, x.isMandatory, x.updateArchiveUrl, x.applicationFileName)).ToArray(),
                updaterArchiveUrl, updaterApplicationFileName);
        }
    }
}
