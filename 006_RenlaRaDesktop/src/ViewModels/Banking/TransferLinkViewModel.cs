/*
 * Wraps a transfer match suggestion for display, exposing the source transaction and its optional
 * suggested counterpart with defaults when there is no match. Every value is computed from the DTO
 * on read, so nothing here raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel wrapper for TransferMatchSuggestionDto
/// </summary>
public class TransferLinkViewModel : ObservableObject
{
    public TransferMatchSuggestionDto Source { get; }

    public Guid SourceTransactionId => Source.TransactionId;
    public Guid TargetTransactionId => Source.SuggestedMatch?.TransactionId ?? Guid.Empty;
    
    public string SourceAccountName => Source.AccountName;
    public string TargetAccountName => Source.SuggestedMatch?.AccountName ?? "";
    
    public DateOnly SourceDate => Source.Date;
    public DateOnly? TargetDate => Source.SuggestedMatch?.Date;
    
    public string SourcePayeeName => Source.PayeeName;
    public string TargetPayeeName => Source.SuggestedMatch?.PayeeName ?? "";
    
    public decimal Amount => Math.Abs(Source.Amount);
    
    public int Confidence => Source.Confidence ?? 0;
    
    public string MatchMethod => Source.MatchMethod ?? "";
    public string MatchReason => Source.MatchReason;
    
    /// <summary>
    /// Bands are 90 and above for High, 70 to 89 for Medium, and below 70 for Low; a null
    /// confidence counts as 0, so it is Low.
    /// </summary>
    public bool IsHighConfidence => Confidence >= 90;
    public bool IsMediumConfidence => Confidence >= 70 && Confidence < 90;
    public bool IsLowConfidence => Confidence < 70;
    
    public string ConfidenceLevel => IsHighConfidence ? "High" : IsMediumConfidence ? "Medium" : "Low";
    
    public string DisplaySummary => $"{SourceAccountName} → {TargetAccountName}: {Amount:C}";
    
    /// <summary>
    /// This is the absolute day gap: a source on day 10 and a target on day 8 gives 2. With no
    /// target it is null, so IsSameDate is false.
    /// </summary>
    public int? DateDifference => TargetDate.HasValue 
        ? Math.Abs(TargetDate.Value.DayNumber - SourceDate.DayNumber) 
        : null;

    public bool IsSameDate => DateDifference == 0;

    public TransferLinkViewModel(TransferMatchSuggestionDto source)
    {
        Source = source ?? throw new ArgumentNullException(nameof(source));
    }
}
