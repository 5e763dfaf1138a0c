using System.Text.Json.Serialization;

namespace RenlaRa.Infrastructure.Banking.SimpleFin;

/// <summary>Base exception for SimpleFIN failures.</summary>
public class SimpleFinException : Exception
{
    public SimpleFinException(string message) : base(message) { }
    public SimpleFinException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>Exception thrown for SimpleFIN auth-related failures.</summary>
public class SimpleFinAuthenticationException : SimpleFinException
{
    public SimpleFinAuthenticationException(string message) : base(message) { }
}

/// <summary>Exception thrown when the SimpleFIN bridge times out.</summary>
public class SimpleFinTimeoutException : SimpleFinException
{
    /// <summary>
    /// Keeps the underlying exception so callers can tell what triggered the timeout.
    /// </summary>
    public SimpleFinTimeoutException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>Top-level response from GET /accounts (SimpleFIN protocol).</summary>
public class SimpleFinAccountsResponse
{
    /// <summary>
    /// Stays null when the response has no errors field, so null and an empty list both mean no
    /// reported errors.
    /// </summary>
    [JsonPropertyName("errors")]
    public List<string>? Errors { get; set; }

    /// <summary>
    /// Defaults to an empty list so callers can iterate without a null check when the payload
    /// carries no accounts; an explicit JSON null can still overwrite it.
    /// </summary>
    [JsonPropertyName("accounts")]
    public List<SimpleFinAccount> Accounts { get; set; } = new();
}
