/*
 * Builds the command line for the screen-copy binary from optional settings and starts it without
 * waiting for it to end. It returns the running Process so the caller can watch the mirroring
 * window or close it.
 */
using System.Diagnostics;
using System.Text;
using Evdeza.Processes.External.ADB;

namespace Evdeza.Processes.External.ScreenCopy
{
	//====================================================================================================
	/**
	 * Wrapper for the scrcpy command-line utility.
	 * For more information, go to: https://github.com/Genymobile/scrcpy
	 */
	public class ScreenCopyProcessLauncher : ExternalProcessLauncher
	{
		//--------------------------------------------------

		public const string PROCESS_PATH = "ExternalProcesses/scrcpy.exe";

		//--------------------------------------------------

		protected override string ProcessBinaryPath => PROCESS_PATH;

		//--------------------------------------------------

		/**
		 * Opens the device's screen in a new process.
		 */
		public Process StartShareScreen(AdbDevice pDevice, string pWindowTitle = null, ScreenCopyCrop pCrop = null, int pMaxSize = 0, int pBitRate = 0, int pMaxFps = 0, string pEncoder = null, bool pBorderless = false, bool pFullscreen = false)
		{
			// --stay-awake is always passed; every other option is added only when it is set, so
			// zero, false or null leaves the tool's own default.
			StringBuilder commandBuilder = new StringBuilder().Append("--stay-awake");

			if (pDevice != null)
			{
				// A null device passes no -s serial, so the tool picks the device itself.
				commandBuilder.Append(" -s " + pDevice.Serial);
			}
			if (!string.IsNullOrEmpty(pWindowTitle))
			{
				// Double quotes inside the title are backslash-escaped so the title stays one
				// argument; My "Phone" becomes --window-title "My \"Phone\"".
				commandBuilder.Append(" --window-title \"" + pWindowTitle.Replace("\"", "\\\"") + "\"");
			}
			if (pCrop != null)
			{
				commandBuilder.Append($" --crop {pCrop.SizeX}:{pCrop.SizeY}:{pCrop.OffsetX}:{pCrop.OffsetY}");
			}
			if (pMaxSize > 0)
			{
				commandBuilder.Append($" --max-size {pMaxSize}");
			}
			if (pBitRate > 0)
			{
				// The bit rate gets an M suffix, so 8 becomes -b 8M.
				commandBuilder.Append($" -b {pBitRate}M");
			}
			if (pMaxFps > 0)
			{
				commandBuilder.Append($" --max-fps {pMaxFps}");
			}

			if (pBorderless)
			{
				commandBuilder.Append(" --window-borderless");
			}
			if (pFullscreen)
			{
				commandBuilder.Append(" --fullscreen");
			}

			if (!string.IsNullOrEmpty(pEncoder))
			{
				// The encoder name is appended exactly as given, without quotes.
				commandBuilder.Append(" --encoder " + pEncoder);
			}
			
			// Returns right after the start; the process stays in the launcher's list until it
			// exits or KillRemainingProcesses runs.
			return this.StartNewProcess(commandBuilder.ToString());
		}

		//--------------------------------------------------
	}
}
