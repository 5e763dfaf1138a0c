/*
 * Supplies a title, subtitle and icon for screens that show a static placeholder.
 * PlaceholderViewModel holds these as three observable properties, and each subclass passes fixed
 * values to its constructor. The parameterless constructor leaves Title and Subtitle empty and
 * Icon at the enum's default value.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Placeholders;

public partial class PlaceholderViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _subtitle = string.Empty;

    [ObservableProperty]
    private FluentIcons.Common.Symbol _icon;

    /// <summary>
    /// Leaves all properties at their defaults; none of the subclasses below uses this constructor.
    /// </summary>
    public PlaceholderViewModel() { }

    /// <summary>
    /// Assigns through the generated properties, so change notifications are raised, though nothing
    /// can be listening yet.
    /// </summary>
    public PlaceholderViewModel(
        string title,
        string subtitle,
        FluentIcons.Common.Symbol icon)
    {
        Title = title;
        Subtitle = subtitle;
        Icon = icon;
    }
}

/// <summary>
/// Each subclass below differs only in the three fixed values it passes to the base constructor;
/// none adds members.
/// </summary>
public class DashboardPlaceholderViewModel : PlaceholderViewModel
{
    public DashboardPlaceholderViewModel()
        : base("Dashboard", "Coming in Session 15", FluentIcons.Common.Symbol.Home)
    { }
}

public class AccountsPlaceholderViewModel : PlaceholderViewModel
{
    public AccountsPlaceholderViewModel()
        : base("Accounts", "Coming in Session 16", FluentIcons.Common.Symbol.Payment)
    { }
}

public class TransactionsPlaceholderViewModel : PlaceholderViewModel
{
    public TransactionsPlaceholderViewModel()
        : base("Transactions", "Coming in Session 17", FluentIcons.Common.Symbol.History)
    { }
}

public class BudgetPlaceholderViewModel : PlaceholderViewModel
{
    /// <summary>
    /// Budget and Investments both use the subtitle "Coming Soon" instead of a session label.
    /// </summary>
    public BudgetPlaceholderViewModel()
        : base("Budget", "Coming Soon", FluentIcons.Common.Symbol.Archive)
    { }
}

public class InvestmentsPlaceholderViewModel : PlaceholderViewModel
{
    public InvestmentsPlaceholderViewModel()
        : base("Investments", "Coming Soon", FluentIcons.Common.Symbol.ChartMultiple)
    { }
}

public class ReportsPlaceholderViewModel : PlaceholderViewModel
{
    public ReportsPlaceholderViewModel()
        : base("Reports", "Coming in Session 23", FluentIcons.Common.Symbol.DocumentData)
    { }
}

public class SettingsPlaceholderViewModel : PlaceholderViewModel
{
    public SettingsPlaceholderViewModel()
        : base("Settings", "Coming in Session 24", FluentIcons.Common.Symbol.Settings)
    { }
}
