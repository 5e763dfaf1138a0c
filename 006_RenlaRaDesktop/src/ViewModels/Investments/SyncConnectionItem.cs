/*
 * Pairs a connection id with the institution name used as its display text.
 */
namespace RenlaRa.Desktop.ViewModels.Investments;

public record SyncConnectionItem(Guid ConnectionId, string InstitutionName)
{
    public override string ToString() => InstitutionName;
}
