namespace RenlaRa.Infrastructure.Banking.SimpleFin;

public class SimpleFinOptions
{
    /// <summary>
    /// Configuration path the options bind from, read as nested section SimpleFin under Banking.
    /// </summary>
    public const string SectionName = "Banking:SimpleFin";

    /// <summary>Base URL of the SimpleFIN Bridge.</summary>
    public string BridgeUrl { get; set; } = "https://beta-bridge.simplefin.org";

    /// <summary>
    /// Request timeout in seconds; 30 gives a 30-second limit.
    /// </summary>
    public int TimeoutSeconds { get; set; } = 30;

    /// <summary>Enable or disable the SimpleFIN adapter.</summary>
    public bool Enabled { get; set; } = true;
}
