namespace RenlaRa.Domain.Accounts;

/// <summary>
/// The lifecycle state of an account.
/// </summary>
public enum AccountStatus
{
    /// <summary>The account is active and can receive transactions.</summary>
    Active,

    /// <summary>The account has been closed and cannot receive new transactions.</summary>
    Closed,

    /// <summary>The account has been archived and is hidden from normal operations.</summary>
    Archived,
}
