/*
 * Runs one adb logcat process for a headset's view model and streams its output into LogText for
 * binding. StartLogcat launches the process, then a background worker reads standard output line
 * by line and appends each line on the UI dispatcher. The process held in m_LogcatProcess drives
 * IsLogging and the CanExecute of both commands, so only one command is enabled at a time.
 * Stopping goes through the launcher's KillRemainingProcesses. The same call runs when the
 * headset's view model raises OnKilled, after which the handler unsubscribes itself.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using Evdeza.Processes.External.ADB;
using Evdeza.WPF.Common.Commands;
using Evdeza.WPF.Common.Helpers;
using Evbevan.Devices;

namespace Evbevan.Logcat
{
    /// <summary>
    /// Shows the live logcat of a headset's company apps.
    /// </summary>
    public class LogcatManager : Evdeza.WPF.Common.NotifyPropertyChangedImpl
    {
        #region Fields

        private const string LOGCAT_FILTER_UNITY = "Unity";

        private readonly AdbDeviceVM m_AdbDeviceViewModel;
        private readonly AdbProcessLauncher m_AdbProcess;
        /// <summary>
        /// Null when no logcat runs; it is set only through SetLogcatProcess, so IsLogging and both
        /// command states refresh together.
        /// </summary>
        private Process m_LogcatProcess;
        private string m_LogText;

        #endregion

        #region Properties

        /// <summary>
        /// Checks if the logcat is running.
        /// </summary>
        public bool IsLogging => m_LogcatProcess != null;

        /// <summary>
        /// Gets the lines read so far.
        /// </summary>
        public string LogText
        {
            get => m_LogText;
            private set
            {
                m_LogText = value;
                OnPropertyChanged(nameof(LogText));
            }
        }

        public Command StartLogcatCommand { get; }

        public Command StopLogcatCommand { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pAdbDeviceVM">View model of the device.</param>
        public LogcatManager(AdbDeviceVM pAdbDeviceVM)
        {
            m_AdbDeviceViewModel = pAdbDeviceVM;
            m_AdbProcess = new AdbProcessLauncher();
            m_LogText = string.Empty;
            StartLogcatCommand = new Command(StartLogcat, () => !IsLogging);
            StopLogcatCommand = new Command(StopLogcat, () => IsLogging);
            m_AdbDeviceViewModel.OnKilled += OnDeviceVmKilled;
        }

        #endregion

        #region Events

        /// <summary>
        /// Kills remaining processes
        /// </summary>
        /// <param name="pAdbDeviceVM">The device.</param>
        private void OnDeviceVmKilled(AdbDeviceVM pAdbDeviceVM)
        {
            m_AdbProcess.KillRemainingProcesses();
            pAdbDeviceVM.OnKilled -= OnDeviceVmKilled;
        }

        #endregion

        #region Methods

        private void SetLogcatProcess(Process pProcess)
        {
            m_LogcatProcess = pProcess;
            OnPropertyChanged(nameof(IsLogging));
            StartLogcatCommand.NotifyCanExecuteChanged();
            StopLogcatCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Starts the logcat and reads its lines in the background.
        /// </summary>
        private void StartLogcat()
        {
            Process lProcess = m_AdbProcess.StartLogcat(m_AdbDeviceViewModel.Device, LOGCAT_FILTER_UNITY);
            // Cleared before the new process is recorded, so the text shows only this run's lines.
            LogText = string.Empty;
            SetLogcatProcess(lProcess);
            BackgroundWorkerkHelper.StartNew(delegate (object pSender, DoWorkEventArgs pArgs)
            {
                string lLine;
                while ((lLine = lProcess.StandardOutput.ReadLine()) != null)
                {
                    string lReadLine = lLine;
                    // Invoke blocks the reader until the UI thread has appended the line, so lines
                    // keep their order; with no running Application the line is dropped.
                    Application.Current?.Dispatcher?.Invoke(new Action(() => LogText += lReadLine + Environment.NewLine));
                }
            },
            delegate (object pSender, RunWorkerCompletedEventArgs pArgs)
            {
                // This check keeps a late completion of an older process from clearing a newer one
                // started in the meantime.
                if (m_LogcatProcess == lProcess)
                {
                    SetLogcatProcess(null);
                }
            });
        }

        /// <summary>
        /// Stops the logcat.
        /// </summary>
        private void StopLogcat()
        {
            // IsLogging does not change here; it turns false only when the reader reaches end of
            // output and the worker's completion handler runs.
            m_AdbProcess.KillRemainingProcesses();
        }

        #endregion
    }
}
