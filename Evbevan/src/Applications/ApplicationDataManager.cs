using Evdeza.Processes.External.ADB;
using Evdeza.WPF.Common.Commands;
using Evdeza.WPF.Common.Helpers;
using Evbevan.Configuration;
using Evbevan.Devices;
using Evbevan.Directories;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace Evbevan.Applications;

/// <summary>
/// Manages the application data.
/// </summary>
public class ApplicationDataManager : Evdeza.WPF.Common.NotifyPropertyChangedImpl
{
	#region Fields

	private readonly AdbDeviceVM m_AdbDeviceViewModel;
	private readonly AdbProcessLauncher m_AdbProcess;
	private ApplicationDataUpdateState m_UpdateState;
	private DateTime m_LastDataUpdateDate;
	private BackgroundWorker m_CurrentWorker;
	private readonly System.Timers.Timer m_RefreshDataTimer;

	#endregion

	#region Properties

	/// <summary>
	/// Gets the update state.
	/// </summary>
	public ApplicationDataUpdateState UpdateState
	{
		get => m_UpdateState;
		set
		{
			if (m_UpdateState != value)
			{
				m_UpdateState = value;
				OnPropertyChanged(nameof(UpdateState));
				OnPropertyChanged(nameof(IsUpdateInit));
				OnPropertyChanged(nameof(IsUpdateNoApplication));
				OnPropertyChanged(nameof(IsUpdateSuccess));
				OnPropertyChanged(nameof(IsUpdateError));
				NotifyCommands();
			}
		}
	}

	/// <summary>
	/// Checks if the update state is "Init".
	/// </summary>
	public bool IsUpdateInit => UpdateState == ApplicationDataUpdateState.Init;

	/// <summary>
	/// Checks if the update state is "NoApplication".
	/// </summary>
	public bool IsUpdateNoApplication => UpdateState == ApplicationDataUpdateState.NoApplication;

	/// <summary>
	/// Checks if the update state is "Success".
	/// </summary>
	public bool IsUpdateSuccess => UpdateState == ApplicationDataUpdateState.Success;

	/// <summary>
	/// Checks if the update state is "Error".
	/// </summary>
	public bool IsUpdateError => UpdateState == ApplicationDataUpdateState.Error;

	/// <summary>
	/// Gets the last data updat date.
	/// </summary>
	public DateTime LastDataUpdateDate
	{
		get => m_LastDataUpdateDate;
		set
		{
			m_LastDataUpdateDate = value;
			OnPropertyChanged(nameof(LastDataUpdateDate));
		}
	}

	/// <summary>
	/// Gets the command to refresh data.
	/// </summary>
	public Command RefreshDataCommand { get; }

	#endregion

	#region Constructors

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="pAdbDeviceVM">View model for manager le device.</param>
	public ApplicationDataManager(AdbDeviceVM pAdbDeviceVM)
	{
		m_AdbDeviceViewModel = pAdbDeviceVM;
		m_AdbProcess = new AdbProcessLauncher();
		m_UpdateState = ApplicationDataUpdateState.Init;
		m_LastDataUpdateDate = DateTime.MinValue;
		RefreshDataCommand = new Command(RefreshData, CanRefreshData);
		m_CurrentWorker = null;
		m_RefreshDataTimer = new System.Timers.Timer(EvbevanConfiguration.Current.RefreshDeviceDataInterval) { Enabled = false };
		m_RefreshDataTimer.Elapsed += (sender, args) =>
		{
			Application.Current?.Dispatcher?.Invoke(new Action(TryLaunchRefreshDataProcess));
		};

		m_AdbDeviceViewModel.OnInitialization += OnDeviceVmInitialization;
		m_AdbDeviceViewModel.OnDataNeedsUpdate += OnDeviceVmDataUpdated;
		m_AdbDeviceViewModel.OnKilled += OnDeviceVmKilled;
	}

	#endregion

	#region Events

	private void OnDeviceVmInitialization(AdbDeviceVM pAdbDeviceVM)
	{
		m_RefreshDataTimer.Enabled = true;
		TryLaunchRefreshDataProcess();
	}

	/// <summary>
	/// Refreshes data if possible.
	/// </summary>
	/// <param name="pAdbDeviceVM">The device.</param>
	private void OnDeviceVmDataUpdated(AdbDeviceVM pAdbDeviceVM)
	{
		TryLaunchRefreshDataProcess();
	}

	/// <summary>
	/// Kills remaining processes
	/// </summary>
	/// <param name="pAdbDeviceVM">The device.</param>
	private void OnDeviceVmKilled(AdbDeviceVM pAdbDeviceVM)
	{
		m_AdbProcess.KillRemainingProcesses();
		m_RefreshDataTimer.Enabled = false;
		m_RefreshDataTimer.Dispose();
		pAdbDeviceVM.OnInitialization -= OnDeviceVmInitialization;
		pAdbDeviceVM.OnDataNeedsUpdate -= OnDeviceVmDataUpdated;
		pAdbDeviceVM.OnKilled -= OnDeviceVmKilled;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Notifies commands.
	/// </summary>
	private void NotifyCommands()
	{
		RefreshDataCommand.NotifyCanExecuteChanged();
	}

	private void TryLaunchRefreshDataProcess()
	{
		if (CanRefreshData())
		{
			RefreshData();
		}
	}

	/// <summary>
	/// Checks if we can refresh data.
	/// </summary>
	/// <returns><c>true</c> if we can refresh data, otherwise <c>false</c>.</returns>
	private bool CanRefreshData()
	{
		return m_CurrentWorker == null;
	}

	/// <summary>
	/// Refreshes data.
	/// </summary>
	private void RefreshData()
	{
		UpdateState = ApplicationDataUpdateState.Init;
		m_RefreshDataTimer.Enabled = false;
		m_CurrentWorker = BackgroundWorkerkHelper.StartNew(delegate (object sender, DoWorkEventArgs args)
		{
			string applicationDataDirectoryPath = Path.Combine(AppDirectories.GetTempFilesDirectoryForDevice(m_AdbDeviceViewModel.Device),
				$"Data_{DateTime.Now:yyyyMMddHHmmssff}");
			try
			{
				// Check that app is installed
				if (!m_AdbProcess.HasInstalledPackage(m_AdbDeviceViewModel.Device, m_AdbDeviceViewModel.Device.EvdezaPackageName))
				{
					args.Result = ApplicationDataUpdateState.NoApplication;
					return;
				}
				// Export files from app directory
				var applicationDataUpdater = new ApplicationDataUpdater(m_AdbProcess, m_AdbDeviceViewModel.Device, applicationDataDirectoryPath);
				applicationDataUpdater.UpdateDeviceData();
				args.Result = ApplicationDataUpdateState.Success;
			}
			catch
			{
				args.Result = ApplicationDataUpdateState.Error;
			}
			finally
			{
				AppDirectories.DeleteDirectory(applicationDataDirectoryPath);
			}
		},
		delegate (object sender, RunWorkerCompletedEventArgs args)
		{
			if (m_AdbDeviceViewModel.Killed)
			{
				return;
			}

			m_CurrentWorker = null;
			UpdateState = args.Result is ApplicationDataUpdateState updateState ? updateState : ApplicationDataUpdateState.Error;
			LastDataUpdateDate = DateTime.Now;
			m_RefreshDataTimer.Enabled = true;
		});
	}

	#endregion
}
