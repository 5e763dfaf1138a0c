/*
 * A view model for editing three market-data provider API keys, which are stored encrypted through
 * the settings service. On construction it decrypts each stored key into a plain bindable
 * property. A stored value that fails to decrypt is treated as plaintext: it is encrypted and
 * written back. Later edits re-encrypt the key and save it straight away. Each key also has a
 * masked display form, a show/hide toggle and a command that opens its provider's registration
 * page.
 */
using System;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Settings;

public partial class MarketDataSettingsViewModel : ViewModelBase
{
    private readonly IDesktopSettingsService _settingsService;
    private readonly IApiKeyEncryptionService _encryptionService;
    /// <summary>
    /// True only while LoadSettings assigns the keys, so the change handlers skip re-encrypting and
    /// saving values that just came from storage.
    /// </summary>
    private bool _isLoading;

    [ObservableProperty]
    private bool _showAlphaVantageApiKey;

    [ObservableProperty]
    private bool _showCryptoCompareApiKey;

    [ObservableProperty]
    private bool _showMoralisApiKey;

    private const string AlphaVantageRegistrationUrl = "https://www.alphavantage.co/support/#api-key";
    private const string CryptoCompareRegistrationUrl = "https://www.cryptocompare.com/cryptopian/api-keys";
    private const string MoralisRegistrationUrl = "https://admin.moralis.com/register";

    /// <summary>
    /// Computed from the raw key and not generated by the toolkit, so each key's change handler
    /// must raise its notification by hand.
    /// </summary>
    public string MaskedAlphaVantageApiKey => MaskApiKey(AlphaVantageApiKey);
    public string MaskedCryptoCompareApiKey => MaskApiKey(CryptoCompareApiKey);
    public string MaskedMoralisApiKey => MaskApiKey(MoralisApiKey);

    [ObservableProperty]
    private string _alphaVantageApiKey = string.Empty;

    [ObservableProperty]
    private string _cryptoCompareApiKey = string.Empty;

    [ObservableProperty]
    private string _moralisApiKey = string.Empty;

    public MarketDataSettingsViewModel(IDesktopSettingsService settingsService, IApiKeyEncryptionService encryptionService)
    {
        _settingsService = settingsService;
        _encryptionService = encryptionService;

        // Runs in the constructor, so the keys are already populated before any view binds to
        // them.
        LoadSettings();
    }

    private void LoadSettings()
    {
        _isLoading = true;
        try
        {
            AlphaVantageApiKey = MigrateAndDecryptApiKey(_settingsService.AlphaVantageApiKey, key
                => _settingsService.AlphaVantageApiKey = key, "AlphaVantage");
            CryptoCompareApiKey = MigrateAndDecryptApiKey(_settingsService.CryptoCompareApiKey, key
                => _settingsService.CryptoCompareApiKey = key, "CryptoCompare");
            MoralisApiKey = MigrateAndDecryptApiKey(_settingsService.MoralisApiKey, key
                => _settingsService.MoralisApiKey = key, "Moralis");
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Returns the usable plain key. A null or empty stored value gives an empty string.
    /// </summary>
    private string MigrateAndDecryptApiKey(string? storedKey, Action<string> saveBack, string providerName)
    {
        if (string.IsNullOrEmpty(storedKey))
            return string.Empty;

        try
        {
            return _encryptionService.Decrypt(storedKey);
        }
        catch
        {
            // Any exception from Decrypt ends up here. The stored value is taken as a plaintext
            // key, its encrypted form is saved through saveBack, and the plain value is returned
            // unchanged.
            Console.WriteLine($"[MarketDataSettingsVM] Migrating plaintext {providerName} API key to encrypted format");
            var encrypted = _encryptionService.Encrypt(storedKey);
            saveBack(encrypted);
            return storedKey;
        }
    }

    /// <summary>
    /// Example: a 12-character key gives its first 8 characters plus 4 asterisks. A 40-character
    /// key gives 8 characters plus 20 asterisks, because the asterisk count is capped.
    /// </summary>
    private static string MaskApiKey(string apiKey)
    {
        if (string.IsNullOrEmpty(apiKey))
            return string.Empty;

        // Show first 8 characters (prefix) and mask the rest
        if (apiKey.Length <= 8)
            return new string('*', apiKey.Length);

        return apiKey.Substring(0, 8) + new string('*', Math.Min(apiKey.Length - 8, 20));
    }

    partial void OnAlphaVantageApiKeyChanged(string value)
    {
        // Loaded values are already stored. Saving them again here would re-encrypt them
        // needlessly.
        if (_isLoading) return;
        OnPropertyChanged(nameof(MaskedAlphaVantageApiKey));
        // Every edit saves at once. An empty value is encrypted too, rather than cleared.
        _settingsService.AlphaVantageApiKey = _encryptionService.Encrypt(value);
    }

    partial void OnCryptoCompareApiKeyChanged(string value)
    {
        if (_isLoading) return;
        OnPropertyChanged(nameof(MaskedCryptoCompareApiKey));
        _settingsService.CryptoCompareApiKey = _encryptionService.Encrypt(value);
    }

    partial void OnMoralisApiKeyChanged(string value)
    {
        if (_isLoading) return;
        OnPropertyChanged(nameof(MaskedMoralisApiKey));
        _settingsService.MoralisApiKey = _encryptionService.Encrypt(value);
    }

    [RelayCommand]
    private void ToggleShowAlphaVantageApiKey() => ShowAlphaVantageApiKey = !ShowAlphaVantageApiKey;

    [RelayCommand]
    private void ToggleShowCryptoCompareApiKey() => ShowCryptoCompareApiKey = !ShowCryptoCompareApiKey;

    [RelayCommand]
    private void ToggleShowMoralisApiKey() => ShowMoralisApiKey = !ShowMoralisApiKey;

    [RelayCommand]
    private void OpenAlphaVantageHelp() => OpenUrl(AlphaVantageRegistrationUrl);

    [RelayCommand]
    private void OpenCryptoCompareHelp() => OpenUrl(CryptoCompareRegistrationUrl);

    [RelayCommand]
    private void OpenMoralisHelp() => OpenUrl(MoralisRegistrationUrl);

    private static void OpenUrl(string url)
    {
        try
        {
            // UseShellExecute lets the operating system open the address in its default handler.
            // Without it, the address would be started as an executable.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Failures are only logged, so a missing browser never breaks the settings page.
            Console.WriteLine($"[MarketDataSettingsVM] Failed to open URL {url}: {ex.Message}");
        }
    }
}
