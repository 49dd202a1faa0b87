/*
 * Names the device types, with Unknown as the default zero value.
 */
namespace Evbevan.Devices
{
    public enum EvdezaAdbDeviceType
    {
        Unknown,
        Pico,
        OculusGo
    }
}
