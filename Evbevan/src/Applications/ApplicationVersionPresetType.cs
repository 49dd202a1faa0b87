/*
 * Names the kinds of version preset, with Unknown as the default value.
 */
namespace Evbevan.Applications
{
    public enum ApplicationVersionPresetType
    {
        Unknown,
        Stable,
        Beta,
        LatestVersion,
        Custom
    }
}
