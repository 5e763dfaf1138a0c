using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Infrastructure.Licensing.Configuration;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Keeps the license as license.json in the program's settings folder (the folder that holds
/// desktop-settings.json), or in <see cref="LicensingOptions.StorageDirectory"/> when set.
/// A loaded license counts only if its key or server certificate still validates against the
/// public key and it was activated on this machine; the terms are taken from the signed data,
/// not from the file.
/// </summary>
public sealed class LicenseStore : ILicenseStore
{
    private const string FileName = "license.json";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly ILicenseKeyValidator _validator;
    private readonly IMachineIdentifier _machineIdentifier;
    private readonly ILogger<LicenseStore> _logger;
    private readonly string _filePath;

    public LicenseStore(
        ILicenseKeyValidator validator,
        IMachineIdentifier machineIdentifier,
        ILogger<LicenseStore> logger,
        IOptions<LicensingOptions> options)
    {
        _validator = validator;
        _machineIdentifier = machineIdentifier;
        _logger = logger;
        var directory = string.IsNullOrWhiteSpace(options.Value.StorageDirectory)
            ? GetSettingsFolder()
            : options.Value.StorageDirectory;
        _filePath = Path.Combine(directory, FileName);
    }

    /// <inheritdoc />
    public async Task<StoredLicenseData?> LoadAsync()
    {
        if (!File.Exists(_filePath))
            return null;

        await using var stream = File.OpenRead(_filePath);
        var data = await JsonSerializer.DeserializeAsync<StoredLicenseData>(stream, JsonOptions);
        if (data is null)
            return null;

        var info = (data.Certificate is null ? null : _validator.Validate(data.Certificate))
                   ?? _validator.Validate(data.LicenseKey);
        if (info is null)
        {
            _logger.LogWarning("Stored license in {Path} carries no valid signature; ignoring it", _filePath);
            return null;
        }

        if (!string.Equals(data.MachineFingerprint, _machineIdentifier.GetFingerprint(), StringComparison.Ordinal))
        {
            _logger.LogWarning("Stored license in {Path} was activated on another machine; ignoring it", _filePath);
            return null;
        }

        return data with { LicenseInfo = info };
    }

    /// <inheritdoc />
    public async Task SaveAsync(StoredLicenseData data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);

        // Written to a temporary file first and moved into place, so a failed write never leaves
        // a half-written license. On Unix only the owner may read it.
        var tempPath = _filePath + "." + Path.GetRandomFileName();
        await using (var stream = File.Create(tempPath))
        {
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(tempPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            await JsonSerializer.SerializeAsync(stream, data, JsonOptions);
        }

        File.Move(tempPath, _filePath, overwrite: true);
    }

    /// <inheritdoc />
    public Task ClearAsync()
    {
        File.Delete(_filePath);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public bool Exists() => File.Exists(_filePath);

    private static string GetSettingsFolder()
    {
        // The same folder DesktopSettingsService uses for desktop-settings.json.
        string basePath;
        if (OperatingSystem.IsWindows())
        {
            basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
        else if (OperatingSystem.IsMacOS())
        {
            basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support");
        }
        else
        {
            var xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            basePath = !string.IsNullOrEmpty(xdg)
                ? xdg
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
        }

        return Path.Combine(basePath, "RenlaRa");
    }
}
