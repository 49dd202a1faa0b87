namespace Evbevan.DTO
{
    /// <summary>
    /// The company app's configuration, as the JSON that the headset app reads.
    /// </summary>
    public class EvdezaAppConfigurationDTO
    {
        public bool isDebugMode;
        public bool isCongressMode;
    }
}
