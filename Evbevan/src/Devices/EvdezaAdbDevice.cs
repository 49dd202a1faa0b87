/*
 * Extends an ADB device with app-specific facts derived from its serial and its ADB state. Type is
 * inferred from the serial prefix, and the label, package name and both screen copy crops are each
 * chosen from Type. A device with an unrecognised serial therefore gets the unknown label, an
 * empty package name and null crops. IsOperational requires both a known Type and the Device
 * state.
 */
using Evdeza.Processes.External.ADB;
using Evdeza.Processes.External.ScreenCopy;
using Evbevan.Resources;

namespace Evbevan.Devices
{
    public class EvdezaAdbDevice : AdbDevice
    {
        #region Constants

        private const string APP_NAME_PICO = "fr.evdeza.pico";

        private const string APP_NAME_OCULUS_GO = "com.Evdeza.EvdezaGo";

        private const string APP_NAME_OCULUS_GO_DEBUG = "com.Evdeza.EvdezaGoDebug";

        private const string APP_NAME_REAGIR = "fr.evdeza.reagir";

        /// <summary>
        /// Lists all four package names, including the debug name and the fourth one, which
        /// EvdezaPackageName never returns.
        /// </summary>
        public static string[] EvdezaApplicationNames { get; } = new string[] {
            APP_NAME_PICO,
            APP_NAME_OCULUS_GO,
            APP_NAME_OCULUS_GO_DEBUG,
            APP_NAME_REAGIR,
        };

        #endregion

        #region Properties

        /// <summary>
        /// Gets the device type.
        /// </summary>
        public EvdezaAdbDeviceType Type
        {
            get
            {
                // The prefix comparison is case-insensitive through ToUpper: a serial such as
                // "pa1234" gives Pico, and one starting with "1k" gives OculusGo. A null or blank
                // serial, or any other prefix, gives Unknown.
                if (!string.IsNullOrWhiteSpace(Serial))
                {
                    if (Serial.ToUpper().StartsWith("PA"))
                    {
                        return EvdezaAdbDeviceType.Pico;
                    }
                    if (Serial.ToUpper().StartsWith("1K"))
                    {
                        return EvdezaAdbDeviceType.OculusGo;
                    }
                }
                return EvdezaAdbDeviceType.Unknown;
            }
        }

        /// <summary>
        /// Gets the device type label.
        /// </summary>
        public string TypeLabel
        {
            get
            {
                // Falls back to the unknown type text for any value other than Pico or OculusGo.
                switch (Type)
                {
                    case EvdezaAdbDeviceType.Pico: return Texts.L_DEVICE_TYPE_PICO;
                    case EvdezaAdbDeviceType.OculusGo: return Texts.L_DEVICE_TYPE_OCULUS_GO;
                    default: return Texts.L_DEVICE_TYPE_UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Checks if the device is operational.
        /// </summary>
        public bool IsOperational => Type != EvdezaAdbDeviceType.Unknown && State == AdbDeviceState.Device;

        /// <summary>
        /// Gets the state label.
        /// </summary>
        public string StateLabel
        {
            get
            {
                // Any state outside the four listed maps to the unknown state text.
                switch (State)
                {
                    case AdbDeviceState.Device: return Texts.L_DEVICE_STATE_DEVICE;
                    case AdbDeviceState.NoDevice: return Texts.L_DEVICE_STATE_NO_DEVICE;
                    case AdbDeviceState.Offline: return Texts.L_DEVICE_STATE_OFFLINE;
                    case AdbDeviceState.Unauthorized: return Texts.L_DEVICE_STATE_UNAUTHORIZED;
                    default: return Texts.L_DEVICE_STATE_UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Gets the evdeza package name.
        /// </summary>
        public string EvdezaPackageName
        {
            get
            {
                // Returns the empty string for Unknown devices. Callers that look up or check a
                // package with this name receive that empty value as the name.
                switch (Type)
                {
                    case EvdezaAdbDeviceType.Pico: return APP_NAME_PICO;
                    case EvdezaAdbDeviceType.OculusGo: return APP_NAME_OCULUS_GO;
                    default: return string.Empty;
                }
            }
        }

        public ScreenCopyCrop DefaultScreenCopyCrop
        {
            get
            {
                // A new crop instance is created on every read, so callers do not share one
                // object. Unknown devices get null.
                switch (Type)
                {
                    case EvdezaAdbDeviceType.Pico: return new ScreenCopyCrop(1528, 1536, 316, 192);
                    case EvdezaAdbDeviceType.OculusGo: return new ScreenCopyCrop(1080, 720, 1400, 350);
                    default: return null;
                }
            }
        }

        public ScreenCopyCrop ConfigurationScreenCopyCrop
        {
            get
            {
                switch (Type)
                {
                    // Pico uses a different crop for the configuration screen than for normal
                    // sharing, while OculusGo reuses its default crop.
                    case EvdezaAdbDeviceType.Pico: return new ScreenCopyCrop(1528, 1536, 300, 1200);
                    case EvdezaAdbDeviceType.OculusGo: return DefaultScreenCopyCrop;
                    default: return null;
                }
            }
        }

        #endregion

        #region Open Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pAdbDevice">The ADB device to build from.</param>
        public EvdezaAdbDevice(AdbDevice pAdbDevice) : base(pAdbDevice)
        {
        }

        #endregion
    }
}
