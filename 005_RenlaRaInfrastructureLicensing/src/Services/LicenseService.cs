/*
 * Manages the license for this machine. It loads the saved license record once, activates keys by
 * combining an offline key check with a server call, checks in with the server from time to time,
 * and clears everything on deactivation. The saved record, the cached license info and the cached
 * status are state shared by every operation. Each change is written through the store before
 * those fields are updated. EvaluateStatus derives the status from revocation, from expiry plus a
 * configured grace period, and from version bounds, and the tier getters fall back to Free for
 * Expired, Free and Revoked.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Infrastructure.Licensing.Configuration;
using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Orchestrates license activation, validation, and lifecycle management.
/// </summary>
public sealed class LicenseService : ILicenseService
{
    private readonly ILicenseKeyValidator _keyValidator;
    private readonly IMachineIdentifier _machineIdentifier;
    private readonly ILicenseStore _licenseStore;
    private readonly ILicenseApiClient _apiClient;
    private readonly ILogger<LicenseService> _logger;
    private readonly LicensingOptions _options;
    /// <summary>
    /// Holds the last record loaded from or written to the store. Null means no license, which
    /// ValidateAsync reports as Free and CheckInAsync skips.
    /// </summary>
    private StoredLicenseData? _storedData;
    /// <summary>
    /// Kept in step with _storedData.LicenseInfo: CheckInAsync replaces both only when the server
    /// sends new info.
    /// </summary>
    private LicenseInfo? _currentLicenseInfo;
    /// <summary>
    /// Set in the finally block, so a failed load is not retried and repeat calls return at once.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Starts as Free, so GetStatus and GetCurrentTier report Free before any initialization.
    /// </summary>
    private LicenseStatus _currentStatus = LicenseStatus.Free;

    public LicenseService(
        ILicenseKeyValidator keyValidator,
        IMachineIdentifier machineIdentifier,
        ILicenseStore licenseStore,
        ILicenseApiClient apiClient,
        ILogger<LicenseService> logger,
        IOptions<LicensingOptions> options)
    {
        _keyValidator = keyValidator;
        _machineIdentifier = machineIdentifier;
        _licenseStore = licenseStore;
        _apiClient = apiClient;
        _logger = logger;
        // The options value is captured once here, and every grace and check-in calculation uses
        // this copy.
        _options = options.Value;
    }

    /// <inheritdoc />
    public async Task InitializeAsync()
    {
        if (_initialized)
            return;

        try
        {
            // A null result means nothing was saved, which is handled by the else branch.
            _storedData = await _licenseStore.LoadAsync();

            if (_storedData is not null)
            {
                _currentLicenseInfo = _storedData.LicenseInfo;
                // The status is evaluated against the current clock and app version, so a saved
                // license can load as GracePeriod or Expired.
                _currentStatus = EvaluateStatus(_storedData);

                _logger.LogInformation(
                    "License loaded: Tier={Tier}, Status={Status}, ExpiresAt={ExpiresAt}",
                    _currentLicenseInfo.Tier, _currentStatus, _currentLicenseInfo.ExpiresAt);
            }
            else
            {
                _currentStatus = LicenseStatus.Free;
                _logger.LogInformation("No stored license found. Running in Free tier");
            }
        }
        catch (Exception ex)
        {
            // Any failure during loading is logged and swallowed, so callers get a Free-tier
            // service instead of an exception.
            _logger.LogError(ex, "Error initializing license service");
            _currentStatus = LicenseStatus.Free;
        }
        finally
        {
            _initialized = true;
        }
    }

    /// <inheritdoc />
    public async Task<LicenseActivationResult> ActivateAsync(
        string licenseKey, CancellationToken cancellationToken = default)
    {
        try
        {
            // Step 1: Validate format and signature offline
            var offlineInfo = _keyValidator.Validate(licenseKey);

            // Validate returns null when the offline check fails. A key with a valid format still
            // goes on to the server, which then decides alone.
            if (offlineInfo is null)
            {
                // Try to validate online only (might be a format the client doesn't know yet)
                if (!_keyValidator.IsValidFormat(licenseKey))
                {
                    // Only keys that fail both the offline check and the format check are rejected
                    // without contacting the server.
                    return new LicenseActivationResult
                    {
                        Success = false,
                        Message = "Invalid license key format. Keys should start with 'OL-'.",
                        ErrorCode = "INVALID_FORMAT"
                    };
                }

                _logger.LogDebug("Offline validation failed, attempting server-only activation");
            }

            // Check expiry from offline parse
            if (offlineInfo?.ExpiresAt.HasValue == true && offlineInfo.ExpiresAt.Value < DateTimeOffset.UtcNow)
            {
                // Activation applies no grace period: a key that expired yesterday is rejected
                // here, while EvaluateStatus would still report GracePeriod for an existing
                // license.
                return new LicenseActivationResult
                {
                    Success = false,
                    Message = "This license key has expired.",
                    Status = LicenseStatus.Expired,
                    ErrorCode = "EXPIRED"
                };
            }

            // Step 2: Get machine fingerprint
            var machineInfo = _machineIdentifier.GetMachineInfo();

            // Step 3: Contact server for activation
            var request = new ActivationRequest
            {
                LicenseKey = licenseKey,
                MachineInfo = machineInfo,
                AppVersion = GetAppVersion()
            };

            // A null response means the server could not be reached. A non-null response with
            // Success false is a rejection.
            var response = await _apiClient.ActivateAsync(request, cancellationToken);

            if (response is not null)
            {
                // Server responded
                if (!response.Success)
                {
                    // A server rejection wins even when the offline check passed. The server's
                    // code is passed through, with a default message if it sent none.
                    return new LicenseActivationResult
                    {
                        Success = false,
                        Message = response.Message ?? "Activation failed.",
                        ErrorCode = response.ErrorCode
                    };
                }

                // Use server-provided license info (server is authoritative)
                offlineInfo = response.LicenseInfo ?? offlineInfo;
            }
            else
            {
                // Server unreachable - accept if offline validation passed
                if (offlineInfo is null)
                {
                    // Neither the offline check nor the server confirmed the key.
                    return new LicenseActivationResult
                    {
                        Success = false,
                        Message = "Could not validate the license key. Please check your internet connection and try again.",
                        ErrorCode = "OFFLINE_VALIDATION_FAILED"
                    };
                }

                // Activation then proceeds from offline info only, so the saved record has no
                // certificate and no LastCheckIn.
                _logger.LogWarning("License server unreachable. Activating with offline validation only");
            }

            // Step 4: Store locally
            var storedData = new StoredLicenseData
            {
                LicenseKey = licenseKey,
                Certificate = response?.Certificate,
                LicenseInfo = offlineInfo!,
                MachineFingerprint = machineInfo.Fingerprint,
                LastCheckIn = response != null ? DateTimeOffset.UtcNow : null,
                ActivatedAt = response?.ActivatedAt ?? DateTimeOffset.UtcNow,
                IsRevoked = false
            };

            // The record is saved before the in-memory fields change, so if saving throws, the
            // previous state is kept and the exception is rethrown below.
            await _licenseStore.SaveAsync(storedData);

            // Update internal state
            _storedData = storedData;
            _currentLicenseInfo = offlineInfo!;
            // Success is true once the record is saved. The returned Status is whatever
            // EvaluateStatus gives, including GracePeriod or Expired, from the expiry date or the
            // version bounds.
            _currentStatus = EvaluateStatus(storedData);

            _logger.LogInformation(
                "License activated: Tier={Tier}, Status={Status}",
                offlineInfo!.Tier, _currentStatus);

            return new LicenseActivationResult
            {
                Success = true,
                Message = $"License activated successfully. Tier: {offlineInfo!.Tier}",
                LicenseInfo = offlineInfo,
                Status = _currentStatus
            };
        }
        catch (Exception ex)
        {
            // Errors are logged and rethrown, unlike in CheckInAsync, which turns them into false.
            _logger.LogError(ex, "Error during license activation");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<LicenseValidationResult> ValidateAsync()
    {
        // Lazy initialization, so callers may skip InitializeAsync.
        if (!_initialized)
            await InitializeAsync();

        if (_storedData is null || _currentLicenseInfo is null)
        {
            // No license is a valid state in the Free tier.
            return new LicenseValidationResult
            {
                IsValid = true, // Free tier is always valid
                Status = LicenseStatus.Free,
                Tier = LicenseTier.Free,
                Message = "Running in Free tier. Enter a license key to unlock more features."
            };
        }

        // The status is recomputed on each call, so it moves as time passes. It is also cached for
        // GetStatus and GetCurrentTier.
        var status = EvaluateStatus(_storedData);
        _currentStatus = status;

        // The cast truncates toward zero: 2.9 days left gives 2, 0.5 days past expiry gives 0, and
        // 1.5 days past gives -1.
        var daysRemaining = _currentLicenseInfo.ExpiresAt.HasValue
            ? (int)(_currentLicenseInfo.ExpiresAt.Value - DateTimeOffset.UtcNow).TotalDays
            : (int?)null;

        // GracePeriod counts as valid, so the licensed tier lasts until the grace ends. Expired
        // and Revoked downgrade Tier to Free.
        var isValid = status is LicenseStatus.Valid or LicenseStatus.Trial or LicenseStatus.GracePeriod;

        return new LicenseValidationResult
        {
            IsValid = isValid,
            Status = status,
            Tier = isValid ? _currentLicenseInfo.Tier : LicenseTier.Free,
            LicenseInfo = _currentLicenseInfo,
            ExpiresAt = _currentLicenseInfo.ExpiresAt,
            DaysRemaining = daysRemaining,
            Message = GetStatusMessage(status, daysRemaining)
        };
    }

    /// <inheritdoc />
    public async Task<bool> CheckInAsync(CancellationToken cancellationToken = default)
    {
        // InitializeAsync is not called here, so before it runs both fields are null and this
        // returns false.
        if (_storedData is null || _currentLicenseInfo is null)
        {
            _logger.LogDebug("No active license. Skipping check-in");
            return false;
        }

        try
        {
            var request = new CheckInRequest
            {
                LicenseKey = _storedData.LicenseKey,
                MachineFingerprint = _storedData.MachineFingerprint,
                AppVersion = GetAppVersion(),
                LastCheckIn = _storedData.LastCheckIn
            };

            var response = await _apiClient.CheckInAsync(request, cancellationToken);

            // The stored data and LastCheckIn stay unchanged, so the overdue check in
            // GetStatusDetails keeps counting from the last success.
            if (response is null)
            {
                _logger.LogDebug("Check-in failed (server unreachable). Will retry later");
                return false;
            }

            if (response.Revoked)
            {
                _logger.LogWarning("License has been revoked by the server");

                // The record is copied with the revoked flag set, saved, then cached. Revocation
                // holds until a later successful check-in sets IsRevoked back to false.
                var revokedData = _storedData with
                {
                    IsRevoked = true,
                    LastCheckIn = DateTimeOffset.UtcNow
                };
                await _licenseStore.SaveAsync(revokedData);

                _storedData = revokedData;
                _currentStatus = LicenseStatus.Revoked;
                return false;
            }

            // Update stored data
            var updatedData = _storedData with
            {
                Certificate = response.Certificate ?? _storedData.Certificate,
                LicenseInfo = response.LicenseInfo ?? _storedData.LicenseInfo,
                LastCheckIn = DateTimeOffset.UtcNow,
                IsRevoked = false
            };
            // The server's certificate and info replace the stored ones only when supplied.
            // LastCheckIn always advances.
            await _licenseStore.SaveAsync(updatedData);

            _storedData = updatedData;
            // This keeps the cached info aligned with the info just saved in updatedData.
            if (response.LicenseInfo is not null)
                _currentLicenseInfo = response.LicenseInfo;

            _currentStatus = EvaluateStatus(updatedData);

            _logger.LogDebug("Check-in successful. Status={Status}", _currentStatus);
            return true;
        }
        catch (Exception ex)
        {
            // Any exception, including one from the API client or from saving, is logged and
            // reported as false.
            _logger.LogError(ex, "Error during license check-in");
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<bool> DeactivateAsync(CancellationToken cancellationToken = default)
    {
        // Having no license counts as successful deactivation.
        if (_storedData is null)
        {
            _logger.LogDebug("No active license to deactivate");
            return true;
        }

        // Exceptions from the API client or the store are not caught in this method and reach the
        // caller.
        var serverSuccess = await _apiClient.DeactivateAsync(
            _storedData.LicenseKey, _storedData.MachineFingerprint, cancellationToken);

        // The local clear goes ahead either way. Every path that returns gives true, so the result
        // reflects only the local outcome.
        if (!serverSuccess)
        {
            _logger.LogWarning("Server deactivation failed or server unreachable. Clearing local data anyway (machine slot may remain occupied until server timeout)");
        }

        // Always clear local data even if server didn't respond
        await _licenseStore.ClearAsync();

        // _initialized stays true, so InitializeAsync will not reload the cleared store.
        // ValidateAsync now reports Free.
        _storedData = null;
        _currentLicenseInfo = null;
        _currentStatus = LicenseStatus.Free;

        _logger.LogInformation("License deactivated. Reverted to Free tier");
        return true;
    }

    /// <inheritdoc />
    public LicenseTier GetCurrentTier()
    {
        if (_currentLicenseInfo is null)
            return LicenseTier.Free;

        // This uses the cached status from the last Initialize, Activate, Validate or CheckIn call
        // without evaluating it again. Valid, Trial and GracePeriod keep the license tier.
        return _currentStatus switch
        {
            LicenseStatus.Expired => LicenseTier.Free,
            LicenseStatus.Free => LicenseTier.Free,
            LicenseStatus.Revoked => LicenseTier.Free,
            _ => _currentLicenseInfo.Tier
        };
    }

    /// <inheritdoc />
    public LicenseStatus GetStatus() => _currentStatus;

    /// <inheritdoc />
    public LicenseInfo? GetCurrentLicenseInfo() => _currentLicenseInfo;

    /// <inheritdoc />
    public LicenseStatusDetails GetStatusDetails()
    {
        // Truncated the same way as in ValidateAsync, and null when there is no license or no
        // expiry date.
        var daysRemaining = _currentLicenseInfo?.ExpiresAt is not null
            ? (int)(_currentLicenseInfo.ExpiresAt.Value - DateTimeOffset.UtcNow).TotalDays
            : (int?)null;

        int? gracePeriodDaysRemaining = null;
        // With GracePeriodDays 7 and expiry 2.5 days ago, graceEnd is 4.5 days away, giving 4.
        if (_currentStatus == LicenseStatus.GracePeriod && _currentLicenseInfo?.ExpiresAt is not null)
        {
            var graceEnd = _currentLicenseInfo.ExpiresAt.Value
                .AddDays(_options.GracePeriodDays);
            gracePeriodDaysRemaining = (int)(graceEnd - DateTimeOffset.UtcNow).TotalDays;
        }

        var isCheckInOverdue = false;
        // Without a LastCheckIn, as after an offline activation, the check-in is never reported as
        // overdue. With an interval of 7 days, a last check-in 7.5 days ago is overdue.
        if (_storedData?.LastCheckIn is not null)
        {
            isCheckInOverdue = (DateTimeOffset.UtcNow - _storedData.LastCheckIn.Value).TotalDays
                > _options.CheckInIntervalDays;
        }

        // MachineName comes from the environment, not from the stored fingerprint.
        return new LicenseStatusDetails
        {
            Status = _currentStatus,
            Tier = GetCurrentTier(),
            LicenseId = _currentLicenseInfo?.Id,
            ExpiresAt = _currentLicenseInfo?.ExpiresAt,
            DaysRemaining = daysRemaining,
            LastCheckIn = _storedData?.LastCheckIn,
            IsCheckInOverdue = isCheckInOverdue,
            MachineName = Environment.MachineName,
            GracePeriodDaysRemaining = gracePeriodDaysRemaining
        };
    }

    /// <summary>
    /// Evaluate the current license status based on stored data.
    /// </summary>
    private LicenseStatus EvaluateStatus(StoredLicenseData data)
    {
        // Revocation is checked first and overrides expiry and the version bounds.
        if (data.IsRevoked)
            return LicenseStatus.Revoked;

        var info = data.LicenseInfo;

        // Check trial
        if (info.Tier == LicenseTier.Trial)
        {
            // Trials use the same grace rule but skip the version checks. With GracePeriodDays 3,
            // a trial that expired 1 day ago gives GracePeriod and one that expired 4 days ago
            // gives Expired. Exactly at graceEnd, the strict comparison gives Expired.
            if (info.ExpiresAt.HasValue && info.ExpiresAt.Value < DateTimeOffset.UtcNow)
            {
                var graceEnd = info.ExpiresAt.Value.AddDays(_options.GracePeriodDays);
                return DateTimeOffset.UtcNow < graceEnd
                    ? LicenseStatus.GracePeriod
                    : LicenseStatus.Expired;
            }
            return LicenseStatus.Trial;
        }

        // Check expiry with grace period
        if (info.ExpiresAt.HasValue && info.ExpiresAt.Value < DateTimeOffset.UtcNow)
        {
            // A license without ExpiresAt never reaches this branch and so never expires by date.
            var graceEnd = info.ExpiresAt.Value.AddDays(_options.GracePeriodDays);
            return DateTimeOffset.UtcNow < graceEnd
                ? LicenseStatus.GracePeriod
                : LicenseStatus.Expired;
        }

        // Check version constraints
        var appVersion = GetAppVersion();

        // An app version outside the bounds is reported as Expired, with no grace period. With
        // floor 2.0.0 and app 1.5.0, the comparison is negative and the result is Expired.
        if (!string.IsNullOrEmpty(info.VersionFloor)
            && CompareVersions(appVersion, info.VersionFloor) < 0)
        {
            _logger.LogWarning(
                "App version {AppVersion} is below license floor {Floor}",
                appVersion, info.VersionFloor);
            return LicenseStatus.Expired;
        }

        // The ceiling is inclusive: with ceiling 3.1.0, app 3.1.0 compares as 0 and passes, while
        // 3.2.0 gives Expired.
        if (!string.IsNullOrEmpty(info.VersionCeiling)
            && CompareVersions(appVersion, info.VersionCeiling) > 0)
        {
            _logger.LogWarning(
                "App version {AppVersion} is above license ceiling {Ceiling}",
                appVersion, info.VersionCeiling);
            return LicenseStatus.Expired;
        }

        return LicenseStatus.Valid;
    }

    private static string GetStatusMessage(LicenseStatus status, int? daysRemaining)
    {
        // Only Trial uses daysRemaining. A null value makes the comparison false, so the message
        // is "Trial is active."; 1 gives "1 day" and 5 gives "5 days".
        return status switch
        {
            LicenseStatus.Valid => "License is active and valid.",
            LicenseStatus.Trial => daysRemaining > 0
                ? $"Trial active. {daysRemaining} day{(daysRemaining > 1 ? "s" : "")} remaining."
                : "Trial is active.",
            LicenseStatus.GracePeriod => "License has expired. You are in a grace period. Please renew to continue using premium features.",
            LicenseStatus.Expired => "License has expired. Running in Free tier.",
            LicenseStatus.Free => "Running in Free tier. Enter a license key to unlock more features.",
            LicenseStatus.Revoked => "License has been revoked. Please contact support.",
            _ => "Unknown license status."
        };
    }

    private static string GetAppVersion()
    {
        // Use the entry assembly's version, falling back to "0.0.0"
        var assembly = System.Reflection.Assembly.GetEntryAssembly()
                       ?? System.Reflection.Assembly.GetExecutingAssembly();
        // The entry assembly can be null when there is no managed entry point, hence the executing
        // assembly as a fallback.
        var version = assembly.GetName().Version;
        return version is not null ? $"{version.Major}.{version.Minor}.{version.Build}" : "0.0.0";
    }

    private static int CompareVersions(string a, string b)
    {
        // The comparison is numeric per component, so "1.10.0" is above "1.9.0". A missing
        // component counts as lower, so a floor of "1.2" sorts below app version "1.2.0".
        if (Version.TryParse(a, out var va) && Version.TryParse(b, out var vb))
            return va.CompareTo(vb);

        // If either string does not parse, an ordinal string comparison decides, under which "10"
        // sorts before "9".
        return string.Compare(a, b, StringComparison.Ordinal);
    }
}
