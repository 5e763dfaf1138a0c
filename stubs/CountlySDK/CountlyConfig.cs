// Stand-in for the CountlySDK package, written from RenlaRa's callers; it sends nothing.

namespace CountlySDK.Entities;

/// <summary>Settings handed to Countly.Instance.Init; member names as the callers spell them.</summary>
public class CountlyConfig
{
    public string? serverUrl { get; set; }
    public string? appKey { get; set; }
    public string? appVersion { get; set; }
    public string? developerProvidedDeviceId { get; set; }
    public bool consentRequired { get; set; }
}

/// <summary>Key/value pairs attached to an event.</summary>
public class Segmentation
{
    private readonly Dictionary<string, string> _values = new();

    /// <summary>Adds or replaces one segment value.</summary>
    public void Add(string key, string value)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        _values[key] = value;
    }

    /// <summary>The segment values added so far.</summary>
    public IReadOnlyDictionary<string, string> Values => _values;
}
