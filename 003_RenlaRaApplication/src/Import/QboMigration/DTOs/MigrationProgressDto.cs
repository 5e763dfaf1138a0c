
namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Overall migration progress snapshot.
/// </summary>
public record MigrationProgressDto
{
    /// <summary>Current phase (Accounts, Payees, Transactions, etc.).</summary>
    public MigrationPhase Phase { get; init; }

    /// <summary>Overall progress 0-100.</summary>
    public int OverallProgress { get; init; }

    /// <summary>Progress within current phase 0-100.</summary>
    public int PhaseProgress { get; init; }

    /// <summary>Current operation description.</summary>
    public required string CurrentOperation { get; init; }

    /// <summary>Items processed in current phase.</summary>
    public int ItemsProcessed { get; init; }

    /// <summary>Total items expected in current phase.</summary>
    public int TotalItems { get; init; }

    /// <summary>Current account name being processed (for transaction phase).</summary>
    public string? CurrentAccountName { get; init; }

    /// <summary>Whether AI category assignment is in progress.</summary>
    public bool IsAiProcessing { get; init; }

    /// <summary>AI provider status message.</summary>
    public string? AiProviderStatus { get; init; }

    /// <summary>AI processing item index (payee being classified).</summary>
    public int AiCurrentItem { get; init; }

    /// <summary>Total payees to classify.</summary>
    public int AiTotalItems { get; init; }

    /// <summary>Current payee being classified by AI.</summary>
    public string? AiCurrentPayee { get; init; }

    /// <summary>Per-account progress during transaction phase.</summary>
    public IReadOnlyList<AccountProgressDto> AccountProgress { get; init; } = Array.Empty<AccountProgressDto>();
}

/// <summary>
/// Per-account progress during transaction import.
/// </summary>
public record AccountProgressDto
{
    /// <summary>Account display name.</summary>
    public required string AccountName { get; init; }

    /// <summary>Transactions imported so far for this account.</summary>
    public int TransactionsImported { get; init; }

    /// <summary>Total transactions in this account.</summary>
    public int TotalTransactions { get; init; }

    /// <summary>Whether this account's transactions are complete.</summary>
    public bool IsComplete { get; init; }
}
