using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

public partial class QboPreviewStepView
{
    // The item builders the layout names: validation rows from the compiled templates, account rows
    // from BuildPreviewRow.
    private static Control BuildValidationErrorItem() => (Control)ValidationItemTemplates.BuildErrorRow(null!);

    private static Control BuildValidationWarningItem() => (Control)ValidationItemTemplates.BuildWarningRow(null!);

    private static Control BuildAccountPreviewRow() => BuildPreviewRow();
}
