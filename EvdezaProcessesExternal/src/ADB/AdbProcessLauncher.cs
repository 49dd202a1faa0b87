/*
 * Turns device operations into command lines for the adb binary and runs each one through the base
 * launcher. It mostly returns the raw ProcessResponse and parses output only for device lists,
 * battery, MAC address, package presence and version. Every device command passes through
 * GetCommandForDevice, which adds -s and the serial, and paths pass through NormalizePath. Package
 * names must match a letters, digits, underscore and dot pattern before they reach a command line,
 * and paths given to the device shell go through QuoteShellArgument. Only StartLogcat returns a
 * running process; every other call blocks until adb exits.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Evdeza.Processes.External.ADB
{
	//====================================================================================================
	/**
	 * Wrapper for the ADB (Android Debug Bridge) command-line utility.
	 * For more information, go to: https://developer.android.com/studio/command-line/adb
	 */
	public class AdbProcessLauncher : ExternalProcessLauncher
	{
		//--------------------------------------------------

		public const string PROCESS_PATH = "ExternalProcesses/adb.exe";

		/// <summary>
		/// Path segment that CreateDirectoryHierarchy skips, compared without case.
		/// </summary>
		public const string SdCardRoot = "sdcard";
		
		private const string PATH_SEPARATOR = "/";

		/// <summary>
		/// Anchored at both ends, so a single space, quote or slash rejects the whole name.
		/// </summary>
		private static readonly Regex PackageNameRegex = new Regex("^[A-Za-z0-9_.]+$");

		//--------------------------------------------------

		protected override string ProcessBinaryPath => PROCESS_PATH;
		
		//--------------------------------------------------

		/**
		 * Gets whether the given package name only holds characters allowed in a package name.
		 */
		private static bool IsValidPackageName(string pApplicationPackageName)
		{
			return !string.IsNullOrEmpty(pApplicationPackageName) && PackageNameRegex.IsMatch(pApplicationPackageName);
		}

		/**
		 * Quotes the given value as a single argument for the device's shell,
		 * then wraps it for the local command-line.
		 */
		private static string QuoteShellArgument(string pValue)
		{
			// Quotes on two layers. For the device shell, the value is wrapped in single quotes
			// and each ' inside it becomes '\'' (close, escaped quote, reopen). The result is then
			// wrapped in double quotes for the local command line, with inner double quotes
			// escaped. For example, it's becomes 'it'\''s' and then "'it'\''s'".
			string shellQuoted = "'" + (pValue ?? string.Empty).Replace("'", "'\\''") + "'";
			return "\"" + shellQuoted.Replace("\"", "\\\"") + "\"";
		}

		/**
		 * Normalizes a path for the command-line.
		 */
		public string NormalizePath(string pPath)
		{
			// Only turns backslashes into slashes, and null into empty; a\b\c.txt becomes
			// a/b/c.txt.
			return pPath?.Replace("\\", "/") ?? string.Empty;
		}

		/**
		 * Prepends the given device's serial to the given command if it's not empty/<see langword="null"/>.
		 */
		public string GetCommandForDevice(AdbDevice pDevice, string pCommand)
		{
			// A null device or an empty serial sends the command unchanged, and adb then chooses
			// the device itself.
			return string.IsNullOrEmpty(pDevice?.Serial) ? pCommand : "-s " + pDevice?.Serial + " " + pCommand;
		}

		/**
		 * Tells the ADB utility to kill its server.
		 */
		public ProcessResponse KillServer()
		{
			return this.GetNewProcessResponse("kill-server");
		}

		/**
		 * Gets the list of all the devices currently connected via ADB.
		 */
		public AdbDevice[] GetConnectedDevices()
		{
			// Removes carriage returns, splits on line feeds and keeps only the lines that parse
			// as devices, so the header line and anything else unparsable drop out.
			return this.GetNewProcessResponse("devices -l").Output.Replace("\r", string.Empty).Split(new []{ '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => AdbDevice.GetFromAdbDeviceLine(x)).Where(x => x != null).ToArray();
		}

		/**
		 * Creates a new directory at the given path on the given device.
		 */
		public ProcessResponse CreateDirectory(AdbDevice pDevice, string pDirectoryPath)
		{
			return this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "shell mkdir " + QuoteShellArgument(this.NormalizePath(pDirectoryPath))));
		}

		/**
		 * Creates each directories of a hierarchy at the given path on the given device.
		 */
		public ProcessResponse CreateDirectoryHierarchy(AdbDevice pDevice, string pDirectoryPath)
		{
			// Splits on / and drops empty parts, so leading, trailing or doubled slashes produce
			// no empty names.
			string[] directoryNames = this.NormalizePath(pDirectoryPath).Split(new string[]{ PATH_SEPARATOR }, System.StringSplitOptions.RemoveEmptyEntries);

			// Stays the default value, with null Output and Error, when there are no segments or
			// the only segment is sdcard.
			ProcessResponse response = default(ProcessResponse);

			string path = string.Empty;
			foreach (string currentDirectoryName in directoryNames)
			{
				// Path.Combine joins with a backslash, which NormalizePath turns back into /;
				// sdcard/a/b runs mkdir for sdcard/a and then for sdcard/a/b.
				path = this.NormalizePath(Path.Combine(path, currentDirectoryName));

				if (currentDirectoryName.ToLower() != SdCardRoot.ToLower())
				{
					// Only the last mkdir's response is returned, so errors from earlier levels,
					// such as a directory that already exists, are not reported.
					response = this.CreateDirectory(pDevice, path);
				}
			}

			return response;
		}

		/**
		 * Copies the file/directory at the given path on the given device to the given destination path.
		 */
		public ProcessResponse CopyFromDevice(AdbDevice pDevice, string pDevicePath, string pDestinationPath)
		{
			// First, we make sure the destination directory exists.
			string destinationDirectoryPath = Path.GetDirectoryName(pDestinationPath);
			// A bare file name has no directory part, so no local directory is created.
			if (!string.IsNullOrEmpty(destinationDirectoryPath))
			{
				DirectoryInfo destinationDirectory = new DirectoryInfo(destinationDirectoryPath);
				if (!destinationDirectory.Exists)
				{
					destinationDirectory.Create();
				}
			}

			// Now, we can pull the file(s).
			return this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "pull \"" + this.NormalizePath(pDevicePath) + "\" \"" + this.NormalizePath(pDestinationPath) + "\""));
		}

		/**
		 * Copies the file/directory at the given local path to the given destination path on the given device.
		 */
		public ProcessResponse CopyToDevice(AdbDevice pDevice, string pLocalPath, string pDestinationPath)
		{
			// push and pull take the paths as adb arguments, not as a device shell command, so the
			// paths get only plain double quotes.
			return this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "push \"" + this.NormalizePath(pLocalPath) + "\" \"" + this.NormalizePath(pDestinationPath) + "\""));
		}

		/**
		 * Removes the file at the given path on the given device.
		 * NOTE: The path cannot reference a directory.
		 */
		public ProcessResponse DeleteFile(AdbDevice pDevice, string pFilePath)
		{
			// rm receives one shell-quoted argument, so spaces in the path do not split it into
			// several names.
			return this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "shell rm " + QuoteShellArgument(this.NormalizePath(pFilePath))));
		}

		/**
		 * Gets the current battery status of the given device.
		 */
		public AdbDeviceBatteryStatus GetBatteryStatus(AdbDevice pDevice)
		{
			// The whole dumpsys command is quoted for the device shell; AdbDeviceBatteryStatus
			// does the parsing and returns null when adb printed nothing.
			return AdbDeviceBatteryStatus.GetFromAdbShellCommandOutput(this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "shell \"dumpsys battery\"")).Output);
		}

		/**
		 * Gets the MAC address of the given device.
		 */
		public string GetMacAddress(AdbDevice pDevice)
		{
			// Looks for wlan0 followed, on the same line or the next, by ether, six hex pairs and
			// then brd; if there is no match the result is empty.
			Regex addressRegex = new Regex("wlan0.+?(?:[\\n\\r]+)?.+?ether\\s(?<mac>(?:[0-9A-Fa-f]{2}[:-]){5}(?:[0-9A-Fa-f]{2}))\\sbrd", RegexOptions.IgnoreCase);
			return addressRegex.Match(this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "shell \"ip address\"")).Output?.Replace("\r", string.Empty) ?? string.Empty).Groups["mac"].Value ?? string.Empty;
		}

		/**
		 * Gets if a package with the given name is currently installed on the give device.
		 */
		public bool HasInstalledPackage(AdbDevice pDevice, string pApplicationPackageName)
		{
			// The check comes before the name goes into a command line and a regex, which leaves
			// the dot as the only character needing a regex escape.
			if (!IsValidPackageName(pApplicationPackageName))
			{
				return false;
			}

			// pm list packages treats the name as a filter that can also list longer names;
			// anchoring at the end of each line with Multiline stops com.a.b from matching a line
			// for com.a.bc.
			Regex installedPackageRegex = new Regex("package\\:" + pApplicationPackageName?.Replace(".", "\\.") + "$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			return installedPackageRegex.IsMatch(this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "shell pm list packages " + pApplicationPackageName)).Output?.Replace("\r", string.Empty) ?? string.Empty);
		}

		/**
		 * Gets the version of the given installed application (package name) from the given device.
		 */
		public string GetApplicationVersion(AdbDevice pDevice, string pApplicationPackageName)
		{
			// Invalid or uninstalled packages return empty without running dumpsys, at the cost of
			// one extra adb call per lookup.
			if (!this.HasInstalledPackage(pDevice, pApplicationPackageName))
			{
				return string.Empty;
			}
			
			Regex versionRegex = new Regex("versionName=\\s?(?<value>[^\\r\\n\\s]+)[\\r\\n\\s]?", RegexOptions.IgnoreCase);
			// grep runs on the device; only the first versionName value found is returned, or
			// empty when there is none.
			return versionRegex.Match(this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "shell \"dumpsys package " + pApplicationPackageName + " | grep versionName\"")).Output?.Replace("\r", string.Empty) ?? string.Empty).Groups["value"].Value ?? string.Empty;
		}

		/**
		 * Tells the given device to reboot.
		 */
		public ProcessResponse RebootDevice(AdbDevice pDevice)
		{
			return this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "reboot"));
		}

		/**
		 * Installs the given application (APK file) on the given device.
		 */
		public ProcessResponse InstallApplication(AdbDevice pDevice, string pApkPath, bool pAllowTestApk = false)
		{
			// The options come right after the serial, then the optional -t, and the double-quoted
			// APK path comes last.
			StringBuilder commandBuilder = new StringBuilder().Append(this.GetCommandForDevice(pDevice, "install -d -r"));

			if (pAllowTestApk)
			{
				commandBuilder.Append(" -t");
			}

			commandBuilder.Append(" \"" + this.NormalizePath(pApkPath) + "\"");

			return this.GetNewProcessResponse(commandBuilder.ToString());
		}

		/**
		 * Uninstalls the given installed application (with the given package name) from the given device.
		 */
		public ProcessResponse UninstallApplication(AdbDevice pDevice, string pApplicationPackageName)
		{
			if (!IsValidPackageName(pApplicationPackageName))
			{
				// A rejected name never reaches adb; this error text makes IsError true, so
				// ThrowIfError reports the rejection.
				return new ProcessResponse(string.Empty, "Invalid package name.");
			}

			return this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "uninstall " + pApplicationPackageName));
		}

		/**
		 * Stops the given installed application (with the given package name) on the given device.
		 */
		public ProcessResponse StopApplication(AdbDevice pDevice, string pApplicationPackageName)
		{
			if (!IsValidPackageName(pApplicationPackageName))
			{
				return new ProcessResponse(string.Empty, "Invalid package name.");
			}

			return this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "shell am force-stop " + pApplicationPackageName));
		}

		/**
		 * Tells the given device to create a screenshot.
		 */
		public ProcessResponse TakeScreenshot(AdbDevice pDevice, string pDestinationPath)
		{
			// NOTE: Screenshots can only be saved from the Sd card (or any other Mass Storage peripheral).
			// That means the destination path has to be relative to the Sd card root.
			return this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "shell screencap " + QuoteShellArgument(this.NormalizePath(pDestinationPath))));
		}
		
		/// <summary>
		/// With no apps given, one filter sets the level for every tag, so Warning gives *:W. With
		/// apps, every tag is first silenced with *:S and each name is then re-enabled, so Warning
		/// with App gives *:S App:W. The names are used as logcat tags exactly as given.
		/// </summary>
		private void AppendLogcatFilters(StringBuilder pCommandBuilder, AdbLogcatLevel pMinLogLevel, string[] pFilterApplications)
		{
			if (pFilterApplications == null || pFilterApplications.Length == 0)
			{
				// Set a default min level.
				pCommandBuilder.Append(" *:" + pMinLogLevel.ToParameter());
				return;
			}

			// Silence all apps on the device.
			pCommandBuilder.Append(" *:" + AdbLogcatLevel.Silent.ToParameter());

			// Start capturing logs for the supplied applications.
			foreach (string applicationName in pFilterApplications)
			{
				pCommandBuilder.Append(" " + applicationName + ":" + pMinLogLevel.ToParameter());
			}
		}

		/**
		 * Tells the given device to dump its log history to the given destination path.
		 */
		public ProcessResponse DumpLogcat(AdbDevice pDevice, string pDestinationPath, AdbLogcatLevel pMinLogLevel, params string[] pFilterApplications)
		{
			// -d dumps the existing log and exits, and logcat writes the -f file on the device, so
			// the path gets only plain double quotes.
			StringBuilder commandBuilder = new StringBuilder().Append(this.GetCommandForDevice(pDevice, "logcat -d -f \"" + NormalizePath(pDestinationPath) + "\""));
			this.AppendLogcatFilters(commandBuilder, pMinLogLevel, pFilterApplications);
			return this.GetNewProcessResponse(commandBuilder.ToString());
		}
		/// <summary>
		/// Verbose is the default, so every entry from the given apps, or from all tags when none
		/// are given, is dumped.
		/// </summary>
		public ProcessResponse DumpLogcat(AdbDevice pDevice, string pDestinationPath, params string[] pFilterApplications)
		{
			return this.DumpLogcat(pDevice, pDestinationPath, AdbLogcatLevel.Verbose, pFilterApplications);
		}

		/**
		 * Tells the given device to start logging.
		 */
		public Process StartLogcat(AdbDevice pDevice, AdbLogcatLevel pMinLogLevel, params string[] pFilterApplications)
		{
			StringBuilder commandBuilder = new StringBuilder().Append(this.GetCommandForDevice(pDevice, "logcat"));
			this.AppendLogcatFilters(commandBuilder, pMinLogLevel, pFilterApplications);
			// Returns while logcat is still running; the caller reads its StandardOutput and ends
			// it with Kill or KillRemainingProcesses.
			return this.StartNewProcess(commandBuilder.ToString());
		}
		public Process StartLogcat(AdbDevice pDevice, params string[] pFilterApplications)
		{
			return this.StartLogcat(pDevice, AdbLogcatLevel.Verbose, pFilterApplications);
		}

		/**
		 * Sends the wakeup keyevent to the given device.
		 */
		public ProcessResponse WakeUp(AdbDevice pDevice)
		{
			// Each key event is its own blocking adb call, and its response is returned without
			// being checked.
			return this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "shell input keyevent KEYCODE_WAKEUP"));
		}

		/**
		 * Sends the sleep keyevent to the given device.
		 */
		public ProcessResponse PutToSleep(AdbDevice pDevice)
		{
			return this.GetNewProcessResponse(this.GetCommandForDevice(pDevice, "shell input keyevent KEYCODE_SLEEP"));
		}
		
		//--------------------------------------------------
	}
}
