/*
 * Wraps one match candidate and exposes its fields as read-only display properties, formatting
 * dates, currency, score and lists into strings and brushes for the view. Only IsSelected is
 * observable state. Every other value is read from the wrapped candidate on each access and raises
 * no change notification.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Amazon.DTOs;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for a single Amazon order match candidate
/// </summary>
public partial class AmazonMatchCandidateViewModel : ObservableObject
{
    private readonly TransactionAmazonMatchCandidate _candidate;

    public AmazonMatchCandidateViewModel(TransactionAmazonMatchCandidate candidate)
    {
        // Rejects null up front, because every property dereferences the candidate.
        _candidate = candidate ?? throw new ArgumentNullException(nameof(candidate));
    }

    public Guid OrderId => _candidate.OrderId;
    public string AmazonOrderNumber => _candidate.AmazonOrderNumber;
    public string OrderSummary => $"Order {_candidate.AmazonOrderNumber} • {_candidate.ShipDate:MMM d, yyyy}";
    /// <summary>
    /// Only exactly one item gets the singular wording; zero items reads as "0 items".
    /// </summary>
    public string ItemsSummary => _candidate.ItemCount == 1
        ? $"1 item: {_candidate.ItemsSummary}"
        : $"{_candidate.ItemCount} items: {_candidate.ItemsSummary}";
    /// <summary>
    /// Formatted with the current culture's currency format.
    /// </summary>
    public string AmountDisplay => _candidate.GrandTotal.ToString("C");
    public int Confidence => _candidate.Score;
    public string ConfidenceDisplay => $"{_candidate.Score}%";
    /// <summary>
    /// A score of 85 or more is green, 70 to 84 is orange, and anything lower is gray; for example,
    /// 84 gives orange.
    /// </summary>
    public IBrush ConfidenceBrush => _candidate.Score switch
    {
        >= 85 => Brushes.Green,
        >= 70 => Brushes.Orange,
        _ => Brushes.Gray
    };
    public IBrush ConfidenceTextBrush => Brushes.White;
    public DateOnly ShipDate => _candidate.ShipDate;
    public DateOnly OrderDate => _candidate.OrderDate;
    public decimal GrandTotal => _candidate.GrandTotal;
    public decimal ShippingTotal => _candidate.ShippingTotal;
    public int ItemCount => _candidate.ItemCount;
    public IReadOnlyList<TransactionAmazonMatchItem> Items => _candidate.Items;
    public string MatchReasonsText => string.Join(", ", _candidate.MatchReasons);
    public string WarningsText => _candidate.Warnings.Count > 0
        ? string.Join(", ", _candidate.Warnings)
        : string.Empty;
    /// <summary>
    /// Tested the same way as WarningsText, so the flag and the text agree.
    /// </summary>
    public bool HasWarnings => _candidate.Warnings.Count > 0;
    public bool IsRefundMatch => _candidate.IsRefundMatch;
    public Guid? ChargeId => _candidate.ChargeId;

    [ObservableProperty]
    private bool _isSelected;
}
