/*
 * Runs ScreenCopyProcessLauncher against StubTestBase's Pico and Go and reads the first line each
 * started process prints, which echoes the options it received. It checks that each option given
 * to StartShareScreen is passed and unset ones are left out. It also checks that
 * KillRemainingProcesses ends tracked processes, and that a process ends with a
 * device-disconnected error when its headset reboots or is unknown. Dispose kills any process
 * still running before the base cleanup.
 */
using System.Diagnostics;
using Evdeza.Processes.External.ADB;
using Evdeza.Processes.External.ScreenCopy;
using Xunit;

namespace Evbevan.Tests.ProcessesExternal
{
    public class ScreenCopyProcessLauncherTests : StubTestBase
    {
        private readonly ScreenCopyProcessLauncher m_ScreenCopy = new ScreenCopyProcessLauncher();

        [Fact]
        public void StartShareScreen_PassesEveryOptionAndIsKilledByKillRemainingProcesses()
        {
            // The quoted title survives intact, the crop is printed as its four values joined by
            // colons, and a bit rate of 8 is printed as 8M.
            Process process = m_ScreenCopy.StartShareScreen(Pico, "Evbevan - \"Pico\"", new ScreenCopyCrop(1528, 1536, 316, 192), 1024, 8, 15, "OMX.google.h264.encoder", true, true);

            Assert.Equal($"Mirroring {PICO_SERIAL}: stay-awake, title=Evbevan - \"Pico\", crop=1528:1536:316:192, max-size=1024, bit-rate=8M, max-fps=15, borderless, fullscreen, encoder=OMX.google.h264.encoder", process.StandardOutput.ReadLine());
            Assert.Single(m_ScreenCopy.LaunchedProcesses);
            m_ScreenCopy.KillRemainingProcesses();
            Assert.True(process.WaitForExit(5000));
            Assert.Empty(m_ScreenCopy.LaunchedProcesses);
        }

        [Fact]
        public void StartShareScreen_LeavesUnsetOptionsOut()
        {
            Process process = m_ScreenCopy.StartShareScreen(Go);

            Assert.Equal($"Mirroring {GO_SERIAL}: stay-awake", process.StandardOutput.ReadLine());
            m_ScreenCopy.KillRemainingProcesses();
        }

        [Fact]
        public void StartShareScreen_EndsWithDeviceDisconnectedWhenTheHeadsetLeaves()
        {
            Process process = m_ScreenCopy.StartShareScreen(Go);
            // Reading the first line confirms that mirroring started before the reboot.
            process.StandardOutput.ReadLine();

            m_Adb.RebootDevice(Go);

            Assert.True(process.WaitForExit(5000));
            Assert.True(m_ScreenCopy.GetProcessResponse(process).ErrorContains("Device disconnected", true));
            // An unknown serial fails the same way; here the text is matched without regard to
            // case.
            Assert.True(m_ScreenCopy.GetProcessResponse(m_ScreenCopy.StartShareScreen(new AdbDevice("UNPLUGGED", AdbDeviceState.Device, null, null, null))).ErrorContains("device disconnected", true));
        }

        public override void Dispose()
        {
            m_ScreenCopy.KillRemainingProcesses();
            base.Dispose();
        }
    }
}
