/*
 * Lists the logcat priorities from most to least verbose and maps each one to the single letter
 * used in filter expressions, so Warning gives W, as in *:W.
 */
namespace Evdeza.Processes.External.ADB
{
	//====================================================================================================
	/**
	 * Represents a log level for ADB logcat.
	 * For more information, go to: https://developer.android.com/studio/command-line/logcat#filteringOutput
	 */
	public enum AdbLogcatLevel
	{
		Verbose,
		Debug,
		Info,
		Warning,
		Error,
		Fatal,
		Silent
	}

	//--------------------------------------------------

	/**
	 * Extensions for <see cref="AdbLogcatLevel"/>.
	 */
	public static class AdbLogcatLevelExtensions
	{
		//--------------------------------------------------

		/**
		 * Converts a logcat level to a logcat command parameter.
		 */
		public static string ToParameter(this AdbLogcatLevel pLogcatLevel)
		{
			// A value outside the seven members, such as a cast integer, falls through to an empty
			// string, which leaves a filter like "*:" with no letter.
			switch (pLogcatLevel)
			{
				case AdbLogcatLevel.Verbose: return "V";
				case AdbLogcatLevel.Debug:   return "D";
				case AdbLogcatLevel.Info:    return "I";
				case AdbLogcatLevel.Warning: return "W";
				case AdbLogcatLevel.Error:   return "E";
				case AdbLogcatLevel.Fatal:   return "F";
				case AdbLogcatLevel.Silent:  return "S";
			}
			return string.Empty;
		}

		//--------------------------------------------------
	}
}
