using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

public partial class QboImportProgressStepView
{
    // The item builders the layout names: log lines from the step template, account rows from
    // BuildProgressRow.
    private static Control CreateLogEntryItem() => CreateStepTemplate().Build(null)!;

    private static Control CreateAccountProgressItem() => BuildProgressRow();
}
