namespace RenlaRa.Desktop.ViewModels.Dashboard;

/// <summary>
/// Represents a date range filter option
/// </summary>
public record DateRangeOption(string DisplayName, DateRangeType Type);
