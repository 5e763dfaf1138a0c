/*
 * Observable state for one report tile; the toolkit's source generator turns each underscored
 * field into a property that raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class ReportCardViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _id = string.Empty;

    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private string _iconGlyph = string.Empty;

    [ObservableProperty]
    private string _groupName = string.Empty;

    [ObservableProperty]
    private bool _isAvailable = true;

    [ObservableProperty]
    private string? _comingSoonText;

    /// <summary>
    /// True only when the card is unavailable and also has non-empty coming-soon text.
    /// </summary>
    public bool ShowComingSoon => !IsAvailable && !string.IsNullOrEmpty(ComingSoonText);

    /// <summary>
    /// Each flag compares GroupName with an exact label, so labels must match the GroupName strings
    /// the gallery assigns; any other name sets none of these flags.
    /// </summary>
    public bool IsGroupSpending => GroupName == "Spending";
    public bool IsGroupIncome => GroupName == "Income & Cash Flow";
    public bool IsGroupTax => GroupName == "Tax & Business";
    public bool IsGroupDebt => GroupName == "Debt & Assets";
    public bool IsGroupInvestments => GroupName == "Investments";
    public bool IsGroupMarketplace => GroupName == "Marketplace";

    /// <summary>
    /// The gallery sets this to its OpenReportCommand, which takes a card as its argument.
    /// </summary>
    public IRelayCommand<ReportCardViewModel>? OpenCommand { get; init; }
}
