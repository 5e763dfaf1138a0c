/*
 * Wraps one orphaned transfer from the query as an immutable row, adding a selection flag and a
 * readable label for its problem.
 */
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Transactions.Queries.FindOrphanedTransfers;

namespace RenlaRa.Desktop.Dialogs;

/// <summary>Local row wrapper that adds an observable IsSelected flag.</summary>
public partial class OrphanedTransferItem : ObservableObject
{
    public Guid TransactionId { get; init; }
    public DateOnly Date { get; init; }
    public string Payee { get; init; } = "";
    public string AccountName { get; init; } = "";
    public decimal Amount { get; init; }
    public OrphanedTransferProblem Problem { get; init; }

    /// <summary>
    /// Starts true, so each row begins selected; the generated IsSelected property raises change
    /// notifications.
    /// </summary>
    [ObservableProperty] private bool _isSelected = true;

    /// <summary>
    /// Any value outside the four named cases, such as an undefined cast, yields "Unknown".
    /// </summary>
    public string ProblemDescription => Problem switch
    {
        OrphanedTransferProblem.PairMissing => "Pair deleted",
        OrphanedTransferProblem.PairNotLinkedBack => "Not linked back",
        OrphanedTransferProblem.PairExcluded => "Pair excluded",
        OrphanedTransferProblem.OrphanedCode => "Orphaned (no pair)",
        _ => "Unknown"
    };
}
