/*
 * Checks that saving the line-item dialog after editing an existing line of an unsaved invoice
 * replaces that line instead of appending a copy. The test works against a fresh SQLite-backed
 * company file: it adds one line, reopens it through the edit command, changes its quantity and
 * saves.
 */
using RenlaRa.Desktop.ViewModels.Invoices;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class InvoiceLineEditTests
{
    [Fact]
    public async Task Editing_a_line_of_a_new_invoice_replaces_it_instead_of_adding_it_again()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var editor = new InvoiceEditorViewModel(file.Mediator, null!, null!);

        editor.AddLineItemCommand.Execute(null);
        var dialog = editor.LineItemDialogViewModel!;
        dialog.Description = "Design work";
        dialog.Quantity = 2;
        dialog.Rate = 50m;
        dialog.SaveCommand.Execute(null);

        editor.EditLineItemCommand.Execute(editor.LineItems[0]);
        editor.LineItemDialogViewModel!.Quantity = 3;
        editor.LineItemDialogViewModel.SaveCommand.Execute(null);

        Assert.Single(editor.LineItems);
        // The expected subtotal is 3 × 50 = 150. A duplicated line would leave two lines and 2 ×
        // 50 + 3 × 50 = 250.
        Assert.Equal(150m, editor.Subtotal);
    }
}
