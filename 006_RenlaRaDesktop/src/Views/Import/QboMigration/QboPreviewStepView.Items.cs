using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

public partial class QboPreviewStepView
{
    // The item builders the layout names: validation rows from the compiled templates, account rows
    // from BuildPreviewRow.
    private static Control BuildValidationErrorItem() => (Control)XamlClosure_105.Build_1(null!);

    private static Control BuildValidationWarningItem() => (Control)XamlClosure_105.Build_2(null!);

    private static Control BuildAccountPreviewRow() => BuildPreviewRow();
}
