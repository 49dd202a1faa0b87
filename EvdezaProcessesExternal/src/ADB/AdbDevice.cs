/*
 * Turns one line of the adb device list into an immutable device record: a serial, a connection
 * state and optional product, model and name. It compares records field by field.
 * GetFromAdbDeviceLine returns null for any line that does not begin with a serial followed by one
 * of the four known states, so callers can drop header and blank lines. All string fields are
 * empty rather than null.
 */
using System;
using System.Text.RegularExpressions;

namespace Evdeza.Processes.External.ADB
{
	//====================================================================================================
	/**
	 * Represents the state of an ADB device.
	 * For more information, go to: https://developer.android.com/studio/command-line/adb#devicestatus
	 */
	public enum AdbDeviceState
	{
		Unknown,
		Device,
		NoDevice,
		Offline,
		Unauthorized
	}
	
	//--------------------------------------------------
	
	/**
	 * Represents an Android device over an ADB connection.
	 */
	public class AdbDevice
	{
		//--------------------------------------------------
		
		private static AdbDeviceState GetStateFromAdbDeviceLineState(string pAdbDeviceLineState)
		{
			// Lowercases first, so Offline and OFFLINE map alike; null, empty and any other word
			// give Unknown.
			switch (pAdbDeviceLineState?.ToLower())
			{
				case "device":
					return AdbDeviceState.Device;
				
				case "no device":
					return AdbDeviceState.NoDevice;
				
				case "offline":
					return AdbDeviceState.Offline;
				
				case "unauthorized":
					return AdbDeviceState.Unauthorized;
				
				default:
				case null:
				case "":
					return AdbDeviceState.Unknown;
			}
		}
		
		/**
		 * Gets an <see cref="AdbDevice"/> from a raw ADB "device list" line.
		 */
		public static AdbDevice GetFromAdbDeviceLine(string pAdbDeviceLine)
		{
			if (!string.IsNullOrEmpty(pAdbDeviceLine))
			{
				// Needs a serial with no whitespace, then whitespace, then device, no device,
				// offline or unauthorized. The product, model and device parts are looked for
				// further along the line and may be absent. For example, "abc123   device
				// product:x_y" gives serial abc123 and state device.
				Regex regex = new Regex("^(?<serial>[^\\t\\s]+)[\\t\\s]+(?<state>device|no\\sdevice|offline|unauthorized)(?=$|[\\s\\t]+(?=.*product\\:(?<product>[^\\s\\t]+)))?(?=[\\s\\t]+(?=.*model\\:(?<model>[^\\s\\t]+)))?(?=$|[\\s\\t]+(?=.*device\\:(?<device>[^\\s\\t]+)))?");
				Match match = regex.Match(pAdbDeviceLine);

				if (match.Success)
				{
					// Underscores in product, model and name become spaces, so product:x_y is
					// stored as "x y".
					return new AdbDevice(
						match.Groups["serial"].Value,
						AdbDevice.GetStateFromAdbDeviceLineState(match.Groups["state"].Value),
						match.Groups["product"]?.Value?.Replace("_", " "),
						match.Groups["model"]?.Value?.Replace("_", " "),
						match.Groups["device"]?.Value?.Replace("_", " "));
				}
			}
			// Also reached for null or empty lines.
			return null;
		}
		
		//--------------------------------------------------

		/**
		 * The unique ID for this device.
		 */
		public string Serial { get; }

		/**
		 * The state of this devce.
		 * For more information, go to: https://developer.android.com/studio/command-line/adb#devicestatus
		 */
		public AdbDeviceState State { get; }
		
		/**
		 * The name of the product that is in use by this device.
		 */
		public string Product { get; }
		
		/**
		 * The model of this device.
		 */
		public string Model { get; }
		
		/**
		 * The name of this device.
		 */
		public string Name { get; }
		
		//--------------------------------------------------
		
		/**
		 * Constructs a new ADB device from the given parameters.
		 */
		public AdbDevice(string pSerial, AdbDeviceState pState, string pProduct, string pModel, string pName)
		{
			// Every string field is stored as empty instead of null, including fields copied from
			// a null device by the copy constructor.
			this.Serial  = pSerial ?? string.Empty;
			this.State   = pState;
			this.Product = pProduct ?? string.Empty;
			this.Model   = pModel ?? string.Empty;
			this.Name    = pName ?? string.Empty;
		}

		/**
		 * Constructs a new ADB device from another device's data.
		 */
		public AdbDevice(AdbDevice pOtherDevice)
			: this(pOtherDevice?.Serial, pOtherDevice?.State ?? AdbDeviceState.Unknown, pOtherDevice?.Product, pOtherDevice?.Model, pOtherDevice?.Name)
		{
		}
		
		//--------------------------------------------------
		// Operator overloads:

		public override bool Equals(object pOther)
		{
			// Every field must match, State included, so the same serial seen once as offline and
			// once as device compares unequal.
			return pOther is AdbDevice otherDevice
				&& this.Serial == otherDevice.Serial
				&& this.State == otherDevice.State
				&& this.Product == otherDevice.Product
				&& this.Model == otherDevice.Model
				&& this.Name == otherDevice.Name;
		}
		public override int GetHashCode()
		{
			// Built from the same fields as Equals, so equal records hash alike.
			return HashCode.Combine(this.Serial, this.State, this.Product, this.Model, this.Name);
		}

		public static bool operator == (AdbDevice pDeviceA, AdbDevice pDeviceB)
		{
			// object.Equals checks references and nulls first, so == never throws on null
			// operands.
			return object.Equals(pDeviceA, pDeviceB);
		}
		
		public static bool operator != (AdbDevice pDeviceA, AdbDevice pDeviceB)
		{
			return !(pDeviceA == pDeviceB);
		}
		
		//--------------------------------------------------
	}
}
