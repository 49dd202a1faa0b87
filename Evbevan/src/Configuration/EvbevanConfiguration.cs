/*
 * Loads the program settings from appSettings once and exposes them as read-only values. Current
 * builds the instance on first access through ReadFromAppConfig and keeps it in a static field, so
 * every later read returns that same object. ReadBool and ReadInt both go through ReadString,
 * which turns a missing or unreadable key into an empty string. Each setting therefore falls back
 * to its default, and ReadInt also clamps the value into its allowed range.
 */
using System;
using System.Configuration;

namespace Evbevan.Configuration
{
    public class EvbevanConfiguration
    {
        #region Static Methods

        private static EvbevanConfiguration s_Current;
        /// <summary>
        /// Built on first access and cached in s_Current. Edits made to the config file after that
        /// point are not seen, because the cached object is returned instead.
        /// </summary>
        public static EvbevanConfiguration Current
        {
            get => s_Current ?? (s_Current = ReadFromAppConfig());
        }

        private static EvbevanConfiguration ReadFromAppConfig()
        {
            // Each int is clamped after it is parsed. For example, refreshdevicedatainterval set
            // to 3000 yields 5000, and an unset or non-numeric value yields 20000. Likewise,
            // screencopymaxsize set to 4096 yields 2048, and screencopyfpspico set to 0 yields 1.
            return new EvbevanConfiguration(
                ReadBool("allowadvancedcontrols", false),
                ReadBool("allowevdezainternalcontrols", false),
                ReadBool("nologs", false),
                ReadBool("allowbetaupdate", false),
                ReadInt("refreshdevicesinterval", 2500, 1000),
                ReadInt("refreshdevicedatainterval", 20000, 5000),
                new EvbevanScreenCopyConfiguration(
                    ReadInt("screencopyfpspico", 15 , 1, 30),
                    ReadInt("screencopyfpsgo", 15, 1, 30),
                    ReadInt("screencopymaxsize", 1024, 128, 2048),
                    ReadInt("screencopybitrate", 4, 1, 16),
                    ReadString("screencopyencoder"))
            );
        }

        private static string ReadString(string pAppSettingsName) 
        {
            try
            {
                // A null key is replaced by the empty string before the lookup, and the value is
                // trimmed. A missing key or any exception while reading gives the empty string, so
                // callers never receive null.
                return ConfigurationManager.AppSettings[pAppSettingsName ?? string.Empty]?.Trim() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static bool ReadBool(string pAppSettingsName, bool pDefaultValue)
        {
            // Matching is case-insensitive through ToLower, so "TRUE" or "1" gives true and
            // "False" or "0" gives false. An empty value or anything else, such as "yes", returns
            // pDefaultValue.
            switch (ReadString(pAppSettingsName)?.ToLower())
            {
                case "true":
                case "1":
                    return true;
                case "false":
                case "0":
                    return false;
                default:
                    return pDefaultValue;
            }
        }

        private static int ReadInt(string pAppSettingsName, int pDefaultValue, 
            int pMinValue = int.MinValue, int pMaxValue = int.MaxValue)
        {
            // The default is used when parsing fails and is then clamped like a parsed value. The
            // result therefore always lies within pMinValue..pMaxValue, and an omitted bound
            // leaves that side open.
            int value = int.TryParse(ReadString(pAppSettingsName), out int res) ? res : pDefaultValue;
            if (value < pMinValue)
            {
                return pMinValue;
            }
            if (value > pMaxValue)
            {
                return pMaxValue;
            }
            return value;
        }

        #endregion

        #region Properties

        public bool AllowAdvancedControls { get; }
        public bool AllowEvdezaInternalControls { get; }
        public bool NoLogs { get; }
        public bool AllowBetaUpdate { get; }
        public int RefreshDevicesInterval { get; }
        public int RefreshDeviceDataInterval { get; }
        public EvbevanScreenCopyConfiguration ScreenCopyConfiguration { get; }

        #endregion

        #region Constructor

        public EvbevanConfiguration(bool pAllowAdvancedControls, bool pAllowEvdezaInternalControls, 
            bool pNoLogs, bool pAllowBetaUpdate, int pRefreshDevicesInterval, 
            int pRefreshDeviceDataInterval, EvbevanScreenCopyConfiguration pScreenCopyConfiguration)
        {
            AllowAdvancedControls = pAllowAdvancedControls;
            AllowEvdezaInternalControls = pAllowEvdezaInternalControls;
            NoLogs = pNoLogs;
            AllowBetaUpdate = pAllowBetaUpdate;
            RefreshDevicesInterval = pRefreshDevicesInterval;
            RefreshDeviceDataInterval = pRefreshDeviceDataInterval;
            ScreenCopyConfiguration = pScreenCopyConfiguration;
        }

        #endregion
    }

    /// <summary>
    /// Holds the screen copy settings as ReadFromAppConfig produces them: a frame rate for each
    /// device type, a size and bit rate that are already clamped, and an encoder name that is empty
    /// when the key is unset.
    /// </summary>
    public class EvbevanScreenCopyConfiguration
    {
        #region Properties

        public int FpsPico { get; }
        public int FpsOculusGo { get; }
        public int MaxSize { get; }
        public int BitRate { get; }
        public string Encoder { get; }

        #endregion

        #region Constructor

        public EvbevanScreenCopyConfiguration(int pFpsPico, int pFpsOculusGo, int pMaxSize, int pBitRate, string pEncoder)
        {
            FpsPico = pFpsPico;
            FpsOculusGo = pFpsOculusGo;
            MaxSize = pMaxSize;
            BitRate = pBitRate;
            Encoder = pEncoder;
        }

        #endregion
    }
}
