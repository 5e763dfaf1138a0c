/*
 * Runs one parser generation pass against the shared wizard state and reports it to the view.
 * GenerateAsync sends the PDF, the bank details, the interview result, the newest feedback and, on
 * later iterations, the prior script to the service. Progress callbacks update the phase fields
 * and the log. The result is either a clarification question or a script whose outputs are written
 * back into the state.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.StatementExtractor.DTOs;
using RenlaRa.Application.StatementExtractor.Services;

namespace RenlaRa.Desktop.ViewModels.StatementExtractor;

/// <summary>
/// Step 5: Generate parser with AI, show progress and results.
/// </summary>
public partial class GenerateParserStepViewModel : ViewModelBase
{
    private readonly StatementExtractorWizardState _state;
    private readonly IParserGenerationService? _parserGenerationService;

    [ObservableProperty]
    private bool _isGenerating;

    [ObservableProperty]
    private string _currentPhase = string.Empty;

    [ObservableProperty]
    private string _currentDescription = string.Empty;

    [ObservableProperty]
    private string? _currentProvider;

    [ObservableProperty]
    private int _percentComplete;

    [ObservableProperty]
    private bool _generationComplete;

    [ObservableProperty]
    private bool _generationFailed;

    [ObservableProperty]
    private string _failureMessage = string.Empty;

    public ObservableCollection<string> ProgressLog { get; } = new();
    public ObservableCollection<string> AvailableProviders { get; } = new();
    public int IterationCount => _state.IterationCount;

    public GenerateParserStepViewModel(StatementExtractorWizardState state,
        IParserGenerationService? parserGenerationService = null)
    {
        _state = state;
        _parserGenerationService = parserGenerationService;
    }

    public async Task GenerateAsync()
    {
        // Returns without changing any flag when there is no PDF or no service was injected, so
        // the view keeps its previous state.
        if (_state.PdfBytes == null || _parserGenerationService == null)
            return;

        IsGenerating = true;
        GenerationComplete = false;
        GenerationFailed = false;
        ProgressLog.Clear();
        AvailableProviders.Clear();

        foreach (var p in _parserGenerationService.AvailableProviders)
            AvailableProviders.Add(p);

        // Progress<T> posts this handler to the synchronization context captured at construction,
        // so bound properties and the log are updated on the context GenerateAsync was called
        // from.
        var progress = new Progress<ParserGenerationProgress>(p =>
        {
            CurrentPhase = p.Phase;
            CurrentDescription = p.Description;
            CurrentProvider = p.ProviderName;
            PercentComplete = p.PercentComplete;
            ProgressLog.Add($"[{p.Phase}] {p.Description}");
        });

        try
        {
            // Only the latest feedback entry is sent. An empty history gives null, as on the first
            // pass.
            var feedback = _state.FeedbackHistory.Count > 0
                ? _state.FeedbackHistory[^1]
                : null;

            // At IterationCount 0 no script is sent and generation starts fresh. Later passes send
            // the stored script to be refined.
            var existingScript = _state.IterationCount > 0 ? _state.GeneratedScript : null;

            var result = await _parserGenerationService.GenerateParserAsync(
                _state.PdfBytes,
                _state.BankName,
                _state.AccountType,
                _state.BankFingerprint,
                _state.InterviewResult,
                feedback,
                existingScript,
                progress);

            // A clarification question ends the pass early. It is stored for the feedback step,
            // GenerationComplete is set, and the script and result fields in the state keep their
            // old values.
            if (!string.IsNullOrEmpty(result.ClarificationQuestion))
            {
                _state.ClarificationQuestion = result.ClarificationQuestion;
                GenerationComplete = true;
                return;
            }

            _state.GeneratedScript = result.Script;
            _state.Confidence = result.Confidence;
            _state.GeneratedBy = result.GeneratedBy;
            _state.LastResult = result;
            _state.ParsedTransactions = result.Transactions;
            _state.BalanceValidation = result.BalanceValidation;
            _state.Analysis = result.Analysis;
            _state.Warnings = result.Warnings;

            GenerationComplete = true;
            ProgressLog.Add($"Complete! Confidence: {result.Confidence:P0}");
        }
        catch (Exception ex)
        {
            // The exception is caught rather than rethrown, so the caller's await completes
            // normally and the view reads the failure flags.
            GenerationFailed = true;
            FailureMessage = ex.Message;
            ProgressLog.Add($"FAILED: {ex.Message}");
        }
        finally
        {
            // This runs after success, the early return and failure alike, so the busy flag is
            // always cleared.
            IsGenerating = false;
        }
    }
}
