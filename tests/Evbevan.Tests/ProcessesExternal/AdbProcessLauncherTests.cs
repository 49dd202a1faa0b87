/*
 * Drives AdbProcessLauncher, through StubTestBase's m_Adb, against the Go and Pico headsets. It
 * covers device listing, file transfer, directory creation, battery and MAC queries, package
 * queries, install and uninstall, screenshots, logcat dumps and streams, and power commands.
 * Failed commands come back as ProcessResponse errors rather than exceptions. The tests check the
 * results through the launcher, and also directly through a headset's files with OnHeadset or its
 * recorded state with HeadsetState. Dispose removes this instance's local directory after the base
 * cleanup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Evdeza.Processes.External;
using Evdeza.Processes.External.ADB;
using Xunit;

namespace Evbevan.Tests.ProcessesExternal
{
    public class AdbProcessLauncherTests : StubTestBase
    {
        private readonly string m_LocalDirectory = Path.Combine(Path.GetTempPath(), "evbevan-local-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void GetConnectedDevices_ListsEveryHeadsetWithItsProductModelAndName()
        {
            AdbDevice[] devices = m_Adb.GetConnectedDevices();

            // The Go is listed before the Pico, and the Pico's entry carries its product, model
            // and name fields.
            Assert.Equal(new[] { GO_SERIAL, PICO_SERIAL }, devices.Select(x => x.Serial));
            Assert.Equal(new AdbDevice(PICO_SERIAL, AdbDeviceState.Device, "Pico G2 4K", "Pico G2 4K", "PicoG2"), devices[1]);
            // Records parsed on another call hash alike, so a set keeps one per headset.
            Assert.Equal(devices, devices.Union(m_Adb.GetConnectedDevices()));
        }

        [Fact]
        public void DeviceFiles_HierarchyPushPullAndDelete()
        {
            string local = Path.Combine(m_LocalDirectory, "a file.txt");
            Directory.CreateDirectory(m_LocalDirectory);
            File.WriteAllText(local, "payload");

            // A leading slash and a space in a folder name are both accepted; the push below
            // reaches the same folder through a path without the slash.
            m_Adb.CreateDirectoryHierarchy(Pico, "/sdcard/Evbevan/Sub Dir").ThrowIfError();
            m_Adb.CopyToDevice(Pico, local, "sdcard/Evbevan/Sub Dir/pushed.txt").ThrowIfError();
            // The pull succeeds even though the local "back" folder does not exist beforehand.
            m_Adb.CopyFromDevice(Pico, "sdcard/Evbevan/Sub Dir/pushed.txt", Path.Combine(m_LocalDirectory, "back", "pulled.txt")).ThrowIfError();
            Assert.Equal("payload", File.ReadAllText(Path.Combine(m_LocalDirectory, "back", "pulled.txt")));

            m_Adb.DeleteFile(Pico, "sdcard/Evbevan/Sub Dir/pushed.txt").ThrowIfError();
            Assert.False(File.Exists(OnHeadset(PICO_SERIAL, "sdcard/Evbevan/Sub Dir/pushed.txt")));
        }

        [Fact]
        public void DeviceFiles_FailuresComeBackAsErrors()
        {
            // Creating an existing directory, or one whose parent is missing, is an error:
            // CreateDirectory makes one level only, unlike CreateDirectoryHierarchy.
            Assert.True(m_Adb.CreateDirectory(Pico, "sdcard").IsError);
            Assert.True(m_Adb.CreateDirectory(Pico, "sdcard/missing/child").IsError);
            // Pulling or deleting a missing file is also reported as an error.
            Assert.True(m_Adb.CopyFromDevice(Pico, "sdcard/none.txt", Path.Combine(m_LocalDirectory, "none.txt")).IsError);
            Assert.True(m_Adb.DeleteFile(Pico, "sdcard/none.txt").IsError);
            // Only the last mkdir's response counts: the existing sdcard/Evbevan level is ignored.
            m_Adb.CreateDirectory(Pico, "sdcard/Evbevan");
            Assert.False(m_Adb.CreateDirectoryHierarchy(Pico, "sdcard/Evbevan/New").IsError);
        }

        [Fact]
        public void CreateDirectory_QuotesTheNameForTheHeadsetShell()
        {
            // The quote, the semicolon and the spaces all reach the headset as part of a single
            // directory name rather than running a second command.
            m_Adb.CreateDirectory(Pico, "sdcard/it's here; rm -r sdcard").ThrowIfError();

            Assert.True(Directory.Exists(OnHeadset(PICO_SERIAL, "sdcard/it's here; rm -r sdcard")));
        }

        [Fact]
        public void BatteryStatusAndMacAddress()
        {
            AdbDeviceBatteryStatus battery = m_Adb.GetBatteryStatus(Pico);

            Assert.Equal(76, battery.Level);
            // The temperature is a double, so it is compared to three decimal places.
            Assert.Equal(31.2, battery.Temperature, 3);
            Assert.True(battery.IsCharging);
            Assert.False(m_Adb.GetBatteryStatus(Go).IsCharging);
            Assert.Equal("2c:26:17:0a:41:5e", m_Adb.GetMacAddress(Pico));
        }

        [Fact]
        public void PackagePresenceAndVersion()
        {
            Assert.True(m_Adb.HasInstalledPackage(Pico, "fr.evdeza.pico"));
            Assert.Equal("2.2024.05.16.09", m_Adb.GetApplicationVersion(Pico, "fr.evdeza.pico"));
            Assert.False(m_Adb.HasInstalledPackage(Go, "fr.evdeza.pico"));
            // A package that is not installed reads as an empty version string, not null.
            Assert.Equal(string.Empty, m_Adb.GetApplicationVersion(Go, "fr.evdeza.pico"));
        }

        [Fact]
        public void HasInstalledPackage_NeedsTheWholeNameAndAValidOne()
        {
            // pm list packages also lists the longer name, and the dot must not match any character.
            Assert.False(m_Adb.HasInstalledPackage(Pico, "fr.evdeza.pic"));
            Assert.False(m_Adb.HasInstalledPackage(Pico, "fr.evdeza"));
            Assert.False(m_Adb.HasInstalledPackage(Go, "com.Evdeza.EvdezaG"));
            Assert.False(m_Adb.HasInstalledPackage(Go, "fr.evdeza.reagi"));
            Assert.True(m_Adb.HasInstalledPackage(Go, "fr.evdeza.reagir"));

            // Names carrying shell syntax never match, and a null name gives false rather than an
            // exception.
            Assert.False(m_Adb.HasInstalledPackage(Pico, "fr.evdeza.pico; reboot"));
            Assert.Equal(string.Empty, m_Adb.GetApplicationVersion(Pico, "fr.evdeza.pico | grep x"));
            Assert.False(m_Adb.HasInstalledPackage(Pico, null));
        }

        [Fact]
        public void InstallUninstallAndForceStop()
        {
            // A test-only package: installing it without the flag fails with
            // INSTALL_FAILED_TEST_ONLY, and passing true lets it install.
            string apk = WriteApk(m_LocalDirectory, "fr.evdeza.newapp", "1.2024.01.01.01", pTestOnly: true);

            Assert.True(m_Adb.InstallApplication(Go, apk).ErrorContains("INSTALL_FAILED_TEST_ONLY"));
            m_Adb.InstallApplication(Go, apk, true).ThrowIfError();
            Assert.Equal("1.2024.01.01.01", m_Adb.GetApplicationVersion(Go, "fr.evdeza.newapp"));
            m_Adb.StopApplication(Go, "fr.evdeza.newapp").ThrowIfError();

            m_Adb.UninstallApplication(Go, "fr.evdeza.newapp").ThrowIfError();
            Assert.False(m_Adb.HasInstalledPackage(Go, "fr.evdeza.newapp"));
            // Uninstalling a package that is already gone reports an error.
            Assert.True(m_Adb.UninstallApplication(Go, "fr.evdeza.newapp").IsError);
        }

        [Fact]
        public void InstallApplication_AnUnreadableApkFailsWithAParseError()
        {
            Directory.CreateDirectory(m_LocalDirectory);
            string apk = Path.Combine(m_LocalDirectory, "broken.apk");
            File.WriteAllText(apk, "not a zip");

            // The true argument makes ErrorContains ignore case, so the lower-case text matches.
            Assert.True(m_Adb.InstallApplication(Pico, apk, true).ErrorContains("install_parse_failed_unexpected_exception", true));
        }

        [Fact]
        public void InvalidPackageNamesAreRefusedBeforeAdb()
        {
            AdbDevice pico = Pico;
            // An unchanged state length afterwards shows that none of the refused calls reached
            // the headset.
            int logLength = HeadsetState(PICO_SERIAL).Length;

            Assert.Equal("Invalid package name.", m_Adb.UninstallApplication(pico, "fr.evdeza.pico other").Error);
            Assert.Equal("Invalid package name.", m_Adb.StopApplication(pico, "'fr'").Error);
            Assert.Equal("Invalid package name.", m_Adb.UninstallApplication(pico, string.Empty).Error);
            Assert.Equal(logLength, HeadsetState(PICO_SERIAL).Length);
            // The Pico package is still installed, so the refused uninstall with the longer name
            // left it alone.
            Assert.True(m_Adb.HasInstalledPackage(Pico, "fr.evdeza.pico"));
        }

        [Fact]
        public void TakeScreenshot_WritesAPngOnTheHeadset()
        {
            m_Adb.CreateDirectoryHierarchy(Pico, "sdcard/Evbevan/Screenshots");

            m_Adb.TakeScreenshot(Pico, "sdcard/Evbevan/Screenshots/shot.png").ThrowIfError();

            byte[] png = File.ReadAllBytes(OnHeadset(PICO_SERIAL, "sdcard/Evbevan/Screenshots/shot.png"));
            // Checks the PNG signature: the byte 0x89 followed by the letters P, N and G.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        }

        [Fact]
        public void DumpLogcat_FiltersByMinimumLevelAndApplications()
        {
            m_Adb.DumpLogcat(Pico, "sdcard/all.log").ThrowIfError();
            m_Adb.DumpLogcat(Pico, "sdcard/warnings.log", AdbLogcatLevel.Warning).ThrowIfError();
            m_Adb.DumpLogcat(Pico, "sdcard/unity.log", AdbLogcatLevel.Warning, "Unity").ThrowIfError();
            m_Adb.DumpLogcat(Pico, "sdcard/two.log", AdbLogcatLevel.Debug, "Unity", "PicoVR").ThrowIfError();

            // From the Pico's log, no filter keeps four lines, Warning keeps two, Warning with the
            // Unity tag keeps two lines that all carry that tag, and Debug with two tags keeps
            // four.
            Assert.Equal(4, File.ReadAllLines(OnHeadset(PICO_SERIAL, "sdcard/all.log")).Length);
            Assert.Equal(2, File.ReadAllLines(OnHeadset(PICO_SERIAL, "sdcard/warnings.log")).Length);
            string[] unity = File.ReadAllLines(OnHeadset(PICO_SERIAL, "sdcard/unity.log"));
            Assert.Equal(2, unity.Length);
            Assert.All(unity, x => Assert.Contains(" Unity ", x));
            Assert.Equal(4, File.ReadAllLines(OnHeadset(PICO_SERIAL, "sdcard/two.log")).Length);
        }

        [Fact]
        public void StartLogcat_StreamsTheFilteredLogUntilKilled()
        {
            // The stream is registered in LaunchedProcesses, and only Unity lines at Info or above
            // are expected to appear.
            Process logcat = m_Adb.StartLogcat(Pico, AdbLogcatLevel.Info, "Unity");

            Assert.EndsWith("Scenario loaded", logcat.StandardOutput.ReadLine());
            Assert.EndsWith("Tracking lost", logcat.StandardOutput.ReadLine());
            Assert.Contains(logcat, m_Adb.LaunchedProcesses);
            // KillRemainingProcesses both ends the logcat process and empties LaunchedProcesses.
            m_Adb.KillRemainingProcesses();
            Assert.True(logcat.WaitForExit(5000));
            Assert.Empty(m_Adb.LaunchedProcesses);
        }

        [Fact]
        public void RebootWakeUpSleepAndKillServer()
        {
            m_Adb.PutToSleep(Go).ThrowIfError();
            // Sleep and wake are checked through the headset's recorded state rather than through
            // adb output.
            Assert.Contains("\"awake\": false", HeadsetState(GO_SERIAL));
            m_Adb.WakeUp(Go).ThrowIfError();
            Assert.Contains("\"awake\": true", HeadsetState(GO_SERIAL));

            m_Adb.RebootDevice(Go).ThrowIfError();
            // Right after the reboot the Go is absent from the list and commands to it fail; it
            // must reappear within ten seconds.
            Assert.DoesNotContain(m_Adb.GetConnectedDevices(), x => x.Serial == GO_SERIAL);
            Assert.True(m_Adb.WakeUp(new AdbDevice(GO_SERIAL, AdbDeviceState.Device, null, null, null)).IsError);
            SpinWait.SpinUntil(() => m_Adb.GetConnectedDevices().Any(x => x.Serial == GO_SERIAL), 10000);
            Assert.Contains(m_Adb.GetConnectedDevices(), x => x.Serial == GO_SERIAL);

            // After the adb server is killed, the next listing still finds both headsets.
            Assert.False(m_Adb.KillServer().IsError);
            Assert.Equal(2, m_Adb.GetConnectedDevices().Length);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (Directory.Exists(m_LocalDirectory))
            {
                Directory.Delete(m_LocalDirectory, true);
            }
        }
    }
}
