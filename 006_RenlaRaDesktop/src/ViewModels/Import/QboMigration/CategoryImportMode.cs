namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

/// <summary>
/// How the QuickBooks migration treats categories: create or match them from QuickBooks, let AI
/// categorize every transaction, or choose per category.
/// </summary>
public enum CategoryImportMode
{
    UseExisting,
    UseAI,
    Custom
}
