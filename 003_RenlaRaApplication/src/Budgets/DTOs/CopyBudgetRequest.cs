/*
 * Request to copy a source budget into a target year under a new name.
 */
namespace RenlaRa.Application.Budgets.DTOs;

public record CopyBudgetRequest
{
    public Guid SourceBudgetId { get; init; }
    public int TargetYear { get; init; }
    public string NewName { get; init; } = null!;
    public bool CopyRollover { get; init; }
}
