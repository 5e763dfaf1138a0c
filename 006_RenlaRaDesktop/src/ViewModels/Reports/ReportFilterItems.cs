using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// An entry of a report's account filter; "All Accounts" has no Id and IsAllAccounts set.
/// </summary>
public class AccountFilterItem
{
    public Guid? Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? AccountType { get; init; }
    public bool IsAllAccounts { get; init; }
    public string DisplayText => Name;
}

/// <summary>
/// An export format a report offers; disabled formats are listed but not exported.
/// </summary>
public class ExportFormatItem
{
    public ExportFormat Format { get; init; }
    public string DisplayName { get; init; } = string.Empty;
    public bool IsEnabled { get; init; } = true;
}

/// <summary>
/// An entry of a report's business type filter; FilterValue is the BusinessType name, or null for "All".
/// </summary>
public class BusinessTypeFilterItem
{
    public string DisplayName { get; init; } = string.Empty;
    public string? FilterValue { get; init; }
    public bool IsAll { get; init; }
    public string Label => DisplayName;
}

/// <summary>
/// An entry of a report's tag filter; "All Tags" has no Id and IsAllTags set.
/// </summary>
public class TagFilterItem
{
    public Guid? Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Color { get; init; }
    public bool IsAllTags { get; init; }
    public string Label => Name;
}
