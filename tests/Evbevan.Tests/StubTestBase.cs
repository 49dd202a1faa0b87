using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Evdeza.Processes.External.ADB;
using Xunit;

// The stand-ins read their state folder from an environment variable that every adb child process
// inherits, so the classes run one at a time, each test on a fresh copy of the seeded headsets.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evbevan.Tests
{
    public abstract class StubTestBase : IDisposable
    {
        public const string PICO_SERIAL = "PA7L10MGF8130085G";
        public const string GO_SERIAL = "1KWPH80Z1B0312";

        protected readonly string m_StateDirectory = Path.Combine(Path.GetTempPath(), "evbevan-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly AdbProcessLauncher m_Adb = new AdbProcessLauncher();

        protected StubTestBase()
        {
            Environment.SetEnvironmentVariable("EVBEVAN_STUBS_STATE", m_StateDirectory);
        }

        protected AdbDevice Pico => m_Adb.GetConnectedDevices().Single(x => x.Serial == PICO_SERIAL);

        protected AdbDevice Go => m_Adb.GetConnectedDevices().Single(x => x.Serial == GO_SERIAL);

        /// <summary>Where the adb stand-in keeps the given headset path.</summary>
        protected string OnHeadset(string pSerial, string pDevicePath)
        {
            return Path.Combine(m_StateDirectory, pSerial, "fs", pDevicePath.TrimStart('/'));
        }

        protected string HeadsetState(string pSerial)
        {
            return File.ReadAllText(Path.Combine(m_StateDirectory, pSerial, "headset.json"));
        }

        /// <summary>Writes a stand-in APK: a zip holding a plain-text AndroidManifest.xml.</summary>
        public static string WriteApk(string pDirectory, string pPackageName, string pVersionName, bool pTestOnly = false)
        {
            Directory.CreateDirectory(pDirectory);
            string path = Path.Combine(pDirectory, pPackageName + "_" + pVersionName + ".apk");
            using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("AndroidManifest.xml").Open(), Encoding.UTF8))
            {
                writer.Write($"<manifest package=\"{pPackageName}\" android:versionName=\"{pVersionName}\" android:testOnly=\"{pTestOnly.ToString().ToLower()}\" />");
            }
            return path;
        }

        public virtual void Dispose()
        {
            m_Adb.KillRemainingProcesses();
            try
            {
                Directory.Delete(m_StateDirectory, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
