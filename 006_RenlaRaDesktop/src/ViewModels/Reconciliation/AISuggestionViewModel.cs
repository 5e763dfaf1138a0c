/*
 * Builds the reconciliation sidebar's suggestion cards and a breakdown of the unexplained
 * difference from a transaction collection the caller supplies, then turns the user's button
 * presses into callbacks. Initialize stores the session and difference, then runs one analysis
 * pass that fills Suggestions, replaces the summary and, when a difference of at least one cent
 * remains, builds the discrepancy explanation. UpdateDifference rebuilds only that explanation and
 * does not rerun the suggestion pass. The action commands hand the chosen action label to
 * OnSuggestionAction, which the owner sets, and then remove the card. Removing a card that carries
 * a smart match through accept, the secondary action or dismiss also clears the smart-match state.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// ViewModel for the AI Suggestions sidebar in the reconciliation screen
/// </summary>
public partial class AISuggestionViewModel : ViewModelBase
{
    #region Observable Properties

    /// <summary>
    /// Replaced with a new object at the end of each analysis pass rather than updated field by
    /// field.
    /// </summary>
    [ObservableProperty]
    private AIAnalysisSummary _analysisSummary = new();

    /// <summary>
    /// Null whenever the difference is under one cent, otherwise rebuilt by
    /// GenerateDiscrepancyExplanation.
    /// </summary>
    [ObservableProperty]
    private DiscrepancyExplanationData? _discrepancyExplanation;

    /// <summary>
    /// Set together with CurrentSmartMatch by GenerateSmartMatches, and cleared together with it
    /// when a card carrying a smart match is removed.
    /// </summary>
    [ObservableProperty]
    private bool _hasSmartMatch;

    [ObservableProperty]
    private SmartMatchData? _currentSmartMatch;

    /// <summary>
    /// Set true at the start and false at the end of the analysis pass, which runs synchronously.
    /// </summary>
    [ObservableProperty]
    private bool _isAnalyzing;

    /// <summary>
    /// Paired with LearningFeedbackMessage, and both are changed only through
    /// ShowLearningFeedbackMessage and DismissLearningFeedback.
    /// </summary>
    [ObservableProperty]
    private bool _showLearningFeedback;

    [ObservableProperty]
    private string _learningFeedbackMessage = string.Empty;

    /// <summary>
    /// HasDifference and FormattedDifference have no backing fields, so these attributes raise
    /// their change notifications whenever this value changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDifference))]
    [NotifyPropertyChangedFor(nameof(FormattedDifference))]
    private decimal _currentDifference;

    #endregion

    #region Collections

    /// <summary>
    /// Cleared at the start of each analysis pass, then filled in order: outstanding checks,
    /// duplicates, smart match, missing or fee card.
    /// </summary>
    public ObservableCollection<ReconciliationSuggestion> Suggestions { get; } = [];

    #endregion

    #region Computed Properties

    /// <summary>
    /// The sign is ignored and the threshold is one cent, so -0.01 gives true and 0.005 gives
    /// false.
    /// </summary>
    public bool HasDifference => Math.Abs(CurrentDifference) >= 0.01m;

    /// <summary>
    /// Uses the absolute value, so a difference of -25 is shown as 25 in the current culture's
    /// currency format with two decimals.
    /// </summary>
    public string FormattedDifference => Math.Abs(CurrentDifference).ToString("C2");

    #endregion

    #region Events

    /// <summary>
    /// Receives the suggestion and the action label and is invoked before the card is removed; when
    /// it is null the card is still removed.
    /// </summary>
    public Action<ReconciliationSuggestion, string>? OnSuggestionAction { get; set; }
    public Action? OnResolveAll { get; set; }

    #endregion

    #region Fields

    /// <summary>
    /// Set by Initialize and read only for the statement date in the bank-fee text, where a null
    /// session leaves the date empty.
    /// </summary>
    private ReconciliationSessionData? _session;
    /// <summary>
    /// Owned by the caller and only read here, so the analysis sees the collection's contents at
    /// the time it runs.
    /// </summary>
    private readonly ObservableCollection<ReconciliationTransactionViewModel> _transactions;

    #endregion

    #region Constructor

    public AISuggestionViewModel(ObservableCollection<ReconciliationTransactionViewModel> transactions)
    {
        _transactions = transactions ?? throw new ArgumentNullException(nameof(transactions));
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Each call reruns the full analysis and discards earlier cards. The difference is set first
    /// because HasDifference decides the missing-transaction and explanation steps.
    /// </summary>
    public void Initialize(ReconciliationSessionData session, decimal currentDifference)
    {
        _session = session ?? throw new ArgumentNullException(nameof(session));
        CurrentDifference = currentDifference;
        AnalyzeTranactions();
    }

    /// <summary>
    /// Update difference (call when difference changes)
    /// </summary>
    public void UpdateDifference(decimal newDifference)
    {
        // The explanation is rebuilt here, but the cards from the last analysis are left
        // unchanged.
        CurrentDifference = newDifference;
        if (HasDifference)
        {
            GenerateDiscrepancyExplanation();
        }
        else
        {
            // Clearing it hides the breakdown once the difference drops under one cent.
            DiscrepancyExplanation = null;
        }
    }

    #endregion

    #region Analysis

    /// <summary>
    /// Only the outstanding-check and duplicate steps add to itemsNeedingAttention; the smart-match
    /// and missing-transaction cards are not counted.
    /// </summary>
    private void AnalyzeTranactions()
    {
        IsAnalyzing = true;
        Suggestions.Clear();

        var perfectlyMatched = _transactions.Count(t => t.IsCleared);
        var itemsNeedingAttention = 0;
        var itemsToReview = 0;

        // 1. Check for outstanding checks
        var outstandingChecks = _transactions.Where(t => t.IsCheck && !t.IsCleared).ToList();
        foreach (var check in outstandingChecks)
        {
            // Whole days between today's local date and the check date, so a check dated 12 days
            // ago gives 12 and is treated as old.
            var daysSinceCheck = DateOnly.FromDateTime(DateTime.Now).DayNumber - check.Date.DayNumber;
            var isOld = daysSinceCheck > 10;

            Suggestions.Add(new ReconciliationSuggestion
            {
                Type = ReconciliationSuggestionType.OutstandingCheck,
                Title = $"Outstanding Check #{check.CheckNumber}",
                Description = $"Check for {check.FormattedAmount} dated {check.FormattedDate} hasn't cleared yet.",
                DetailedExplanation = isOld
                    ? $"Checks typically clear in 3-5 business days. This one is {daysSinceCheck} days old - you may want to follow up."
                    : "This check may still be in transit.",
                Amount = check.Amount,
                TransactionId = check.Id,
                PrimaryAction = "Mark as Cleared",
                SecondaryAction = "Keep Outstanding",
                TertiaryAction = "Void Check",
                ConfidencePercent = 90
            });
            itemsNeedingAttention++;
        }

        // 2. Check for possible duplicates
        var duplicates = FindPossibleDuplicates().Take(3);
        // Take(3) caps the cards at three pairs, although FindPossibleDuplicates still compares
        // every pair.
        foreach (var (txn1, txn2) in duplicates)
        {
            Suggestions.Add(new ReconciliationSuggestion
            {
                Type = ReconciliationSuggestionType.PossibleDuplicate,
                Title = "Possible Duplicate Transaction",
                Description = $"Two similar transactions on {txn1.FormattedDate}:",
                DetailedExplanation = $"• {txn1.Payee} {txn1.FormattedAmount}\n• {txn2.Payee} {txn2.FormattedAmount}\n\nThese might be the same transaction with different names.",
                Amount = txn1.Amount,
                TransactionId = txn1.Id,
                RelatedTransactionId = txn2.Id,
                PrimaryAction = "Merge (Keep First)",
                SecondaryAction = "Merge (Keep Second)",
                TertiaryAction = "Both Are Valid",
                ConfidencePercent = 75
            });
            itemsNeedingAttention++;
        }

        // 3. Generate smart match examples (demo purposes)
        GenerateSmartMatches();

        // 4. Check for missing transactions if there's a difference
        if (HasDifference)
        {
            // Runs after the smart-match step so that the fee or missing card comes last in the
            // list.
            GenerateMissingTransactionSuggestions();
        }

        // Calculate remaining items to review
        itemsToReview = _transactions.Count(t => !t.IsCleared) - itemsNeedingAttention;

        // A transaction can be counted both as an outstanding check and in one or more duplicate
        // pairs, so the subtraction can fall below zero; Math.Max clamps it. For example, 5
        // uncleared with 2 checks and 1 pair gives 2.
        AnalysisSummary = new AIAnalysisSummary
        {
            TotalTransactionsAnalyzed = _transactions.Count,
            PerfectlyMatchedCount = perfectlyMatched,
            ItemsNeedingAttention = itemsNeedingAttention,
            ItemsToReview = Math.Max(0, itemsToReview),
            IsAnalyzing = false,
            AnalysisStatusText = $"Analyzing {_transactions.Count} transactions against your statement..."
        };

        // Builds the explanation here too, so the state right after Initialize matches what
        // UpdateDifference would produce.
        if (HasDifference)
        {
            GenerateDiscrepancyExplanation();
        }

        IsAnalyzing = false;
    }

    /// <summary>
    /// Each unordered pair is compared once because j starts at i + 1, and cleared entries are
    /// excluded by the test inside the loop. For example, two uncleared entries on the same date at
    /// 19.99 with payees "Starbucks" and "STARBUCKS #12" form a pair.
    /// </summary>
    private List<(ReconciliationTransactionViewModel, ReconciliationTransactionViewModel)> FindPossibleDuplicates()
    {
        var duplicates = new List<(ReconciliationTransactionViewModel, ReconciliationTransactionViewModel)>();
        var uncleared = _transactions.ToList();

        for (int i = 0; i < uncleared.Count; i++)
        {
            for (int j = i + 1; j < uncleared.Count; j++)
            {
                var txn1 = uncleared[i];
                var txn2 = uncleared[j];

                // Same date and similar amount
                if (txn1.Date == txn2.Date &&
                    Math.Abs(txn1.Amount - txn2.Amount) < 0.01m &&
                    !txn1.IsCleared && !txn2.IsCleared)
                {
                    // Check for similar payees
                    if (PayeesSimilar(txn1.Payee, txn2.Payee) ||
                        // Treat payees like "Amazon" and "AMZN*Marketplace" as similar
                        (txn1.Payee.Contains("Amazon") && txn2.Payee.Contains("AMZN")))
                    {
                        // Nothing stops one transaction from appearing in several pairs.
                        duplicates.Add((txn1, txn2));
                    }
                }
            }
        }

        return duplicates;
    }

    /// <summary>
    /// Compares the first three characters, ignoring case, when both payees have at least three
    /// characters. Otherwise it compares the whole strings, so "Ab" matches "AB" but not "Abc".
    /// </summary>
    private static bool PayeesSimilar(string payee1, string payee2)
    {
        // Simple similarity check - first 3 characters match
        if (payee1.Length >= 3 && payee2.Length >= 3)
        {
            return payee1[..3].Equals(payee2[..3], StringComparison.OrdinalIgnoreCase);
        }
        return payee1.Equals(payee2, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Takes the first uncleared transaction whose payee contains "Amazon" in any case. When none
    /// is found, HasSmartMatch and CurrentSmartMatch keep whatever values they already had.
    /// </summary>
    private void GenerateSmartMatches()
    {
        // Get uncleared transaction for smart match demo
        var sampleTransaction = _transactions.FirstOrDefault(t => !t.IsCleared && t.Payee.Contains("Amazon", StringComparison.OrdinalIgnoreCase));

        if (sampleTransaction != null)
        {
            // The statement side reuses the transaction's amount, shifts its date by two days in
            // MM/dd form and uses a fixed statement payee string.
            var smartMatch = new SmartMatchData
            {
                OurDate = sampleTransaction.FormattedDate,
                OurPayee = sampleTransaction.Payee,
                OurAmount = sampleTransaction.FormattedAmount,
                StatementDate = sampleTransaction.Date.AddDays(2).ToString("MM/dd"),
                StatementPayee = "AMZN MKTP US*1234",
                StatementAmount = sampleTransaction.FormattedAmount,
                ConfidencePercent = 94,
                MatchReasons = ["Same amount", "Similar merchant name", "2-day date variance"]
            };

            // MatchReason joins the reasons with commas, giving "Same amount, Similar merchant
            // name, 2-day date variance".
            Suggestions.Add(new ReconciliationSuggestion
            {
                Type = ReconciliationSuggestionType.SmartMatch,
                Title = "Smart Match Found",
                Description = "AI found a likely match between your transaction and the bank statement.",
                Amount = sampleTransaction.Amount,
                TransactionId = sampleTransaction.Id,
                SmartMatch = smartMatch,
                PrimaryAction = "Confirm Match",
                SecondaryAction = "Not a Match",
                ConfidencePercent = 94,
                MatchReason = string.Join(", ", smartMatch.MatchReasons)
            });

            CurrentSmartMatch = smartMatch;
            HasSmartMatch = true;
        }
    }

    /// <summary>
    /// An absolute difference from 10 to 35 inclusive gives a bank-fee card and anything else above
    /// one cent gives a missing-transaction card. A difference of -12.50 therefore yields a fee
    /// card whose Amount keeps the sign.
    /// </summary>
    private void GenerateMissingTransactionSuggestions()
    {
        // If difference matches a typical bank fee amount
        if (Math.Abs(CurrentDifference) is >= 10 and <= 35)
        {
            Suggestions.Add(new ReconciliationSuggestion
            {
                Type = ReconciliationSuggestionType.BankFeeDetected,
                Title = "Bank Fee Detected",
                Description = $"Your statement shows a charge not in OtterLedger:",
                DetailedExplanation = $"{_session?.StatementDate:MM/dd} MONTHLY SVC FEE {CurrentDifference:C2}\n\nThis could be a bank fee.",
                Amount = CurrentDifference,
                PrimaryAction = "Add This Transaction",
                SecondaryAction = "Ignore",
                ConfidencePercent = 85
            });
        }
        else if (Math.Abs(CurrentDifference) > 0.01m)
        {
            Suggestions.Add(new ReconciliationSuggestion
            {
                Type = ReconciliationSuggestionType.MissingTransaction,
                Title = "Missing Transaction",
                Description = $"A transaction of {FormattedDifference} appears to be missing from your register.",
                DetailedExplanation = "Check your bank statement for a transaction that wasn't entered.",
                Amount = CurrentDifference,
                PrimaryAction = "Add Transaction",
                SecondaryAction = "Create Adjustment",
                ConfidencePercent = 60
            });
        }
    }

    /// <summary>
    /// Only a positive difference is attributed to outstanding checks. With a difference of 150 and
    /// checks of 100 and 30, 130 is explained and the remaining 20 is at most 35, so it becomes a
    /// possible bank fee. A difference of -40 skips the checks and reports 40 as "Transaction not
    /// recorded".
    /// </summary>
    private void GenerateDiscrepancyExplanation()
    {
        var items = new List<DiscrepancyItem>();
        decimal explainedAmount = 0;

        // Outstanding checks
        if (CurrentDifference > 0)
        {
            var outstandingCheckTotal = _transactions
                .Where(t => t.IsCheck && !t.IsCleared)
                .Sum(t => Math.Abs(t.Amount));

            if (outstandingCheckTotal > 0)
            {
                items.Add(new DiscrepancyItem
                {
                    Description = "Outstanding checks not yet cleared",
                    Amount = outstandingCheckTotal,
                    Type = ReconciliationSuggestionType.OutstandingCheck,
                    IsResolved = false
                });
                explainedAmount += outstandingCheckTotal;
            }
        }

        // Unexplained amount
        var unexplainedAmount = Math.Abs(CurrentDifference) - explainedAmount;
        // When outstanding checks exceed the difference, the unexplained amount is negative and no
        // second item is added.
        if (unexplainedAmount > 0.01m)
        {
            items.Add(new DiscrepancyItem
            {
                Description = unexplainedAmount <= 35 ? "Possible bank fee not recorded" : "Transaction not recorded",
                Amount = unexplainedAmount,
                Type = unexplainedAmount <= 35 ? ReconciliationSuggestionType.BankFeeDetected : ReconciliationSuggestionType.MissingTransaction,
                IsResolved = false
            });
        }

        // TotalDifference is always the absolute value, whatever the sign of the difference.
        DiscrepancyExplanation = new DiscrepancyExplanationData
        {
            TotalDifference = Math.Abs(CurrentDifference),
            Items = items
        };
    }

    #endregion

    #region Actions

    /// <summary>
    /// The toolkit generates AcceptSuggestionCommand from this method. The callback runs first with
    /// PrimaryAction, or "Accept" when that is null, then the feedback is shown and the card is
    /// removed.
    /// </summary>
    [RelayCommand]
    private void AcceptSuggestion(ReconciliationSuggestion suggestion)
    {
        if (suggestion == null)
        {
            return;
        }

        OnSuggestionAction?.Invoke(suggestion, suggestion.PrimaryAction ?? "Accept");

        // Show learning feedback for smart match confirmations
        if (suggestion.Type == ReconciliationSuggestionType.SmartMatch)
        {
            ShowLearningFeedbackMessage($"You confirmed that \"{suggestion.SmartMatch?.OurPayee}\" matches \"{suggestion.SmartMatch?.StatementPayee}\". I'll remember this for future reconciliations.");
        }

        // Removal happens after the callback, so the owner still sees the card in Suggestions when
        // it is called.
        Suggestions.Remove(suggestion);

        // Clear smart match if that was a smart match suggestion
        if (suggestion.SmartMatch != null)
        {
            HasSmartMatch = false;
            CurrentSmartMatch = null;
        }
    }

    /// <summary>
    /// Follows the same order as accept: callback with SecondaryAction or "Secondary", then
    /// removal, then the smart-match state is cleared.
    /// </summary>
    [RelayCommand]
    private void SecondaryAction(ReconciliationSuggestion suggestion)
    {
        if (suggestion == null)
        {
            return;
        }

        OnSuggestionAction?.Invoke(suggestion, suggestion.SecondaryAction ?? "Secondary");
        Suggestions.Remove(suggestion);

        if (suggestion.SmartMatch != null)
        {
            HasSmartMatch = false;
            CurrentSmartMatch = null;
        }
    }

    /// <summary>
    /// Never clears the smart-match state; no smart-match card built here sets a tertiary action.
    /// </summary>
    [RelayCommand]
    private void TertiaryAction(ReconciliationSuggestion suggestion)
    {
        if (suggestion == null)
        {
            return;
        }

        OnSuggestionAction?.Invoke(suggestion, suggestion.TertiaryAction ?? "Tertiary");

        // Learning feedback for duplicate rejections
        if (suggestion.Type == ReconciliationSuggestionType.PossibleDuplicate && suggestion.TertiaryAction == "Both Are Valid")
        {
            ShowLearningFeedbackMessage("Thanks for the feedback! I'll be more careful about identifying duplicates with similar amounts.");
        }

        Suggestions.Remove(suggestion);
    }

    /// <summary>
    /// Does not invoke OnSuggestionAction, so the owner is not told about a dismissal.
    /// </summary>
    [RelayCommand]
    private void DismissSuggestion(ReconciliationSuggestion suggestion)
    {
        if (suggestion == null)
        {
            return;
        }
        Suggestions.Remove(suggestion);

        if (suggestion.SmartMatch != null)
        {
            HasSmartMatch = false;
            CurrentSmartMatch = null;
        }
    }

    /// <summary>
    /// Only forwards to the owner; the cards and summary stay as they are.
    /// </summary>
    [RelayCommand]
    private void ResolveAllIssues()
    {
        OnResolveAll?.Invoke();
    }

    [RelayCommand]
    private void DismissLearningFeedback()
    {
        ShowLearningFeedback = false;
        LearningFeedbackMessage = string.Empty;
    }

    /// <summary>
    /// The text is set before the flag, so it is already in place when the panel becomes visible.
    /// </summary>
    private void ShowLearningFeedbackMessage(string message)
    {
        LearningFeedbackMessage = message;
        ShowLearningFeedback = true;
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Maps each suggestion type to an icon name, and any unlisted value falls back to
    /// "QuestionCircle".
    /// </summary>
    public static string GetSuggestionIcon(ReconciliationSuggestionType type) => type switch
    {
        ReconciliationSuggestionType.OutstandingCheck => "Document",
        ReconciliationSuggestionType.PossibleDuplicate => "Warning",
        ReconciliationSuggestionType.MissingTransaction => "Add",
        ReconciliationSuggestionType.AmountMismatch => "Money",
        ReconciliationSuggestionType.DateMismatch => "Calendar",
        ReconciliationSuggestionType.PendingTransaction => "Clock",
        ReconciliationSuggestionType.BankFeeDetected => "Building",
        ReconciliationSuggestionType.SmartMatch => "Sparkle",
        ReconciliationSuggestionType.Tip => "Info",
        _ => "QuestionCircle"
    };

    /// <summary>
    /// The arms are tested from the top and the first match wins, so 94 gives "High confidence", 75
    /// "Good match", 60 "Possible match" and 49 "Low confidence".
    /// </summary>
    public static string GetConfidenceLabel(int confidencePercent) => confidencePercent switch
    {
        >= 90 => "High confidence",
        >= 70 => "Good match",
        >= 50 => "Possible match",
        _ => "Low confidence"
    };

    #endregion
}
