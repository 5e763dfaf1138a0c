using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.ViewModels.Banking;

namespace RenlaRa.Desktop.Dialogs;

/// <summary>
/// Confirmation popup shown when a user triggers "Combine into Deposit"
/// on a multi-selection in the Banking Pending grid. Lets them pick the
/// target deposit date, payee, and optional memo, with a read-only
/// preview of the selected transactions so the popup carries the same
/// information they saw on the main screen.
///
/// On confirm, <see cref="ShowAsync"/> returns a result summarizing
/// the user's input.
/// </summary>
public partial class CombineIntoDepositDialog : Window
{
    /// <summary>
    /// User-editable deposit header date. Bound to the
    /// CalendarDatePicker.
    /// </summary>
    public DateTime? DepositDate { get; set; }

    /// <summary>
    /// User-editable payee. Pre-filled with the placeholder "Bank
    /// Deposit"; the user can replace it with the actual source name
    /// before accepting.
    /// </summary>
    public string? PayeeName { get; set; }

    /// <summary>
    /// Optional memo applied to the parent deposit row.
    /// </summary>
    public string? Memo { get; set; }

    /// <summary>
    /// Read-only list of the rows the combine will absorb. Captured by
    /// value at dialog-open time so background grid refreshes can't
    /// surprise the user mid-confirmation.
    /// </summary>
    public List<CombineIntoDepositRow> Rows { get; set; } = new();

    /// <summary>Selection count, formatted for the header banner.</summary>
    public string SelectionHeader { get; set; } = "Selected Transactions";

    /// <summary>Formatted signed total across all rows.</summary>
    public string TotalDisplay { get; set; } = "$0.00";

    /// <summary>True when the user clicked Combine, false on Cancel.</summary>
    private bool _accepted;

    public CombineIntoDepositDialog()
    {
        InitializeComponent();
    }

    private void OnAcceptClick(object? sender, RoutedEventArgs e)
    {
        // Set the flag before Close so ShowAsync reads it once the awaited dialog ends.
        _accepted = true;
        Close();
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        _accepted = false;
        Close();
    }

    /// <summary>
    /// Show the dialog as a modal child of <paramref name="owner"/> and
    /// return the user's input, or a cancelled result if they cancelled.
    /// </summary>
    public static async Task<CombineIntoDepositResult?> ShowAsync(
        Window owner,
        IReadOnlyList<PendingTransactionRowViewModel> selected)
    {
        // An empty selection must return here, because Max on line 105 throws on an empty
        // sequence.
        if (selected is null || selected.Count == 0)
            return CombineIntoDepositResult.Cancelled();

        // Snapshot the rows so updates to the source grid don't leak
        // into the dialog.
        var rows = selected.Select(t => new CombineIntoDepositRow
        {
            Id = t.Id,
            Date = t.Date,
            PayeeDisplay = string.IsNullOrWhiteSpace(t.PayeeName)
                ? (t.EditableDescription ?? t.Description)
                : t.PayeeName!,
            MemoDisplay = t.Memo ?? string.Empty,
            Amount = t.Amount
        }).ToList();

        // Amounts keep their sign, so 150.00 and -20.00 total 130.00. The header shows this total
        // with "C2" in the current culture's currency format.
        var total = rows.Sum(r => r.Amount);
        // The default deposit date is the latest date among the selected rows.
        var defaultDate = rows.Max(r => r.Date);

        var dialog = new CombineIntoDepositDialog
        {
            Rows = rows,
            DepositDate = defaultDate.ToDateTime(TimeOnly.MinValue),
            PayeeName = "Bank Deposit",
            Memo = null,
            SelectionHeader = $"{rows.Count} transactions selected",
            TotalDisplay = total.ToString("C2"),
        };
        // Bindings resolve against the dialog itself, matching x:DataType in the axaml. These
        // properties raise no change notifications, so set them all before the window is shown.
        dialog.DataContext = dialog;

        // Returns only after the window closes, whether by a button or by the title bar.
        await dialog.ShowDialog(owner);

        // Closing from the title bar leaves _accepted false and counts as a cancel.
        if (!dialog._accepted)
            return CombineIntoDepositResult.Cancelled();

        // If the user cleared the date picker, fall back to the latest row date.
        var date = dialog.DepositDate.HasValue
            ? DateOnly.FromDateTime(dialog.DepositDate.Value)
            : defaultDate;
        // A blank or whitespace-only payee falls back to "Bank Deposit". Otherwise the payee is
        // trimmed.
        var payee = string.IsNullOrWhiteSpace(dialog.PayeeName)
            ? "Bank Deposit"
            : dialog.PayeeName!.Trim();
        // A whitespace-only memo becomes null rather than an empty string.
        var memo = string.IsNullOrWhiteSpace(dialog.Memo)
            ? null
            : dialog.Memo!.Trim();

        return new CombineIntoDepositResult(true, date, payee, memo);
    }
}
