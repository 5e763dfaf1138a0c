using RenlaRa.Application.Banking.Records;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Token validation result
/// </summary>
public record TokenValidationResult(bool IsValid, string? AccessUrl, string? ErrorMessage);

/// <summary>
/// Result of refreshing a bank connection token
/// </summary>
public record TokenRefreshResult(bool Success, string? NewAccessUrl, string? ErrorMessage, string? ErrorCode);

/// <summary>
/// Types of token errors for better error handling
/// </summary>
public enum TokenErrorType
{
    /// <summary>
    /// Unlike SetupTokenErrorType, this enum has no InvalidUrl or AuthFailed cases.
    /// </summary>
    InvalidToken,       // Token is malformed or invalid
    ExpiredToken,       // Token has expired
    AlreadyUsed,        // Token has already been exchanged
    NetworkError,       // Network/connectivity issue
    Unknown             // Unknown error
}
