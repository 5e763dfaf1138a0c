/*
 * Shows a modal choice between linking a source transaction to one of several candidate matches,
 * creating a new one, or cancelling. ShowAsync copies the source details and candidate DTOs into
 * display strings and selectable rows, makes the window its own DataContext so the markup binds to
 * these properties, then awaits the modal. Each button handler records a Result and closes, and
 * ShowAsync returns that Result with any chosen transaction id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Desktop.Dialogs;

public partial class TransferMatchConfirmationDialog : Window
{
    /// <summary>
    /// If the window closes without any button handler running, this keeps the enum's default
    /// value.
    /// </summary>
    public TransferMatchResult Result { get; private set; }
    /// <summary>
    /// Only OnLinkClick sets this, so it stays null after Create New or Cancel.
    /// </summary>
    public Guid? SelectedMatchTransactionId { get; private set; }

    // Source context
    public string SourceAccountName { get; set; } = "";
    public string SourceDate { get; set; } = "";
    public string SourcePayee { get; set; } = "";
    public string SourceAmountDisplay { get; set; } = "";

    // Match display
    public bool IsSingleMatch { get; set; }
    public bool IsMultipleMatch { get; set; }
    public string SingleMatchAccountName { get; set; } = "";
    public string SingleMatchDate { get; set; } = "";
    public string SingleMatchPayee { get; set; } = "";
    public string SingleMatchAmountDisplay { get; set; } = "";
    public List<SelectableMatchCandidate> Candidates { get; set; } = [];

    public TransferMatchConfirmationDialog()
    {
        InitializeComponent();
    }

    private void OnLinkClick(object? sender, RoutedEventArgs e)
    {
        // With exactly one candidate, its id is taken whatever its IsSelected flag says.
        if (IsSingleMatch && Candidates.Count == 1)
        {
            SelectedMatchTransactionId = Candidates[0].TransactionId;
        }
        else
        {
            var selected = Candidates.FirstOrDefault(c => c.IsSelected);
            // The window stays open, so the user can still pick a row or choose another button.
            if (selected == null) return; // No selection, do nothing
            SelectedMatchTransactionId = selected.TransactionId;
        }
        Result = TransferMatchResult.LinkMatch;
        Close();
    }

    private void OnCreateNewClick(object? sender, RoutedEventArgs e)
    {
        Result = TransferMatchResult.CreateNew;
        Close();
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Result = TransferMatchResult.Cancel;
        Close();
    }

    public static async Task<(TransferMatchResult Result, Guid? SelectedMatchId)> ShowAsync(
        Window owner,
        string sourceAccountName,
        DateOnly sourceDate,
        string sourcePayee,
        decimal sourceAmount,
        IReadOnlyList<TransferMatchCandidateDto> candidates)
    {
        var dialog = new TransferMatchConfirmationDialog
        {
            SourceAccountName = sourceAccountName,
            SourceDate = sourceDate.ToString("MM/dd/yyyy"),
            SourcePayee = sourcePayee,
            SourceAmountDisplay = sourceAmount.ToString("C2")
        };

        // Build selectable candidates - first one is selected by default
        var selectable = candidates.Select((c, i) => new SelectableMatchCandidate
        {
            TransactionId = c.TransactionId,
            AccountName = c.AccountName,
            Date = c.Date,
            PayeeName = c.PayeeName,
            Amount = c.Amount,
            IsSelected = i == 0 // Default select first one
        }).ToList();

        dialog.Candidates = selectable;
        // With zero candidates both flags stay false.
        dialog.IsSingleMatch = candidates.Count == 1;
        dialog.IsMultipleMatch = candidates.Count > 1;

        if (candidates.Count == 1)
        {
            var first = candidates[0];
            dialog.SingleMatchAccountName = first.AccountName;
            dialog.SingleMatchDate = first.Date.ToString("MM/dd/yyyy");
            dialog.SingleMatchPayee = first.PayeeName;
            dialog.SingleMatchAmountDisplay = first.Amount.ToString("C2");
        }

        dialog.DataContext = dialog;
        // This completes once one of the handlers above calls Close or the user closes the window.
        await dialog.ShowDialog(owner);

        return (dialog.Result, dialog.SelectedMatchTransactionId);
    }
}
