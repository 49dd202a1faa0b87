using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using Evbevan.Configuration;
using Evbevan.Devices;
using Evbevan.Directories;

namespace Evbevan
{
    /// <summary>
    /// The program: it starts the logs and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        #region Properties

        /// <summary>
        /// Gets Evbevan's version.
        /// </summary>
        public static Version Version => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Gets the encoding of the files that Evbevan writes and reads.
        /// </summary>
        public static Encoding DefaultEncoding => Encoding.UTF8;

        #endregion

        #region Methods

        /// <summary>
        /// Opens the given folder in the shell.
        /// </summary>
        public static void OpenDirectory(string pDirectoryPath)
        {
            Process.Start(new ProcessStartInfo(new DirectoryInfo(pDirectoryPath).FullName) { UseShellExecute = true });
        }

        /// <summary>
        /// Gives the given window the main window as its owner.
        /// </summary>
        public static void AttachWindow(Window pWindow)
        {
            pWindow.Owner = Current?.MainWindow;
        }

        protected override void OnStartup(StartupEventArgs pArgs)
        {
            base.OnStartup(pArgs);
            string lTimestamp = $"{DateTime.Now:yyyyMMddHHmmss}";
            AppDomain.CurrentDomain.UnhandledException += (pSender, pExceptionArgs) =>
            {
                AppDirectories.CreateIfNecessary(AppDirectories.EvbevanLogsRoot);
                File.WriteAllText(Path.Combine(AppDirectories.EvbevanLogsRoot, $"Crash_{DateTime.Now:yyyyMMddHHmmss}.txt"), pExceptionArgs.ExceptionObject.ToString(), DefaultEncoding);
            };
            if (!EvbevanConfiguration.Current.NoLogs)
            {
                AppDirectories.CreateIfNecessary(AppDirectories.EvbevanLogsRoot);
                Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(AppDirectories.EvbevanLogsRoot, $"Log_{lTimestamp}.txt")));
                Trace.AutoFlush = true;
            }

            MainWindowVM lViewModel = new MainWindowVM();
            MainWindow = new MainWindow { DataContext = lViewModel };
            MainWindow.Show();
            Exit += (pSender, pExitArgs) =>
            {
                foreach (AdbDeviceVM lDeviceVM in lViewModel.Devices.ToArray())
                {
                    lDeviceVM.KillDevice();
                }
            };
            lViewModel.Start();
        }

        #endregion
    }
}
