/*
 * Shows a modal choice for a bill payment: link it to an existing matching transaction, create a
 * new one, or cancel, and returns that choice to the caller. ShowAsync copies the payment details
 * and candidate DTOs into display properties, preselects the candidate when there is exactly one,
 * binds the window to itself and awaits its closing. Each button handler sets Result before
 * closing. Selection changes in the list update SelectedCandidate, which the link handler reads.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Application.Banking.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.Dialogs;

public partial class BillPaymentMatchDialog : Window
{
    /// <summary>
    /// Starts as Cancelled, so closing the window without pressing a button returns a cancel.
    /// </summary>
    public BillPaymentMatchResult Result { get; private set; } = BillPaymentMatchResult.Cancelled;
    public DuplicateCandidateDisplay? SelectedCandidate { get; set; }
    public string SourceAccountName { get; set; } = "";
    public string SourceDate { get; set; } = "";
    public string SourcePayee { get; set; } = "";
    public string SourceAmountDisplay { get; set; } = "";
    public List<DuplicateCandidateDisplay> Candidates { get; set; } = new();
    public string SubtitleText { get; set; } = "";

    public BillPaymentMatchDialog()
    {
        InitializeComponent();
    }

    private void OnLinkClick(object? sender, RoutedEventArgs e)
    {
        // With no candidate selected the click does nothing and the dialog stays open.
        if (SelectedCandidate != null)
        {
            Result = BillPaymentMatchResult.Linked(SelectedCandidate.TransactionId);
            Close();
        }
    }

    private void OnCreateNewClick(object? sender, RoutedEventArgs e)
    {
        Result = BillPaymentMatchResult.CreatedNew;
        Close();
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Result = BillPaymentMatchResult.Cancelled;
        Close();
    }

    private void OnCandidateSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox)
        {
            SelectedCandidate = listBox.SelectedItem as DuplicateCandidateDisplay;
        }
    }

    public static async Task<BillPaymentMatchResult> ShowAsync(
        Window owner,
        string accountName,
        DateOnly paymentDate,
        string payee,
        decimal amount,
        IReadOnlyList<DuplicateCandidateDto> candidates)
    {
        var dialog = new BillPaymentMatchDialog
        {
            SourceAccountName = accountName,
            SourceDate = paymentDate.ToString("MM/dd/yyyy"),
            SourcePayee = payee,
            SourceAmountDisplay = (-System.Math.Abs(amount)).ToString("C2"),
        };

        var displayCandidates = candidates.Select(c => new DuplicateCandidateDisplay
        {
            TransactionId = c.TransactionId,
            AccountName = c.AccountName,
            Date = c.Date,
            PayeeName = c.PayeeName,
            Amount = c.Amount,
            Status = c.Status,
            IsTransfer = c.IsTransfer,
            TransferAccountName = c.TransferAccountName,
        }).ToList();

        dialog.Candidates = displayCandidates;

        if (displayCandidates.Count == 1)
        {
            // A single match is preselected so Link works without the user choosing first.
            dialog.SelectedCandidate = displayCandidates[0];
            dialog.SubtitleText = "A matching transaction already exists in this account. Link to it instead of creating a duplicate?";
        }
        else
        {
            // With zero candidates this reads "0 matching transactions found" and nothing is
            // selected.
            dialog.SubtitleText = $"{candidates.Count} matching transactions found. Select one to link, or create a new transaction.";
        }

        // Bindings in the window resolve against the dialog's own properties.
        dialog.DataContext = dialog;

        await dialog.ShowDialog(owner);
        // Holds the value set by the last button handler, or Cancelled.
        return dialog.Result;
    }
}
