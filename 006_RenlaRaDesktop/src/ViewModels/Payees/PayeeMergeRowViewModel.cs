/*
 * Holds one group of payees judged to be duplicates, shown as a row in which the user picks a
 * winner whose name becomes the editable canonical name. Applying passes the whole row to a
 * callback set from outside, which can read the winner, canonical name and LoserIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Payees.DTOs;

namespace RenlaRa.Desktop.ViewModels.Payees;

public partial class PayeeMergeRowViewModel : ObservableObject
{
    public int GroupIndex { get; init; }
    public IReadOnlyList<PayeeDuplicateItemDto> Items { get; init; } = Array.Empty<PayeeDuplicateItemDto>();
    public double Confidence { get; init; }
    public MatchAlgorithm MatchAlgorithm { get; init; }

    public string AlgorithmLabel => MatchAlgorithm switch
    {
        MatchAlgorithm.NormalizedName => "Exact",
        MatchAlgorithm.FuzzyMatch => "Fuzzy",
        MatchAlgorithm.CommonPrefix => "Prefix",
        MatchAlgorithm.AIConsensus => "AI",
        _ => "Unknown"
    };

    /// <summary>
    /// Confidence is printed rounded to a whole number without scaling, so 87.6 shows as "88%".
    /// </summary>
    public string ConfidenceDisplay => $"{Confidence:0}%";

    public int TotalTransactionCount => Items.Sum(i => i.TransactionCount);

    /// <summary>
    /// Also raises a change for WinnerName, since it is derived from this id.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WinnerName))]
    private Guid _selectedWinnerId;

    [ObservableProperty]
    private string _canonicalName = string.Empty;

    [ObservableProperty]
    private bool _isSelected = true;

    [ObservableProperty]
    private bool _isApplying;

    /// <summary>
    /// Empty when no item has the selected id, as with the default empty Guid before any pick.
    /// </summary>
    public string WinnerName => Items.FirstOrDefault(i => i.Id == SelectedWinnerId)?.Name ?? string.Empty;

    public Func<PayeeMergeRowViewModel, Task>? ApplyMergeCallback { get; set; }

    [RelayCommand]
    private void SelectWinner(Guid payeeId)
    {
        SelectedWinnerId = payeeId;
        var winner = Items.FirstOrDefault(i => i.Id == payeeId);
        // An unknown id still sets SelectedWinnerId but leaves CanonicalName unchanged.
        if (winner is not null)
        {
            CanonicalName = winner.Name;
        }
    }

    [RelayCommand]
    private async Task ApplyMergeAsync()
    {
        // Nothing here sets IsApplying, so this guard only blocks while other code has set it.
        if (IsApplying || ApplyMergeCallback is null)
        {
            return;
        }

        await ApplyMergeCallback(this);
    }

    /// <summary>
    /// Builds a new list on each read; if the winner id matches no item, every item counts as a
    /// loser.
    /// </summary>
    public IReadOnlyList<Guid> LoserIds =>
        Items.Where(i => i.Id != SelectedWinnerId).Select(i => i.Id).ToList();
}
