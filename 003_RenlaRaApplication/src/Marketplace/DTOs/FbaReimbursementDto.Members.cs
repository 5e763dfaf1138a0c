namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// The names the health-check reimbursement grid binds.
/// </summary>
public partial record FbaReimbursementDto
{
    public DateOnly Date => PostingDate;
    public string? Category => CurrentCategory;
}
