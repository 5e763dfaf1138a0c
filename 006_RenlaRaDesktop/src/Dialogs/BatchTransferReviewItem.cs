/*
 * Holds display text and match candidates for one source transaction, plus a create-new flag;
 * SelectedMatchId turns these into one candidate id or null.
 */
using RenlaRa.Desktop.Views;

namespace RenlaRa.Desktop.Dialogs;
public class BatchTransferReviewItem
{
    public Guid SourceTransactionId { get; init; }
    public bool CreateNewSelected { get; set; }
    public string SourceDescription { get; init; } = "";
    public string AmountDisplay { get; init; } = "";
    public string DateDisplay { get; init; } = "";
    /// <summary>
    /// If several candidates are marked selected, SelectedMatchId uses the first in list order, and
    /// it returns null when none is.
    /// </summary>
    public List<SelectableMatchCandidate> Candidates { get; init; } = new();

    /// <summary>The first selected candidate or null if CreateNewSelected.</summary>
    public Guid? SelectedMatchId => CreateNewSelected ? null : Candidates.FirstOrDefault(c => c.IsSelected)?.TransactionId;
}
