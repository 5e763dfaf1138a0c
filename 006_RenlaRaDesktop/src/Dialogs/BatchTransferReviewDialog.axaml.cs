using Avalonia.Controls;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Dialogs;

/// <summary>
/// Result of the batch transfer review dialog
/// </summary>
public enum BatchTransferReviewResult
{
    /// <summary>User confirmed the selections</summary>
    Confirm,
    /// <summary>User wants to skip ambiguous transfers</summary>
    SkipAmbiguous,
    /// <summary>User cancelled the entire operation</summary>
    Cancel
}

/// <summary>
/// Dialog for reviewing ambiguous transfer matches during batch reconciliation
/// </summary>
public partial class BatchTransferReviewDialog : Window
{
    /// <summary>
    /// The result selected by the user
    /// </summary>
    public BatchTransferReviewResult Result { get; private set; } = BatchTransferReviewResult.Cancel;

    /// <summary>
    /// The list of ambiguous transfers with their candidates
    /// </summary>
    public List<BatchTransferReviewItem> Items { get; set; } = [];

    /// <summary>
    /// Gets the selected match IDs after confirmation.
    /// Key is SourceTransactionId, value is the selected MatchedTransactionId (null = create new)
    /// </summary>
    public Dictionary<Guid, Guid?> Selections { get; private set; } = [];

    public BatchTransferReviewDialog()
    {
        InitializeComponent();
    }

    private void OnConfirmClick(object? sender, RoutedEventArgs e)
    {
        // Build selections dictionary
        Selections.Clear();
        foreach (var item in Items)
        {
            // Setting by key overwrites, so if two items share a SourceTransactionId the later one
            // wins. A null SelectedMatchId means create a new paired transaction.
            Selections[item.SourceTransactionId] = item.SelectedMatchId;
        }

        Result = BatchTransferReviewResult.Confirm;
        Close();
    }

    private void OnSkipClick(object? sender, RoutedEventArgs e)
    {
        Result = BatchTransferReviewResult.SkipAmbiguous;
        Close();
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Result = BatchTransferReviewResult.Cancel;
        Close();
    }

    /// <summary>
    /// Shows the dialog and returns the result
    /// </summary>
    public static async Task<(BatchTransferReviewResult Result, Dictionary<Guid, Guid?> Selections)> ShowAsync(
        Window owner,
        List<BatchTransferReviewItem> items)
    {
        // Auto-select first candidate for each item
        foreach (var item in items)
        {
            // Items with no candidates get no preselection, which leaves only the create-new
            // option for them.
            if (item.Candidates.Count > 0)
            {
                // Only the first candidate is set, so each item opens with exactly one choice
                // marked.
                item.Candidates[0].IsSelected = true;
            }
        }

        var dialog = new BatchTransferReviewDialog { Items = items };
        // The window is its own DataContext so the XAML bindings to Items resolve against this
        // class.
        dialog.DataContext = dialog;

        // Selections is filled only by Confirm and stays empty after Skip or Cancel. Result keeps
        // its default, Cancel, unless a button sets it before close.
        await dialog.ShowDialog(owner);

        return (dialog.Result, dialog.Selections);
    }
}
