namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>One row of FBA reimbursement history for the insight card.</summary>
public partial record FbaReimbursementDto
{
    /// <summary>The posting date of the reimbursement.</summary>
    public DateOnly PostingDate { get; init; }

    /// <summary>The settlement reference identifier.</summary>
    public required string SettlementId { get; init; } = string.Empty;

    /// <summary>Description of the reimbursement.</summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>Reimbursement amount, positive value.</summary>
    public decimal Amount { get; init; }

    /// <summary>The display name of the currently-assigned category, if any.</summary>
    public string? CurrentCategory { get; init; }
}
