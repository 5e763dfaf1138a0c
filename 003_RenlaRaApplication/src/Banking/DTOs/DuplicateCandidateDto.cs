/*
 * Immutable record describing one transaction by ID, account name, date, amount, payee and status,
 * with optional transfer details.
 */
namespace RenlaRa.Application.Banking.DTOs;

public record DuplicateCandidateDto
{
    public required Guid TransactionId { get; init; }
    public required string AccountName { get; init; }
    public required DateOnly Date { get; init; }
    public required decimal Amount { get; init; }
    public required string PayeeName { get; init; }
    public required string Status { get; init; }
    /// <summary>
    /// Unlike the required members above, these two may be omitted: IsTransfer defaults to false
    /// and TransferAccountName to null.
    /// </summary>
    public bool IsTransfer { get; init; }
    public string? TransferAccountName { get; init; }
}
