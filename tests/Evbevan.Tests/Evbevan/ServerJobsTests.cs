/*
 * Runs the application's network jobs against the server process that ServerFixture starts and the
 * headsets that StubTestBase provides. These jobs are a multipart upload, fetching, downloading
 * and installing the latest headset app, telemetry, the Evbevan update manifest, uploading headset
 * logs, and deleting Evbevan's folder on a headset. The class joins the "Server" collection, so it
 * shares one fixture and its tests do not run in parallel with other classes in that collection.
 * Each instance empties the shared downloads root when it is constructed and deletes its own local
 * directory on Dispose, so files left by one test cannot satisfy another test's assertions.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using Evdeza.Processes.External.ADB;
using Evdeza.WPF.Common.Helpers;
using Evbevan.Applications;
using Evbevan.Devices;
using Evbevan.Directories;
using Evbevan.DTO;
using Evbevan.Resources;
using Evbevan.Telemetry;
using Evbevan.Update;
using Xunit;

namespace Evbevan.Tests.Evbevan
{
    [Collection("Server")]
    public class ServerJobsTests : StubTestBase
    {
        /// <summary>
        /// Pending and sent log paths inside the Pico app's data folder on the headset;
        /// UpdateDeviceData moves uploaded lines from the first to the second.
        /// </summary>
        private const string PENDING_LOGS = "sdcard/Android/data/fr.evdeza.pico/files/Logs/Logs.txt";
        private const string SENT_LOGS = "sdcard/Android/data/fr.evdeza.pico/files/Logs/Logs_Sent.txt";

        private readonly ServerFixture m_Server;
        /// <summary>
        /// A GUID in the name gives each instance its own directory, so repeated or concurrent runs
        /// do not share local files.
        /// </summary>
        private readonly string m_LocalDirectory = Path.Combine(Path.GetTempPath(), "evbevan-local-" + Guid.NewGuid().ToString("N"));

        public ServerJobsTests(ServerFixture pServer)
        {
            m_Server = pServer;
            // Clears downloads left by earlier tests, because
            // LatestVersion_DownloadInstallAndTelemetry asserts that no partial download files
            // remain there.
            AppDirectories.DeleteDirectory(AppDirectories.TempDownloadsRoot);
        }

        private static string Download(string pUrl)
        {
            using (WebClient client = WebHelper.GetNewWebClient())
            {
                return client.DownloadString(pUrl);
            }
        }

        /// <summary>
        /// Asks the server for the latest app version for one serial; a serial the server rejects
        /// surfaces as a WebException from the download, as LatestVersion_FailuresEndInErrors
        /// expects.
        /// </summary>
        private static ApplicationVersionInfo LatestVersionInfo(string pSerial)
        {
            return SerializationHelper.DeserializeJson<ApplicationVersionInfoDTO>(Download(string.Format(URL.LAST_VERSION_INFO_FORMAT, pSerial))).ToApplicationVersionInfo();
        }

        /// <summary>
        /// Blocks until the downloader leaves DownloadingApplication, whatever state it reaches,
        /// and fails the test after ten seconds. The handler is attached before the download
        /// starts, so a fast state change cannot be missed.
        /// </summary>
        private static ApplicationDownloaderState DownloadAndWait(ApplicationDownloader pDownloader)
        {
            ManualResetEventSlim ended = new ManualResetEventSlim();
            pDownloader.OnStateChanged += (downloader, state) =>
            {
                if (state != ApplicationDownloaderState.DownloadingApplication)
                {
                    ended.Set();
                }
            };
            pDownloader.DownloadLatestApplicationFileAsync();
            Assert.True(ended.Wait(10000));
            return pDownloader.State;
        }

        private ApplicationDataUpdater Updater(AdbDevice pDevice)
        {
            // Each call builds a fresh updater over the same local directory.
            return new ApplicationDataUpdater(m_Adb, new EvdezaAdbDevice(pDevice), m_LocalDirectory);
        }

        [Fact]
        public void SentMultipartFormData_TheServerStoresWhatWasSent()
        {
            Directory.CreateDirectory(m_LocalDirectory);
            string file = Path.Combine(m_LocalDirectory, "Data_PA1.zip");
            // 5000 bytes that cycle through every byte value about nineteen times, so a text-only
            // or truncated transfer would not compare equal.
            File.WriteAllBytes(file, Enumerable.Range(0, 5000).Select(x => (byte)x).ToArray());

            using (WebClient client = WebHelper.GetNewWebClient())
            {
                byte[] reply = WebHelper.SentMultipartFormData(client, URL.UPLOAD_DATA, new WebHelper.IMultipartContent[]
                {
                    new WebHelper.StringMultipartContent("filename", "Data_PA1.zip"),
                    new WebHelper.FileMultipartContent("uploadinput", file, "Data_PA1.zip")
                });
                // On success the server's reply body contains "1ok".
                Assert.Contains("1ok", client.Encoding.GetString(reply));
            }
            // Compares the bytes the server stored under the sent file name with the local source
            // file.
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(m_Server.UploadsDirectory, "Data_PA1.zip")));
        }

        [Fact]
        public void LatestVersion_DownloadInstallAndTelemetry()
        {
            ApplicationVersionInfo info = LatestVersionInfo(PICO_SERIAL);
            Assert.True(info.IsValid());
            Assert.Equal(ApplicationVersionPresetType.Stable, info.PresetType);
            // The server's version must be newer than the one installed on the Pico, so the
            // install below visibly changes the installed version.
            Assert.True(info.Version > ApplicationVersion.Parse(m_Adb.GetApplicationVersion(Pico, "fr.evdeza.pico")));

            ApplicationDownloader downloader = new ApplicationDownloader(EvdezaAdbDeviceType.Pico, info);
            Assert.Equal(ApplicationDownloaderState.ApplicationFileDownloaded, DownloadAndWait(downloader));
            Assert.Equal(100, downloader.Progress);
            // A finished download leaves no *.simdownload file anywhere under the downloads root.
            Assert.Empty(Directory.GetFiles(AppDirectories.TempDownloadsRoot, "*.simdownload", SearchOption.AllDirectories));

            m_Adb.InstallApplication(Pico, downloader.LatestApplicationFile.FilePath, true).ThrowIfError();
            Assert.Equal(info.Version, ApplicationVersion.Parse(m_Adb.GetApplicationVersion(Pico, "fr.evdeza.pico")));

            // The test polls the server's log for up to ten seconds because the notification can
            // arrive after NotifyDeviceUpdate returns.
            new EvbevanTelemetryManager(null).NotifyDeviceUpdate(PICO_SERIAL, info.Version);
            string log = Path.Combine(m_Server.UploadsDirectory, "telemetry.log");
            SpinWait.SpinUntil(() => File.Exists(log) && File.ReadAllText(log).Contains(PICO_SERIAL), 10000);
            Assert.Contains($"\"serial\": \"{PICO_SERIAL}\", \"version\": \"2.2024.06.01.10\", \"from\": \"evbevan\"", File.ReadAllText(log));
        }

        [Fact]
        public void LatestVersion_FailuresEndInErrors()
        {
            // For an unknown serial the server answers with an error status, which WebClient
            // raises as a WebException.
            Assert.Throws<WebException>(() => LatestVersionInfo("ZZ0001"));

            ApplicationVersionInfo info = LatestVersionInfo(GO_SERIAL);
            // Copies the Go info but puts version 9 into both the version and the download URL, so
            // the requested file does not exist on the server.
            ApplicationVersionInfo missing = new ApplicationVersionInfo(GO_SERIAL, info.PresetType, ApplicationVersion.Parse("9"), info.FileName, info.FullDownloadUrl.Replace("2.2024.03.02.14", "9"));
            ApplicationDownloader downloader = new ApplicationDownloader(EvdezaAdbDeviceType.OculusGo, missing);
            Assert.Equal(ApplicationDownloaderState.Error, DownloadAndWait(downloader));
            // After a failed download no application file is left in place.
            Assert.False(downloader.LatestApplicationFile.Exists);
        }

        [Fact]
        public void EvbevanUpdateInfo_ReadsTheHistoryAndTheUpdater()
        {
            EvbevanUpdateInfo info = SerializationHelper.DeserializeJson<EvbevanUpdateInfoDTO>(Download(URL.EVBEVAN_UPDATE_INFO)).ToUpdateInfo();

            // The manifest's history is read in its listed order; the first entry is mandatory,
            // and the last is a beta with its own executable name and archive URL.
            Assert.Equal(new[] { "0.9.0.0", "1.0.0.0", "1.1.0.0" }, info.VersionHistory.Select(x => x.Version.ToString()));
            Assert.True(info.VersionHistory[0].IsMandatory);
            Assert.True(info.VersionHistory[2].IsBetaVersion);
            Assert.Equal("Evbevan.exe", info.VersionHistory[2].ApplicationFileName);
            Assert.EndsWith("/evbevan/archive/1.1.0.0.zip", info.VersionHistory[2].UpdateArchiveUrl);
            string archive = Path.Combine(m_LocalDirectory, "Updater.zip");
            Directory.CreateDirectory(m_LocalDirectory);
            using (WebClient client = WebHelper.GetNewWebClient())
            {
                client.DownloadFile(new Uri(info.UpdaterArchiveUrl), archive);
            }
            // Extracting the updater archive shows that it is a valid zip containing the
            // executable named in the manifest.
            ZipFile.ExtractToDirectory(archive, Path.Combine(m_LocalDirectory, "Updater"));
            Assert.True(File.Exists(Path.Combine(m_LocalDirectory, "Updater", info.UpdaterApplicationFileName)));
        }

        [Fact]
        public void UpdateDeviceData_UploadsPendingLogsThenMovesThemToSent()
        {
            AdbDevice pico = Pico;
            // Seeds the sent file so the test can check that uploaded lines are appended after the
            // existing ones rather than replacing them.
            File.WriteAllText(OnHeadset(PICO_SERIAL, SENT_LOGS), "earlier line\n");

            Updater(pico).UpdateDeviceData();

            Assert.False(File.Exists(OnHeadset(PICO_SERIAL, PENDING_LOGS)));
            Assert.Equal("earlier line\n2024-05-16 09:12:01 Scenario 3 started\n", File.ReadAllText(OnHeadset(PICO_SERIAL, SENT_LOGS)));
            // The upload's file name holds the serial plus a varying suffix, hence the wildcard
            // and Single.
            string uploaded = Directory.GetFiles(m_Server.UploadsDirectory, $"Logs_{PICO_SERIAL}_*.txt").Single();
            Assert.Equal("2024-05-16 09:12:01 Scenario 3 started\n", File.ReadAllText(uploaded));
            // Deleting the upload lets the second run show that nothing more is sent once the
            // pending file is gone.
            File.Delete(uploaded);

            Updater(pico).UpdateDeviceData();
            Assert.Empty(Directory.GetFiles(m_Server.UploadsDirectory, $"Logs_{PICO_SERIAL}_*.txt"));
        }

        [Fact]
        public void UpdateDeviceData_ARefusedUploadThrowsAndTheLogsStayPending()
        {
            AdbDevice pico = Pico;
            // Emptying the pending log is what makes the server refuse the upload in this test.
            File.WriteAllText(OnHeadset(PICO_SERIAL, PENDING_LOGS), string.Empty);

            Assert.Throws<WebException>(() => Updater(pico).UpdateDeviceData());
            // After the failure the pending file stays and no sent file is created, so the same
            // lines are uploaded on a later run.
            Assert.True(File.Exists(OnHeadset(PICO_SERIAL, PENDING_LOGS)));
            Assert.False(File.Exists(OnHeadset(PICO_SERIAL, SENT_LOGS)));
        }

        [Fact]
        public void EvbevanDataDelete_RemovesEvbevansFolderOnTheHeadset()
        {
            m_Adb.CreateDirectoryHierarchy(Go, AppDirectories.HeadsetScreenshotsDirectory);
            // A screenshot inside the folder shows that Delete removes a directory that is not
            // empty.
            m_Adb.TakeScreenshot(Go, AppDirectories.HeadsetScreenshotsDirectory + "/shot.png").ThrowIfError();

            EvbevanData.Delete(m_Adb, new EvdezaAdbDevice(Go));
            // A second Delete, after the folder is gone, must not throw.
            EvbevanData.Delete(m_Adb, new EvdezaAdbDevice(Go));

            Assert.False(Directory.Exists(OnHeadset(GO_SERIAL, AppDirectories.HeadsetDataRoot)));
            // Only Evbevan's data root is removed; the sdcard above it remains.
            Assert.True(Directory.Exists(OnHeadset(GO_SERIAL, "sdcard")));
        }

        public override void Dispose()
        {
            base.Dispose();
            AppDirectories.DeleteDirectory(m_LocalDirectory);
        }
    }
}
