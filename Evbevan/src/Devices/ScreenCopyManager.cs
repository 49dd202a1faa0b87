/*
 * Runs and tracks an external screen copy process for one device view model, and exposes launch
 * and kill commands whose availability follows IsSharingScreen. A static set of serials records
 * which devices have a running copy across all manager instances. A manager created for a serial
 * already in that set starts as sharing and relaunches when the device initializes. While sharing,
 * a timer sends a wake-up to the device every ten seconds. The process Exited handler switches to
 * the UI dispatcher to reset the state, report errors and remove the serial, and the device's
 * killed event stops the processes and the timer and detaches every handler.
 */
using Evdeza.Processes.External.ADB;
using Evdeza.Processes.External.ScreenCopy;
using Evdeza.WPF.Common.Commands;
using Evdeza.WPF.Common.Helpers;
using Evbevan.Configuration;
using Evbevan.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Evbevan.Devices
{
    public class ScreenCopyManager : Evdeza.WPF.Common.NotifyPropertyChangedImpl
    {
        /// <summary>
        /// Shared by every instance, so additions and removals take a lock on the set itself.
        /// Adding a serial that is already present leaves the set unchanged.
        /// </summary>
        private static readonly HashSet<string> s_RunningScreenCopySerials = new HashSet<string>();

        private static void AddRunningScreenCopySerial(string pSerial)
        {
            lock (s_RunningScreenCopySerials)
            {
                s_RunningScreenCopySerials.Add(pSerial);
            }
        }

        private static void RemoveRunningScreenCopySerial(string pSerial)
        {
            lock (s_RunningScreenCopySerials)
            {
                s_RunningScreenCopySerials.Remove(pSerial);
            }
        }

        /// <summary>
        /// Period of the keep-awake timer in milliseconds, which is 10 000 ms.
        /// </summary>
        private const int KEEP_DEVICE_AWAKE_INTERVAL = 10 * 1000;
        /// <summary>
        /// Max size passed when relaunching for the configuration screen, used instead of the
        /// configured MaxSize.
        /// </summary>
        private const int SCREEN_COPY_MAX_SIZE_CONFIG = 2048;

        private readonly AdbDeviceVM m_AdbDeviceViewModel;
        private readonly AdbProcessLauncher m_AdbProcess;
        private readonly ScreenCopyProcessLauncher m_ScreenCopyProcess;
        private bool m_IsSharingScreen;
        private readonly System.Timers.Timer m_KeepDeviceAwakeTimer;

        /// <summary>
        /// The setter raises change notifications and refreshes command states even when the value
        /// is unchanged. It also turns the wake-up timer on or off to match the new value.
        /// </summary>
        public bool IsSharingScreen
        {
            get => m_IsSharingScreen;
            set
            {
                m_IsSharingScreen = value;
                m_KeepDeviceAwakeTimer.Enabled = m_IsSharingScreen;
                OnPropertyChanged(nameof(IsSharingScreen));
                NotifyCommandsCanExecuteChanged();
            }
        }

        public Command LaunchScreenCopyProcessCommand { get; }

        public Command KillScreenCopyProcessCommand { get; }



        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pAdbDeviceVM">View model for manager le device.</param>
        public ScreenCopyManager(AdbDeviceVM pAdbDeviceVM)
        {
            m_AdbDeviceViewModel = pAdbDeviceVM;
            m_AdbProcess = new AdbProcessLauncher();
            m_ScreenCopyProcess = new ScreenCopyProcessLauncher();
            // Inherits the sharing state left by an earlier manager for the same serial. This
            // value also decides whether the wake-up timer starts enabled.
            m_IsSharingScreen = s_RunningScreenCopySerials.Contains(pAdbDeviceVM.Device.Serial);
            LaunchScreenCopyProcessCommand = new Command(LaunchScreenCopy, CanLaunchScreenCopyProcess);
            KillScreenCopyProcessCommand = new Command(KillScreenCopy, CanKillScreenCopy);
            m_AdbDeviceViewModel.OnInitialization += OnDeviceVmDataInitialization;
            m_AdbDeviceViewModel.OnDataNeedsUpdate += OnDeviceVmDataNeedsUpdate;
            m_AdbDeviceViewModel.OnRequestConfigurationScreen += OnDeviceVmRequestConfigurationScreen;
            m_AdbDeviceViewModel.OnKilled += OnDeviceVmKilled;
            m_KeepDeviceAwakeTimer = new System.Timers.Timer(KEEP_DEVICE_AWAKE_INTERVAL) { Enabled = m_IsSharingScreen };
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so WakeUpDevice runs off
            // the UI thread.
            m_KeepDeviceAwakeTimer.Elapsed += (sender, args) => WakeUpDevice();
        }

        #endregion

        #region Events

        /// <summary>
        /// Call <see cref="LaunchScreenCopy"/> if <see cref="IsSharingScreen"/> is true.
        /// </summary>
        /// <param name="pAdbDeviceVM">The device.</param>
        private void OnDeviceVmDataInitialization(AdbDeviceVM pAdbDeviceVM)
        { 
            // Launches the default copy when the manager already considers the device as sharing,
            // for example when its serial was found in the static set at construction.
            if (IsSharingScreen)
            {
                LaunchScreenCopy();
            }
        }

        /// <summary>
        /// Notifies commands.
        /// </summary>
        /// <param name="pAdbDeviceVM">The device.</param>
        private void OnDeviceVmDataNeedsUpdate(AdbDeviceVM pAdbDeviceVM)
        {
            // Command notification goes through the application dispatcher and is skipped when
            // there is no current application or dispatcher.
            Application.Current?.Dispatcher?.Invoke(new Action(NotifyCommandsCanExecuteChanged));
        }

        /// <summary>
        /// Relaunches screen copy with the configuration crop.
        /// </summary>
        /// <param name="pAdbDeviceVM">The device.</param>
        private void OnDeviceVmRequestConfigurationScreen(AdbDeviceVM pAdbDeviceVM)
        {
            // On Oculus Go, same crop in normal mode and configuration mode.
            if (CanKillScreenCopy())
            {
                // KillScreenCopy does not change IsSharingScreen itself. The flag becomes false
                // only when the Exited handler runs on the dispatcher, which is what the wait
                // below observes.
                KillScreenCopy();
            }

            // Relaunch screen copy in configuration mode (with crop)
            BackgroundWorkerkHelper.WaitWhile(() => IsSharingScreen, delegate
            {
                // Checked again because sharing may have been set by another launch before this
                // callback runs. The configuration crop depends on the device type and is null for
                // unknown devices.
                if (CanLaunchScreenCopyProcess())
                {
                    LaunchScreenCopy(pAdbDeviceVM.Device.ConfigurationScreenCopyCrop, SCREEN_COPY_MAX_SIZE_CONFIG);
                }
            });
        }

        /// <summary>
        /// Kills remaining processes
        /// </summary>
        /// <param name="pAdbDeviceVM">The device.</param>
        private void OnDeviceVmKilled(AdbDeviceVM pAdbDeviceVM)
        {
            // Both launchers' processes are stopped and the timer is disposed before
            // unsubscribing, so this manager produces no further wake-ups or relaunches for the
            // device.
            m_AdbProcess.KillRemainingProcesses();
            m_ScreenCopyProcess.KillRemainingProcesses();
            m_KeepDeviceAwakeTimer.Enabled = false;
            m_KeepDeviceAwakeTimer.Dispose();
            pAdbDeviceVM.OnInitialization -= OnDeviceVmDataInitialization;
            pAdbDeviceVM.OnDataNeedsUpdate -= OnDeviceVmDataNeedsUpdate;
            pAdbDeviceVM.OnRequestConfigurationScreen -= OnDeviceVmRequestConfigurationScreen;
            pAdbDeviceVM.OnKilled -= OnDeviceVmKilled;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Wakes the device up and keep it awake.
        /// </summary>
        private void WakeUpDevice()
        {
            m_AdbProcess.WakeUp(m_AdbDeviceViewModel.Device);
        }

        /// <summary>
        /// Notifies commands.
        /// </summary>
        private void NotifyCommandsCanExecuteChanged()
        {
            LaunchScreenCopyProcessCommand?.NotifyCanExecuteChanged();
            KillScreenCopyProcessCommand?.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Gets the screen copy window title.
        /// </summary>
        /// <returns>The screen copy window title.</returns>
        private string GetScreenCopyWindowTitle()
        {
            // Builds a title of the form prefix - type label - model - serial, joined with " - ".
            return string.Join(" - ", Texts.L_SCREEN_COPY_PREFIX,
                m_AdbDeviceViewModel.Device.TypeLabel,
                m_AdbDeviceViewModel.Device.Model,
                m_AdbDeviceViewModel.Device.Serial);
        }

        /// <summary>
        /// Checks if we can launch the share screen process.
        /// </summary>
        /// <returns><c>true</c> if we can launch the share screen process, <c>false</c> otherwise.</returns>
        private bool CanLaunchScreenCopyProcess()
        {
            // Launching is offered only while no copy is considered running for this device.
            return !IsSharingScreen;
        }

        /// <summary>
        /// Starts the share screen process.
        /// </summary>
        private void LaunchScreenCopy()
        {
            LaunchScreenCopy(m_AdbDeviceViewModel.Device.DefaultScreenCopyCrop,
                EvbevanConfiguration.Current.ScreenCopyConfiguration.MaxSize);
        }

        /// <summary>
        /// Gets the maximum FPS according to the device type.
        /// </summary>
        /// <returns>The maximum FPS.</returns>
        private int GetMaxFps()
        {
            // Unknown device types get 0 from this switch.
            switch (m_AdbDeviceViewModel.Device.Type)
            {
                case EvdezaAdbDeviceType.Pico: return EvbevanConfiguration.Current.ScreenCopyConfiguration.FpsPico;
                case EvdezaAdbDeviceType.OculusGo: return EvbevanConfiguration.Current.ScreenCopyConfiguration.FpsOculusGo;
                default: return 0;
            }
        }

        /// <summary>
        /// Starts the share screen process.
        /// </summary>
        /// <param name="pCrop">The crop to apply.</param>
        /// <param name="pMaxSize">The maximum size.</param>
        private void LaunchScreenCopy(ScreenCopyCrop pCrop, int pMaxSize)
        {
            // Keep device awake
            BackgroundWorkerkHelper.StartNew(delegate { WakeUpDevice(); });

            // Bit rate and encoder come from configuration, and the frame rate comes from
            // GetMaxFps, so an unknown device type passes 0.
            var process = m_ScreenCopyProcess.StartShareScreen(m_AdbDeviceViewModel.Device, GetScreenCopyWindowTitle(), 
                pCrop, pMaxSize, EvbevanConfiguration.Current.ScreenCopyConfiguration.BitRate,
                GetMaxFps(), EvbevanConfiguration.Current.ScreenCopyConfiguration.Encoder);
            process.Exited += (sender, args) =>
            {
                // The response is read in the exit callback before switching to the dispatcher,
                // where all state changes happen.
                var response = m_ScreenCopyProcess.GetProcessResponse((Process)sender);
                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                {
                    // Once the device is killed, the handler leaves both the state and the serial
                    // set untouched.
                    if (m_AdbDeviceViewModel.Killed)
                    {
                        return;
                    }
                    IsSharingScreen = false;
                    if (response.IsError)
                    {
                        // An error containing "Exception" is shown to the user, after which the
                        // serial is removed. A "Device disconnected" error kills the device and
                        // returns before reaching the removal. Any other result only resets the
                        // state and removes the serial.
                        if (response.ErrorContains("Exception", true))
                        {
                            m_AdbDeviceViewModel.ShowError(Texts.MSG_SCREEN_COPY_ERROR, response.Error);
                        }
                        else if (response.ErrorContains("Device disconnected", true))
                        {
                            m_AdbDeviceViewModel.KillDevice();
                            return;
                        }
                    }
                    RemoveRunningScreenCopySerial(m_AdbDeviceViewModel.Device.Serial);
                }));
            };
            // Set after Exited is attached. This enables the wake-up timer and disables the launch
            // command until the process exits.
            IsSharingScreen = true;
            AddRunningScreenCopySerial(m_AdbDeviceViewModel.Device.Serial);
            // Waits until the process has either exited or created a main window, then maximizes
            // that window only if the process is still running.
            BackgroundWorkerkHelper.WaitWhile(delegate
            {
                return !process.HasExited && process.MainWindowHandle == IntPtr.Zero;
            }, delegate
            {
                if (!process.HasExited)
                {
                    Evdeza.WPF.Common.Helpers.ExternalMethodsHelper.ShowWindow(process.MainWindowHandle,
                        Evdeza.WPF.Common.Helpers.ExternalMethodsHelper.ShowWindowMode.Maximize);
                }
            });
        }

        /// <summary>
        /// Checks if we can kill screen copy process.
        /// </summary>
        /// <returns><c>true</c> if we can kill screen copy process, <c>false</c> otherwise.</returns>
        private bool CanKillScreenCopy()
        {
            // Killing is offered only while a copy is considered running.
            return m_ScreenCopyProcess != null && IsSharingScreen;
        }

        /// <summary>
        /// Kills the share screen process.
        /// </summary>
        private void KillScreenCopy()
        {
            // Only asks the launcher to kill its processes. IsSharingScreen and the serial set
            // change later, in the Exited handler.
            m_ScreenCopyProcess.KillRemainingProcesses();
        }

        #endregion
    }
}
