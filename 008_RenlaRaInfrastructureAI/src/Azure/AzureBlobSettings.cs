namespace RenlaRa.Infrastructure.AI.Azure;

/// <summary>
/// Settings bound from the "AzureParserBlob" configuration section: the blob container that
/// shares published statement parsers.
/// </summary>
public class AzureBlobSettings
{
    /// <summary>Container address, e.g. https://{account}.blob.core.windows.net/parsers. Empty turns sharing off.</summary>
    public string ContainerUrl { get; set; } = string.Empty;

    /// <summary>Shared access signature (query string, with or without the leading '?'); needed to upload.</summary>
    public string SasToken { get; set; } = string.Empty;

    public int TimeoutSeconds { get; set; } = 30;
}
