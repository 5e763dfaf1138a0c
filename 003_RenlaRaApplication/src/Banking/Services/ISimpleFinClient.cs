using RenlaRa.Application.Banking.Records;

namespace RenlaRa.Application.Banking.Services;

// TokenValidationResult and TokenRefreshResult: the copies built are in BankConnectionRequests.cs and BankSyncServices.cs.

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
