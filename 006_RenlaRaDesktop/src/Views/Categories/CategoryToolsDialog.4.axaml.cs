/*
 * A tools panel for categories: it runs automatic categorisation and tidy suggestions, and exports
 * or imports categories as CSV. Button clicks wired in the constructor call async handlers, which
 * hand the work to the CategoryToolsViewModel found in DataContext. Categorise and tidy report
 * their progress and outcome in RunLabel. Export and import report theirs in ToolMessage. Close
 * only raises CloseRequested, so the host decides how the dialog goes away.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Platform.Storage;
using RenlaRa.Desktop.ViewModels.Categories;
using RenlaRa.Infrastructure.AI;

namespace RenlaRa.Desktop.Views.Categories;

public partial class CategoryToolsDialog : UserControl
{
    public CategoryToolsDialog()
    {
        // InitializeComponent must run first so the named buttons exist; the null-forgiving
        // FindControl calls assume every name is present in the markup.
        InitializeComponent();
        this.FindControl<Button>("CategorizeBtn")!.Click += async (_, _) => await CategorizeUncategorizedAsync();
        this.FindControl<Button>("TidyBtn")!.Click     += async (_, _) => await TidySuggestionsAsync();
        this.FindControl<Button>("ExportBtn")!.Click   += async (_, _) => await ExportCsvAsync();
        this.FindControl<Button>("ImportBtn")!.Click   += async (_, _) => await ImportCsvAsync();
        this.FindControl<Button>("CloseBtn")!.Click    += (_, _) => CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Null whenever DataContext is missing or another type, and each handler then returns without
    /// doing anything.
    /// </summary>
    private CategoryToolsViewModel? Vm => DataContext as CategoryToolsViewModel;

    // Accent-coloured, vertically centred label used inside the dialog's item templates.
    internal static TextBlock CreateAccentLabel(string bindingPath)
    {
        // The ! indexer entries bind Text to bindingPath on the item's data context and look up
        // the accent brush as a dynamic resource.
        var label = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(bindingPath),
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("AccentPrimaryBrush"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 8, 0)
        };
        return label;
    }

    private async Task CategorizeUncategorizedAsync()
    {
        var vm = Vm;
        if (vm is null) return;
        // The label is set before the await so it shows while the work runs; exceptions other than
        // the consent one propagate and leave it showing.
        RunLabel.Text = "Categorizing…";
        try
        {
            var (changed, probabilistic, total) = await vm.CategorizeUncategorizedAsync();
            // A zero total means nothing was uncategorised; otherwise, e.g. changed 5 and
            // probabilistic 2 gives "Categorised 5 transaction(s); 2 need review."
            RunLabel.Text = total == 0
                ? "No uncategorised transactions found."
                : $"Categorised {changed} transaction(s); {probabilistic} need review.";
        }
        catch (CloudConsentRequiredException)
        {
            RunLabel.Text = "Enable Groq or OpenAI in Settings to use this.";
        }
    }

    private async Task TidySuggestionsAsync()
    {
        var vm = Vm;
        if (vm is null) return;
        RunLabel.Text = "Tidying…";
        try
        {
            var r = await vm.TidySuggestionsAsync();
            // Found decides the empty message, while Proposals and AutoApplied fill the summary.
            RunLabel.Text = r.Found == 0
                ? "No tidy suggestions found."
                : $"Proposed {r.Proposals} change(s); {r.AutoApplied} confirmed count(s) updated automatically.";
        }
        catch (CloudConsentRequiredException)
        {
            RunLabel.Text = "Enable Groq or OpenAI in Settings to use this.";
        }
    }

    private async Task ExportCsvAsync()
    {
        var vm = Vm;
        if (vm is null) return;
        // Clears any earlier tool message so a cancelled picker leaves nothing stale.
        ToolMessage.Text = "";
        var top = TopLevel.GetTopLevel(this);
        if (top?.StorageProvider is not { } sp) return;
        var file = await sp.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions
        {
            Title = "Export categories",
            SuggestedFileName = $"renlara-categories-{DateTime.Now:yyyy-MM-dd}.csv",
            FileTypeChoices =
            [
                new Avalonia.Platform.Storage.FilePickerFileType("CSV") { Patterns = ["*.csv"] }
            ]
        });
        if (file is null) return;
        // Files without a local path end the export silently, with no message.
        var path = file.TryGetLocalPath();
        if (path is null) return;
        await System.IO.File.WriteAllTextAsync(path, vm.ExportCsv());
        ToolMessage.Foreground = this.FindResource("StatusConfirmedBrush") as Avalonia.Media.IBrush;
        ToolMessage.Text = "Exported.";
    }

    private async Task ImportCsvAsync()
    {
        var vm = Vm;
        if (vm is null) return;
        ToolMessage.Text = "";
        var top = TopLevel.GetTopLevel(this);
        if (top?.StorageProvider is not { } sp) return;
        var files = await sp.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
        {
            Title = "Import categories",
            AllowMultiple = false,
            FileTypeFilter =
            [
                new Avalonia.Platform.Storage.FilePickerFileType("CSV") { Patterns = ["*.csv"] }
            ]
        });
        // A cancelled picker returns an empty list.
        if (files.Count == 0) return;
        var path = files[0].TryGetLocalPath();
        if (path is null) return;

        var result = await vm.PreviewImportCsvAsync(await System.IO.File.ReadAllTextAsync(path));
        // Rows are applied only when the preview reports no errors.
        if (!result.HasErrors)
        {
            // Apply import
            foreach (var row in result.Valid)
            {
                // Each valid row goes out as its own one-row command, in order, so if a send fails
                // partway the earlier rows have already been sent.
                await vm.MediatR.Send(new RenlaRa.Application.Categories.ImportCategoriesCommand(
                [
                    new RenlaRa.Application.Categories.CategoryImportRow(
                        row.Name,
                        row.ParentName,
                        row.Color,
                        row.TransactionKind)
                ]));
            }
            // Reloads the view model so its state reflects the imported categories.
            await vm.LoadAsync();
            ToolMessage.Foreground = this.FindResource("StatusConfirmedBrush") as Avalonia.Media.IBrush;
            // A count of 1 gives "Imported 1 category"; 3 gives "Imported 3 categories".
            ToolMessage.Text = $"Imported {result.Valid.Count} categor{(result.Valid.Count == 1 ? "y" : "ies")}.";
        }
        else
        {
            // Summarises only the counts, e.g. 2 errors and 1 warning give "2 error(s). 1
            // warning(s).", shown in amber.
            var issues = new System.Text.StringBuilder();
            if (result.Errors.Count > 0)
                issues.Append($"{result.Errors.Count} error(s). ");
            if (result.Warnings.Count > 0)
                issues.Append($"{result.Warnings.Count} warning(s).");
            ToolMessage.Foreground = this.FindResource("SemanticAmberBrush") as Avalonia.Media.IBrush;
            ToolMessage.Text = issues.ToString();
        }
    }
}
