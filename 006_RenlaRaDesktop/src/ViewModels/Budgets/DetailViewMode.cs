namespace RenlaRa.Desktop.ViewModels.Budgets;

/// <summary>
/// Whether the annual budget's detail shows months or quarters.
/// </summary>
public enum DetailViewMode
{
    Monthly,
    Quarterly
}
