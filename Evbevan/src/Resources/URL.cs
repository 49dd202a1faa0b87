using System.Configuration;

namespace Evbevan.Resources
{
    /// <summary>
    /// The addresses on the company's server, under the root that App.config gives (serverroot).
    /// </summary>
    public static class URL
    {
        private static string ServerRoot => (ConfigurationManager.AppSettings["serverroot"] ?? string.Empty).Trim().TrimEnd('/');

        /// <summary>Multipart POST of a file (fields filename and uploadinput); the reply holds 1ok.</summary>
        public static string UPLOAD_DATA => ServerRoot + "/upload";

        /// <summary>JSON of the latest company app for the headset ({0}: serial).</summary>
        public static string LAST_VERSION_INFO_FORMAT => ServerRoot + "/applications/latest?serial={0}";

        /// <summary>Multipart POST sent when Evbevan opens.</summary>
        public static string NOTIFY_EVBEVAN_OPENING => ServerRoot + "/telemetry/opening";

        /// <summary>POST sent after an update ({0}: serial, {1}: new version, {2}: sender).</summary>
        public static string NOTIFY_DEVICE_UPDATE_FORMAT => ServerRoot + "/telemetry/deviceupdate?serial={0}&version={1}&from={2}";

        /// <summary>JSON of Evbevan's version history and updater.</summary>
        public static string EVBEVAN_UPDATE_INFO => ServerRoot + "/evbevan/update";
    }
}
