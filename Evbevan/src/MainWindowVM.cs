/*
 * Keeps the list of connected headsets in step with adb and offers message boxes that any thread
 * can call. ForceRefreshAdbDevices lists the devices once in the background and enables a timer
 * that repeats the listing. Each listing runs off the UI thread, then UpdateDevices is marshalled
 * to the dispatcher, where panels are matched by serial and added, updated or killed. A killed
 * panel's OnKilled removes it from Devices.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Evdeza.Processes.External.ADB;
using Evdeza.WPF.Common.Helpers;
using Evdeza.WPF.Common.ViewModels;
using Evbevan.Configuration;
using Evbevan.Devices;
using Evbevan.Resources;
using Evbevan.Telemetry;
using Evbevan.Update;

namespace Evbevan
{
    /// <summary>
    /// View model of the main window: the headsets that adb lists, and the program's messages.
    /// </summary>
    public class MainWindowVM : ViewModelBase
    {
        #region Fields

        private readonly AdbProcessLauncher m_AdbProcess;
        private readonly System.Timers.Timer m_RefreshDevicesTimer;
        /// <summary>
        /// 1 while a refresh runs and 0 otherwise; it is swapped with Interlocked so the timer
        /// thread and the worker from ForceRefreshAdbDevices never list devices at the same time.
        /// </summary>
        private int m_IsRefreshingDevices;

        #endregion

        #region Properties

        /// <summary>
        /// Gets one view model per connected headset.
        /// </summary>
        public ObservableCollection<AdbDeviceVM> Devices { get; }

        public EvbevanTelemetryManager TelemetryManager { get; }

        public EvbevanUpdateManager UpdateManager { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainWindowVM()
        {
            m_AdbProcess = new AdbProcessLauncher();
            Devices = new ObservableCollection<AdbDeviceVM>();
            TelemetryManager = new EvbevanTelemetryManager(this);
            UpdateManager = new EvbevanUpdateManager(this);
            // Starts disabled and only ForceRefreshAdbDevices enables it; the configured interval
            // is in milliseconds.
            m_RefreshDevicesTimer = new System.Timers.Timer(EvbevanConfiguration.Current.RefreshDevicesInterval) { Enabled = false };
            m_RefreshDevicesTimer.Elapsed += (sender, args) => RefreshAdbDevices();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sends the opening telemetry and checks silently for an update, which then lists the headsets.
        /// </summary>
        public void Start()
        {
            TelemetryManager.NotifyEvbevanOpening();
            UpdateManager.CheckEvbevanUpdate(false);
        }

        /// <summary>
        /// Lists the headsets now, then every refreshdevicesinterval ms.
        /// </summary>
        public void ForceRefreshAdbDevices()
        {
            BackgroundWorkerkHelper.StartNew(delegate { RefreshAdbDevices(); });
            m_RefreshDevicesTimer.Enabled = true;
        }

        /// <summary>
        /// Reads the adb device list, unless busy or already reading, and updates the panels.
        /// </summary>
        private void RefreshAdbDevices()
        {
            // Skips the tick while the view model is busy or another refresh holds the flag;
            // Exchange sets 1 and returns the old value in one step.
            if (IsBusy || Interlocked.Exchange(ref m_IsRefreshingDevices, 1) == 1)
            {
                return;
            }
            try
            {
                AdbDevice[] lDevices = m_AdbProcess.GetConnectedDevices();
                Application.Current?.Dispatcher?.Invoke(new Action(() => UpdateDevices(lDevices)));
            }
            finally
            {
                // Reset in finally so that a failing adb call does not block every later refresh.
                Interlocked.Exchange(ref m_IsRefreshingDevices, 0);
            }
        }

        /// <summary>
        /// Adds a panel for a new serial, updates a known one and kills the panels of gone serials.
        /// </summary>
        private void UpdateDevices(AdbDevice[] pDevices)
        {
            foreach (AdbDevice lDevice in pDevices)
            {
                // Example: with panels for A and B and adb listing B and C, B is updated, C gets a
                // new panel, and A is killed in the loop below.
                AdbDeviceVM lDeviceVM = Devices.FirstOrDefault(x => x.Device.Serial == lDevice.Serial);
                if (lDeviceVM != null)
                {
                    lDeviceVM.UpdateDevice(lDevice);
                    continue;
                }
                lDeviceVM = new AdbDeviceVM(this, new EvdezaAdbDevice(lDevice));
                lDeviceVM.OnKilled += OnDeviceKilled;
                Devices.Add(lDeviceVM);
            }
            // ToArray takes a snapshot, so the loop does not enumerate Devices while killed panels
            // may be removed from it through OnDeviceKilled.
            foreach (AdbDeviceVM lGoneDeviceVM in Devices.Where(x => pDevices.All(y => y.Serial != x.Device.Serial)).ToArray())
            {
                lGoneDeviceVM.KillDevice();
            }
        }

        private void OnDeviceKilled(AdbDeviceVM pDeviceVM)
        {
            pDeviceVM.OnKilled -= OnDeviceKilled;
            // Removal goes through the dispatcher because the collection is bound to the UI and
            // the event may be raised on another thread.
            Application.Current?.Dispatcher?.Invoke(new Action(() => Devices.Remove(pDeviceVM)));
        }

        private MessageBoxResult Show(Func<string, string, Window, MessageBoxResult> pShow, string pMessage, string pAdvancedDescription)
        {
            // Example: message "Failed" with description "Timeout" gives "Failed", a blank line,
            // then "Timeout"; a null or empty description leaves the message alone.
            string lMessage = string.IsNullOrEmpty(pAdvancedDescription) ? pMessage : pMessage + Environment.NewLine + Environment.NewLine + pAdvancedDescription;
            // Runs synchronously on the UI thread and returns the user's choice, so worker threads
            // can ask questions; the title constant is the caption and the main window is the
            // owner.
            return Application.Current.Dispatcher.Invoke(() => pShow(Texts.L_APP_TITLE, lMessage, Application.Current.MainWindow));
        }

        public MessageBoxResult ShowInformation(string pMessage, string pAdvancedDescription = null)
        {
            return Show(MessageBoxHelper.ShowInformation, pMessage, pAdvancedDescription);
        }

        public MessageBoxResult ShowWarning(string pMessage, string pAdvancedDescription = null)
        {
            return Show(MessageBoxHelper.ShowWarning, pMessage, pAdvancedDescription);
        }

        public MessageBoxResult ShowError(string pMessage, string pAdvancedDescription = null)
        {
            return Show(MessageBoxHelper.ShowError, pMessage, pAdvancedDescription);
        }

        public MessageBoxResult ShowYesNo(string pMessage, string pAdvancedDescription = null)
        {
            return Show((pCaption, pText, pOwner) => MessageBoxHelper.ShowYesNo(pCaption, pText, pOwner), pMessage, pAdvancedDescription);
        }

        #endregion
    }
}
