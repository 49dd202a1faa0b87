/*
 * Runs one server process for the whole Server collection. The port comes from the serverroot URL
 * in App.config, and a fresh temporary uploads folder is passed as the second argument. The
 * constructor waits for the server's first output line before returning, and Dispose kills the
 * process, waits for it to exit and deletes the uploads folder.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Evbevan.Tests
{
    /// <summary>
    /// Starts the server stand-in on the port that the tests' App.config names, and stops it after.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public string UploadsDirectory { get; } = Path.Combine(Path.GetTempPath(), "evbevan-uploads-" + Guid.NewGuid().ToString("N"));

        private readonly Process m_Server;

        public ServerFixture()
        {
            Uri root = new Uri(ConfigurationManager.AppSettings["serverroot"]);
            m_Server = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "stubs", "server"), $"{root.Port} \"{UploadsDirectory}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the server prints its first line, so that no test connects before the
            // server is ready.
            m_Server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            m_Server.Kill();
            m_Server.WaitForExit();
            Directory.Delete(UploadsDirectory, true);
        }
    }

    /// <summary>
    /// Binding the fixture here gives every class marked [Collection("Server")] the same
    /// ServerFixture instance.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
