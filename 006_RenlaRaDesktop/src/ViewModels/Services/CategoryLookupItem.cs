namespace RenlaRa.Desktop.ViewModels.Services;

/// <summary>
/// Represents a category lookup item for combo box binding.
/// </summary>
public record CategoryLookupItem(Guid? Id, string Name);
