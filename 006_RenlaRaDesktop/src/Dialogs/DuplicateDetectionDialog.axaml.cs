/*
 * Shows a modal window that compares a pending transaction with existing possible matches and
 * returns the user's decision. ShowAsync formats the source values into display strings, copies
 * each candidate DTO into a display object, chooses a subtitle and a default selection, binds the
 * window to itself, and then awaits its closing. Each button handler sets Result before calling
 * Close.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using RenlaRa.Application.Banking.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.Dialogs;

/// <summary>
/// Dialog shown when a newly imported/added transaction matches an existing one.
/// Displays the pending transaction alongside candidate matches so the user can
/// exclude the pending one as a duplicate or accept it anyway.
/// </summary>
public partial class DuplicateDetectionDialog : Window
{
    /// <summary>
    /// Starts as Cancelled, so closing the window without clicking a button reports a cancellation.
    /// </summary>
    public DuplicateDetectionResult Result { get; private set; } = DuplicateDetectionResult.Cancelled;

    public string SourceAccountName { get; set; } = "";
    public string SourceDate { get; set; } = "";
    public string SourcePayee { get; set; } = "";
    public string SourceAmountDisplay { get; set; } = "";
    public List<DuplicateCandidateDisplay> Candidates { get; set; } = new();
    public DuplicateCandidateDisplay? SelectedCandidate { get; set; }
    public string SubtitleText { get; set; } = "";

    public DuplicateDetectionDialog()
    {
        InitializeComponent();
    }

    private void OnExcludeClick(object? sender, RoutedEventArgs e)
    {
        // When nothing is selected, the id passed is null. This can happen when several candidates
        // were listed and the user picked none.
        Result = DuplicateDetectionResult.Excluded(SelectedCandidate?.TransactionId);
        Close();
    }

    private void OnAcceptAnywayClick(object? sender, RoutedEventArgs e)
    {
        Result = DuplicateDetectionResult.Accepted;
        Close();
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Result = DuplicateDetectionResult.Cancelled;
        Close();
    }

    private void OnCandidateSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // A cleared selection, or an item that is not a candidate, yields null through the as
        // cast.
        if (sender is ListBox lb)
            SelectedCandidate = lb.SelectedItem as DuplicateCandidateDisplay;
    }

    public static async Task<DuplicateDetectionResult> ShowAsync(
        Window owner,
        string sourceAccountName,
        DateOnly sourceDate,
        string sourcePayee,
        decimal sourceAmount,
        IReadOnlyList<DuplicateCandidateDto> candidates)
    {
        var dialog = new DuplicateDetectionDialog
        {
            SourceAccountName = sourceAccountName,
            SourceDate = sourceDate.ToString("MM/dd/yyyy"),
            SourcePayee = sourcePayee,
            SourceAmountDisplay = sourceAmount.ToString("C2"),
        };

        var candidateDisplays = candidates.Select(c => new DuplicateCandidateDisplay
        {
            TransactionId = c.TransactionId,
            AccountName = c.AccountName,
            Date = c.Date,
            PayeeName = c.PayeeName,
            Amount = c.Amount,
            Status = c.Status,
            IsTransfer = c.IsTransfer,
            TransferAccountName = c.TransferAccountName
        }).ToList();

        dialog.Candidates = candidateDisplays;

        // Only a single candidate is preselected. With three candidates, the subtitle reads "3
        // similar transactions found..." and SelectedCandidate stays null. An empty list also
        // takes the else branch.
        if (candidates.Count == 1)
        {
            dialog.SelectedCandidate = candidateDisplays[0];
            dialog.SubtitleText = "A similar transaction already exists in this account. This may be a duplicate.";
        }
        else
        {
            dialog.SubtitleText = $"{candidates.Count} similar transactions found. Select the one that matches, or accept as a new transaction.";
        }

        // All properties are assigned before the window opens, so the bindings read their final
        // values.
        dialog.DataContext = dialog;

        // ShowDialog completes only after the window closes, so Result already holds the user's
        // final choice.
        await dialog.ShowDialog(owner);
        return dialog.Result;
    }
}
