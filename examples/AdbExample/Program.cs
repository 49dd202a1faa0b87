// Lists the connected headsets through the EvdezaProcessesExternal library and, for each, prints
// its state, battery, MAC address and company app, then takes a screenshot into the Screenshots
// folder beside the program.
using System;
using System.IO;
using Evdeza.Processes.External.ADB;
using Evbevan.Devices;

AdbProcessLauncher adb = new AdbProcessLauncher();
string screenshots = Path.Combine(AppContext.BaseDirectory, "Screenshots");

foreach (AdbDevice connected in adb.GetConnectedDevices())
{
    EvdezaAdbDevice device = new EvdezaAdbDevice(connected);
    Console.WriteLine($"{device.Serial}: {device.TypeLabel} {device.Model}, {device.StateLabel}");
    if (!device.IsOperational)
    {
        continue;
    }

    AdbDeviceBatteryStatus battery = adb.GetBatteryStatus(device);
    Console.WriteLine($"  battery {battery.Level} %, {battery.Temperature} °C{(battery.IsCharging ? ", charging" : string.Empty)}");
    Console.WriteLine($"  MAC {adb.GetMacAddress(device)}");
    Console.WriteLine(adb.HasInstalledPackage(device, device.EvdezaPackageName)
        ? $"  {device.EvdezaPackageName} {adb.GetApplicationVersion(device, device.EvdezaPackageName)}"
        : $"  {device.EvdezaPackageName} not installed");

    string headsetFile = "sdcard/Evbevan/Screenshots/example.png";
    string localFile = Path.Combine(screenshots, device.Serial + ".png");
    adb.CreateDirectoryHierarchy(device, Path.GetDirectoryName(headsetFile));
    adb.TakeScreenshot(device, headsetFile).ThrowIfError();
    adb.CopyFromDevice(device, headsetFile, localFile).ThrowIfError();
    adb.DeleteFile(device, headsetFile).ThrowIfError();
    Console.WriteLine($"  screenshot {localFile}");
}
