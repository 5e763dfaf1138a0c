/*
 * Immutable request carrying an alert identifier and a category-dismissal flag.
 */
namespace RenlaRa.Application.Budgets.DTOs;

public record DismissAlertRequest
{
    public Guid AlertId { get; init; }
    public bool DismissForCategory { get; init; }
}
