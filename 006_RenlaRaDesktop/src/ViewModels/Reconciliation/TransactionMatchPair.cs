namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>A confirmed or proposed pairing between one statement row and one register row.</summary>
public class TransactionMatchPair
{
    /// <summary>Index of the statement transaction.</summary>
    public int StatementIndex { get; init; }

    /// <summary>ID of the matched register transaction.</summary>
    public Guid RegisterTransactionId { get; init; }

    /// <summary>0-100 confidence score.</summary>
    public int ConfidencePercent { get; init; }

    /// <summary>Reasons for the match.</summary>
    public List<string> MatchReasons { get; init; } = new();

    /// <summary>True if the user selected this match manually.</summary>
    public bool IsManualMatch { get; init; }

    /// <summary>True if the match is a loan match.</summary>
    public bool IsLoanMatch { get; init; }
}
