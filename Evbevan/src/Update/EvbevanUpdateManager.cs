/*
 * Checks an update feed for a newer application version, asks the user whether to install it, then
 * downloads and unpacks an updater archive and starts it. After starting the updater, the
 * application shuts down. The flow runs CheckEvbevanUpdate, which downloads the feed and calls
 * GetCheckUpdateResult on a worker, then prompts on completion; LaunchUpdateProcess does the
 * download and launch. MainWindowVM.IsBusy is set at the start of a check and reset on every path
 * that does not lead to a shutdown. Every path that gives up also clears the temporary updater
 * folder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

using Evdeza.WPF.Common;
using Evdeza.WPF.Common.Commands;
using Evdeza.WPF.Common.Helpers;

using Evbevan.Configuration;

using Evbevan.Directories;
using Evbevan.DTO;
using Evbevan.Resources;

using System.Windows;

namespace Evbevan.Update
{
	public class EvbevanUpdateManager : NotifyPropertyChangedImpl
	{

		readonly MainWindowVM m_MainWindowVM;

		public Command CheckEvbevanUpdateCommand { get; }

		public EvbevanUpdateManager(MainWindowVM pMainWindowVM)
		{
			m_MainWindowVM = pMainWindowVM;
			CheckEvbevanUpdateCommand = new Command(CheckEvbevanUpdate);
		}

		/// <summary>
		/// Deletes the whole temporary updater root and ignores any failure, for example a file
		/// that is still locked.
		/// </summary>
		void CleanUpdateDirectory()
		{
			try
			{
				AppDirectories.DeleteDirectory(AppDirectories.TempUpdaterRoot);
			}
			catch
			{
				// Nothing to do
			}
		}

		/// <summary>
		/// This is the command target for checks the user starts, so errors and "up to date" are
		/// always shown.
		/// </summary>
		void CheckEvbevanUpdate() { CheckEvbevanUpdate(true); }

		/// <summary>
		/// Walks the versions newer than the running one in ascending order and skips betas unless
		/// the configuration allows them. The last accepted version becomes the target, and the
		/// update is mandatory if any accepted version is mandatory. Example: running 1.0 with feed
		/// entries 1.1 (mandatory), 1.2 (beta) and 1.3, with betas off, gives target 1.3 and
		/// mandatory true.
		/// </summary>
		EvbevanCheckUpdateResult GetCheckUpdateResult(EvbevanUpdateInfo pUpdateInfo)
		{
			Version currentVersion = App.Version;
			EvbevanUpdateVersionInfo lastVersionInfo = null;
			bool isMandatory = false;
			foreach (EvbevanUpdateVersionInfo versionInfo in pUpdateInfo.VersionHistory.Where(x => x.Version > currentVersion).OrderBy(x => x.Version))
			{
				if (!versionInfo.IsBetaVersion || EvbevanConfiguration.Current.AllowBetaUpdate)
				{
					lastVersionInfo = versionInfo;
					if (versionInfo.IsMandatory)
					{
						isMandatory = true;
					}
				}
			}
			// If no version was accepted, IsUpdateAvailable is false and the version, archive URL
			// and file name are null. The updater URL and file name come from the feed root in
			// either case.
			return new EvbevanCheckUpdateResult(lastVersionInfo != null, lastVersionInfo?.Version
				, isMandatory, pUpdateInfo.UpdaterArchiveUrl, pUpdateInfo.UpdaterApplicationFileName
				, lastVersionInfo?.UpdateArchiveUrl, lastVersionInfo?.ApplicationFileName);
		}

		void LaunchUpdateProcess(EvbevanCheckUpdateResult pCheckUpdateResult)
		{
			// Deleting the *.config files in the application directory resets the saved settings.
			// If this fails, an error is shown but the update still proceeds.
			if (m_MainWindowVM.ShowYesNo(Texts.MSG_EVBEVAN_UPDATE_RESTORE_PARAMS_CONFIRM) == MessageBoxResult.Yes)
			{
				try
				{
					foreach (string configPath in Directory.GetFiles(AppDirectories.GetApplicationDirectory(), "*.config"))
					{
						File.Delete(configPath);
					}
				}
				catch (Exception ex)
				{
					m_MainWindowVM.ShowError(Texts.MSG_EVBEVAN_UPDATE_RESTORE_PARAMS_ERROR, ex.Message);
				}
			}
			string updaterRoot = AppDirectories.TempUpdaterRoot;
			DirectoryInfo updaterDirectoryInfo = new DirectoryInfo(
				Path.Combine(updaterRoot, $"Updater_{DateTime.Now:yyyyMMddHHmmssff}"));
			FileInfo updaterArchiveFileInfo = new FileInfo(updaterDirectoryInfo.FullName + ".zip");
			BackgroundWorkerkHelper.StartNew(
				delegate
				{
					try
					{
						// Clearing the root and then recreating it leaves the updater folder
						// computed above absent, so the extraction does not collide with an
						// earlier run.
						CleanUpdateDirectory();
						Directory.CreateDirectory(updaterRoot);
						using (WebClient client = WebHelper.GetNewWebClient())
						{
							client.DownloadFile(new Uri(pCheckUpdateResult.UpdaterArchiveUrl), updaterArchiveFileInfo.FullName);
						}
						ZipFile.ExtractToDirectory(updaterArchiveFileInfo.FullName, updaterDirectoryInfo.FullName);
					}
					finally
					{
						// Refresh is needed because FileInfo caches Exists. The zip is removed
						// whether or not the download and extraction succeeded.
						updaterArchiveFileInfo.Refresh();
						if (updaterArchiveFileInfo.Exists)
						{
							updaterArchiveFileInfo.Delete();
						}
					}
				},
				delegate (object sender, RunWorkerCompletedEventArgs args)
				{
					// A failed mandatory update closes the application. A failed optional update
					// restores the normal busy-free state instead.
					if (args.Error != null)
					{
						m_MainWindowVM.ShowError(Texts.MSG_CHECK_EVBEVAN_UPDATE_ERROR, args.Error.Message);
						if (pCheckUpdateResult.IsMandatory)
						{
							Application.Current?.Shutdown();
						}
						else
						{
							CleanUpdateDirectory();
							m_MainWindowVM.IsBusy = false;
							m_MainWindowVM.ForceRefreshAdbDevices();
						}
					}
					else
					{
						try
						{
							updaterDirectoryInfo.Refresh();
							FileSystemInfo[] fileSystemInfos = updaterDirectoryInfo.GetFileSystemInfos();
							// If the archive wraps everything in a single top-level folder, that
							// folder is used as the updater root.
							if (fileSystemInfos.Length == 1 && fileSystemInfos[0] is DirectoryInfo updaterSubDirectoryInfo)
							{
								updaterDirectoryInfo = updaterSubDirectoryInfo;
							}
							string updaterExePath = Path.Combine(updaterDirectoryInfo.FullName, pCheckUpdateResult.UpdaterApplicationFileName);
							// The three arguments are URL-encoded and joined with spaces, so a
							// space inside a path does not split one argument into two.
							string updateArchiveUrl = WebHelper.UrlEncode(pCheckUpdateResult.UpdateArchiveUrl);
							string applicationDirectory = WebHelper.UrlEncode(AppDirectories.GetApplicationDirectory());
							string updateApplicationFileName = WebHelper.UrlEncode(pCheckUpdateResult.UpdateApplicationFileName);
							string arguments = $"{updateArchiveUrl} {applicationDirectory} {updateApplicationFileName}";
							Process.Start(new ProcessStartInfo()
							{
								FileName = updaterExePath,
								WorkingDirectory = Path.GetDirectoryName(updaterDirectoryInfo.FullName),
								Arguments = arguments,
								UseShellExecute = true
							});
							// On success, IsBusy is never reset because the application exits
							// right after starting the updater.
							Application.Current?.Shutdown();
						}
						catch (Exception ex)
						{
							m_MainWindowVM.ShowError(Texts.MSG_CHECK_EVBEVAN_UPDATE_ERROR, ex.Message);
							if (pCheckUpdateResult.IsMandatory)
							{
								Application.Current?.Shutdown();
							}
							else
							{
								CleanUpdateDirectory();
								m_MainWindowVM.IsBusy = false;
								m_MainWindowVM.ForceRefreshAdbDevices();
							}
						}
					}
				});
		}

		public void CheckEvbevanUpdate(bool pShowMessages)
		{
			m_MainWindowVM.IsBusy = true;
			BackgroundWorkerkHelper.StartNew(
				delegate (object sender, DoWorkEventArgs args)
				{
					using (WebClient client = WebHelper.GetNewWebClient())
					{
						// This runs on the worker thread. A failed download or a failed parse
						// surfaces as args.Error in the completion callback.
						EvbevanUpdateInfo updateInfo = SerializationHelper.DeserializeJson<EvbevanUpdateInfoDTO>(client.DownloadString(new Uri(URL.EVBEVAN_UPDATE_INFO))).ToUpdateInfo();
						args.Result = GetCheckUpdateResult(updateInfo);
					}
				},
				delegate (object sender, RunWorkerCompletedEventArgs args)
				{
					if (args.Error != null)
					{
						// Automatic checks pass false, so they fail silently.
						if (pShowMessages)
						{
							m_MainWindowVM.ShowError(Texts.MSG_CHECK_EVBEVAN_UPDATE_ERROR, args.Error.Message);
						}
					}
					else
					{
						if (args.Result is EvbevanCheckUpdateResult checkUpdateResult)
						{
							if (checkUpdateResult.IsUpdateAvailable)
							{
								if (checkUpdateResult.IsMandatory)
								{
									// Declining a mandatory update shuts the application down.
									// Both branches return before the cleanup at the end, because
									// LaunchUpdateProcess then owns the busy state and the folder.
									if (m_MainWindowVM.ShowYesNo(Texts.MSG_CHECK_EVBEVAN_UPDATE_MANDATORY_CONFIRM, checkUpdateResult.UpdateVersion?.ToString()) == MessageBoxResult.Yes)
									{
										LaunchUpdateProcess(checkUpdateResult);
									}
									else
									{
										Application.Current?.Shutdown();
									}
									return;
								}
								else if (m_MainWindowVM.ShowYesNo(Texts.MSG_CHECK_EVBEVAN_UPDATE_FACULTATIVE_CONFIRM, checkUpdateResult.UpdateVersion?.ToString()) == MessageBoxResult.Yes)
								{
									LaunchUpdateProcess(checkUpdateResult);
									return;
								}
							}
							else if (pShowMessages)
							{
								m_MainWindowVM.ShowInformation(Texts.MSG_CHECK_EVBEVAN_UPDATE_UP_TO_DATE);
							}
						}
						else if (pShowMessages)
						{
							m_MainWindowVM.ShowError(Texts.MSG_CHECK_EVBEVAN_UPDATE_ERROR, "Result is null");
						}
					}
					// This point is reached on error, when the application is up to date, when an
					// optional update is declined, or when the result is missing.
					CleanUpdateDirectory();
					m_MainWindowVM.IsBusy = false;
					m_MainWindowVM.ForceRefreshAdbDevices();
				});
		}

	}

	/// <summary>
	/// Holds one immutable entry of the feed's version history.
	/// </summary>
	public class EvbevanUpdateVersionInfo
	{

		public Version Version { get; }
		public bool IsBetaVersion { get; }
		public bool IsMandatory { get; }
		public string UpdateArchiveUrl { get; }
		public string ApplicationFileName { get; }

		public EvbevanUpdateVersionInfo(Version pVersion, bool pIsBetaVersion, bool pIsMandatory
			, string pUpdateArchiveUrl, string pApplicationFileName)
		{
			Version = pVersion;
			IsBetaVersion = pIsBetaVersion;
			IsMandatory = pIsMandatory;
			UpdateArchiveUrl = pUpdateArchiveUrl;
			ApplicationFileName = pApplicationFileName;
		}

	}

	public class EvbevanUpdateInfo
	{

		public EvbevanUpdateVersionInfo[] VersionHistory { get; }
		public string UpdaterArchiveUrl { get; }
		public string UpdaterApplicationFileName { get; }

		public EvbevanUpdateInfo(EvbevanUpdateVersionInfo[] pVersionHistory, string pUpdaterArchiveUrl, string pUpdaterApplicationFileName)
		{
			VersionHistory = pVersionHistory;
			UpdaterArchiveUrl = pUpdaterArchiveUrl;
			UpdaterApplicationFileName = pUpdaterApplicationFileName;
		}

	}

	/// <summary>
	/// Holds the outcome of GetCheckUpdateResult, which pairs the chosen version's archive with the
	/// updater that installs it.
	/// </summary>
	public class EvbevanCheckUpdateResult
	{

		public bool IsUpdateAvailable { get; }
		public Version UpdateVersion { get; }
		public bool IsMandatory { get; }
		public string UpdaterArchiveUrl { get; }
		public string UpdaterApplicationFileName { get; }
		public string UpdateArchiveUrl { get; }
		public string UpdateApplicationFileName { get; }

		public EvbevanCheckUpdateResult(bool pIsUpdateAvailable, Version pUpdateVersion, bool pIsMandatory
			, string pUpdaterArchiveUrl, string pUpdaterApplicationFileName, string pUpdateArchiveUrl, string pUpdateApplicationFileName)
		{
			IsUpdateAvailable = pIsUpdateAvailable;
			UpdateVersion = pUpdateVersion;
			IsMandatory = pIsMandatory;
			UpdaterArchiveUrl = pUpdaterArchiveUrl;
			UpdaterApplicationFileName = pUpdaterApplicationFileName;
			UpdateArchiveUrl = pUpdateArchiveUrl;
			UpdateApplicationFileName = pUpdateApplicationFileName;
		}

	}

}
