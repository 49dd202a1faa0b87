/*
 * Reads battery level, temperature and charging state from the battery dump text with three
 * separate regex searches and stores them in an immutable object. A value that is missing or fails
 * to parse becomes 0. Null is returned only for null or empty input.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Evdeza.Processes.External.ADB
{
	//====================================================================================================
	/**
	 * Represents the current status of an ADB device's battery.
	 */
	public class AdbDeviceBatteryStatus
	{
		//--------------------------------------------------
		
		/**
		 * Gets an <see cref="AdbDeviceBatteryStatus"/> object from the given text (probably from a 'shell dumpsys battery' command).
		 */
		public static AdbDeviceBatteryStatus GetFromAdbShellCommandOutput(string pOutput)
		{
			if (!string.IsNullOrEmpty(pOutput))
			{
				// Takes the first "level:", with an optional single space, up to the next
				// whitespace; IgnoreCase lets "Level:" match too.
				Regex levelRegex       = new Regex("level:\\s?(?<value>[^\\r\\n\\s]+)[\\r\\n\\s]?", RegexOptions.IgnoreCase | RegexOptions.Multiline);
				Regex temperatureRegex = new Regex("temperature:\\s?(?<value>[^\\r\\n\\s]+)[\\r\\n\\s]?", RegexOptions.IgnoreCase | RegexOptions.Multiline);
				// Charging is true only when "AC powered: true" or "USB powered: true" appears
				// somewhere in the text.
				Regex isChargingRegex  = new Regex("(AC|USB)\\spowered\\:\\s?true[\\r\\n\\s]?", RegexOptions.IgnoreCase | RegexOptions.Multiline);

				string rawLevel        = levelRegex.Match(pOutput).Groups["value"].Value;
				string rawTemperature  = temperatureRegex.Match(pOutput).Groups["value"].Value;
				bool isCharging        = isChargingRegex.Match(pOutput).Success;
				
				double level;
				// The invariant culture keeps "." as the decimal point whatever the machine's
				// locale is.
				bool parsedLevel = double.TryParse(rawLevel, NumberStyles.Number, CultureInfo.InvariantCulture, out level);

				double temperature;
				bool parsedTemperature = double.TryParse(rawTemperature, NumberStyles.Number, CultureInfo.InvariantCulture, out temperature);
				// The raw value is divided by ten, so 305 becomes 30.5; a failed parse leaves 0,
				// and 0 divided by ten stays 0.
				temperature /= 10;

				return new AdbDeviceBatteryStatus(parsedLevel ? level : 0, parsedTemperature ? temperature : 0, isCharging);
			}
			return null;
		}

		//--------------------------------------------------

		/**
		 * The current battery level (in percent).
		 */
		public double Level { get; }

		/**
		 * The current battery temperature (in °C).
		 */
		public double Temperature { get; }

		/**
		 * Whether the battery is currently charging.
		 */
		public bool IsCharging { get; }

		/**
		 * Constructs a new battery status from the given parameters.
		 */
		public AdbDeviceBatteryStatus(double pLevel, double pTemperature, bool pIsCharging)
		{
			this.Level = pLevel;
			this.Temperature = pTemperature;
			this.IsCharging = pIsCharging;
		}

		//--------------------------------------------------
	}
}
