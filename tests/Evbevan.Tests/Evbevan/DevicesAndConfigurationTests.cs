/*
 * Checks how EvdezaAdbDevice derives its type, labels, package name, operational flag and
 * screen-copy crops from the wrapped AdbDevice's serial and state. It also checks that
 * EvbevanConfiguration.Current exposes the test project's configuration values. Every device is
 * built through the Device helper, so only the serial and the state change between cases.
 */
using System.Linq;
using Evdeza.Processes.External.ADB;
using Evdeza.Processes.External.ScreenCopy;
using Evbevan.Configuration;
using Evbevan.Devices;
using Evbevan.Resources;
using Xunit;

namespace Evbevan.Tests.Evbevan
{
    public class DevicesAndConfigurationTests
    {
        /// <summary>
        /// Wraps a bare AdbDevice whose three descriptive fields are null, so the properties under
        /// test can depend only on the serial and the state; the state defaults to Device, the
        /// connected one.
        /// </summary>
        private static EvdezaAdbDevice Device(string pSerial, AdbDeviceState pState = AdbDeviceState.Device)
        {
            return new EvdezaAdbDevice(new AdbDevice(pSerial, pState, null, null, null));
        }

        /// <summary>
        /// Upper- and lower-case Pico serials map alike, and a serial of no known kind, even a
        /// blank one, gives Unknown with an empty package name.
        /// </summary>
        [Theory]
        [InlineData("PA7L10MGF8130085G", EvdezaAdbDeviceType.Pico, Texts.L_DEVICE_TYPE_PICO, "fr.evdeza.pico")]
        [InlineData("pa7l1", EvdezaAdbDeviceType.Pico, Texts.L_DEVICE_TYPE_PICO, "fr.evdeza.pico")]
        [InlineData("1KWPH80Z1B0312", EvdezaAdbDeviceType.OculusGo, Texts.L_DEVICE_TYPE_OCULUS_GO, "com.Evdeza.EvdezaGo")]
        [InlineData("emulator-5554", EvdezaAdbDeviceType.Unknown, Texts.L_DEVICE_TYPE_UNKNOWN, "")]
        [InlineData(" ", EvdezaAdbDeviceType.Unknown, Texts.L_DEVICE_TYPE_UNKNOWN, "")]
        public void EvdezaAdbDevice_TypeLabelAndPackageComeFromTheSerial(string pSerial, EvdezaAdbDeviceType pType, string pLabel, string pPackage)
        {
            EvdezaAdbDevice device = Device(pSerial);

            Assert.Equal(pType, device.Type);
            Assert.Equal(pLabel, device.TypeLabel);
            Assert.Equal(pPackage, device.EvdezaPackageName);
            // With the default Device state, operational follows the type alone: a known headset
            // type is operational and Unknown is not.
            Assert.Equal(pType != EvdezaAdbDeviceType.Unknown, device.IsOperational);
        }

        [Fact]
        public void EvdezaAdbDevice_OnlyAConnectedHeadsetIsOperationalAndStatesHaveLabels()
        {
            // A Pico serial in the Unauthorized state is not operational, so the state counts as
            // well as the type.
            Assert.False(Device("PA1", AdbDeviceState.Unauthorized).IsOperational);
            Assert.Equal(Texts.L_DEVICE_STATE_UNAUTHORIZED, Device("PA1", AdbDeviceState.Unauthorized).StateLabel);
            Assert.Equal(Texts.L_DEVICE_STATE_OFFLINE, Device("PA1", AdbDeviceState.Offline).StateLabel);
            Assert.Equal(Texts.L_DEVICE_STATE_NO_DEVICE, Device("PA1", AdbDeviceState.NoDevice).StateLabel);
            Assert.Equal(Texts.L_DEVICE_STATE_DEVICE, Device("PA1").StateLabel);
            Assert.Equal(Texts.L_DEVICE_STATE_UNKNOWN, Device("PA1", AdbDeviceState.Unknown).StateLabel);
        }

        [Fact]
        public void EvdezaAdbDevice_CropsByType()
        {
            // The two Pico crops share their first two values and differ only in the last two.
            Assert.Equal(new ScreenCopyCrop(1528, 1536, 316, 192), Device("PA1").DefaultScreenCopyCrop);
            Assert.Equal(new ScreenCopyCrop(1528, 1536, 300, 1200), Device("PA1").ConfigurationScreenCopyCrop);
            // An Oculus Go uses one crop for both purposes.
            Assert.Equal(Device("1K1").DefaultScreenCopyCrop, Device("1K1").ConfigurationScreenCopyCrop);
            // Two crops built on separate calls collapse to one under Distinct, so ScreenCopyCrop
            // compares and hashes by value.
            Assert.Single(new[] { Device("PA1").DefaultScreenCopyCrop, Device("PA1").DefaultScreenCopyCrop }.Distinct());
            // Unknown devices get no crop at all rather than a default one.
            Assert.Null(Device("X1").DefaultScreenCopyCrop);
            Assert.Null(Device("X1").ConfigurationScreenCopyCrop);
        }

        [Fact]
        public void EvbevanConfiguration_ReadsAppConfigWithDefaultsAndBounds()
        {
            // The expected values below are what the test project's configuration yields, defaults
            // included.
            EvbevanConfiguration configuration = EvbevanConfiguration.Current;

            Assert.True(configuration.AllowAdvancedControls);
            Assert.True(configuration.AllowEvdezaInternalControls);
            Assert.False(configuration.NoLogs);
            Assert.False(configuration.AllowBetaUpdate);
            Assert.Equal(1000, configuration.RefreshDevicesInterval);
            Assert.Equal(20000, configuration.RefreshDeviceDataInterval);
            Assert.Equal(30, configuration.ScreenCopyConfiguration.FpsPico);
            Assert.Equal(15, configuration.ScreenCopyConfiguration.FpsOculusGo);
            Assert.Equal(2000, configuration.ScreenCopyConfiguration.MaxSize);
            Assert.Equal(1, configuration.ScreenCopyConfiguration.BitRate);
            Assert.Equal("OMX.qcom.video.encoder.avc", configuration.ScreenCopyConfiguration.Encoder);
            // A second read returns the same instance, so the configuration is loaded once and
            // then reused.
            Assert.Same(configuration, EvbevanConfiguration.Current);
        }
    }
}
