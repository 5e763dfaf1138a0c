/*
 * Supplies stored market data API keys by reading each encrypted value from desktop settings and
 * decrypting it on request. Each getter returns null for a null, empty or whitespace-only setting
 * and skips decryption in that case.
 */
using RenlaRa.Application.Investments.Services;

namespace RenlaRa.Desktop.Services;

public class MarketDataSettingsProvider : IMarketDataSettingsProvider
{
    private readonly IDesktopSettingsService _settingsService;
    private readonly IApiKeyEncryptionService _encryptionService;

    public MarketDataSettingsProvider(
        IDesktopSettingsService settingsService,
        IApiKeyEncryptionService encryptionService)
    {
        _settingsService = settingsService;
        _encryptionService = encryptionService;
    }

    public string? GetAlphaVantageApiKey()
    {
        var encrypted = _settingsService.AlphaVantageApiKey;
        // The value is decrypted on every call and nothing is cached, so a changed setting is seen
        // on the next read.
        return string.IsNullOrWhiteSpace(encrypted) ? null : _encryptionService.Decrypt(encrypted);
    }

    public string? GetCryptoCompareApiKey()
    {
        var encrypted = _settingsService.CryptoCompareApiKey;
        return string.IsNullOrWhiteSpace(encrypted) ? null : _encryptionService.Decrypt(encrypted);
    }

    public string? GetMoralisApiKey()
    {
        var encrypted = _settingsService.MoralisApiKey;
        return string.IsNullOrWhiteSpace(encrypted) ? null : _encryptionService.Decrypt(encrypted);
    }

    public string? GetBlockchairApiKey()
    {
        var encrypted = _settingsService.BlockchairApiKey;
        // Uses the same null-or-decrypt rule as the other getters.
        return string.IsNullOrWhiteSpace(encrypted) ? null : _encryptionService.Decrypt(encrypted);
    }
}
