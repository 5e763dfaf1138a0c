/*
 * Shows the analysis result step for statement extraction, seeded from the shared
 * StatementExtractorWizardState, and optionally asks the mediator whether a parser already exists
 * for the statement's fingerprint. AnalyzeAsync copies bank name, account type and fingerprint
 * from the state, runs the lookup, then marks analysis complete. Later edits to BankName or
 * AccountType flow back into the state through generated change hooks.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.StatementExtractor.Queries.GetParserByFingerprint;

namespace RenlaRa.Desktop.ViewModels.StatementExtractor;

public partial class AnalyzeResultStepViewModel : ViewModelBase
{
    private readonly StatementExtractorWizardState _state;
    private readonly IMediator? _mediator;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private string _bankName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private string _accountType = string.Empty;

    [ObservableProperty]
    private string _fingerprint = string.Empty;

    [ObservableProperty]
    private double _detectionConfidence;

    [ObservableProperty]
    private bool _isAnalyzing;

    [ObservableProperty]
    private bool _hasExistingParser;

    [ObservableProperty]
    private string _existingParserInfo = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private bool _analysisComplete;

    /// <summary>
    /// The NotifyPropertyChangedFor attributes on the three inputs re-raise this property, and a
    /// name of only whitespace keeps it false.
    /// </summary>
    public bool CanProceed => AnalysisComplete && !string.IsNullOrWhiteSpace(BankName) && !string.IsNullOrWhiteSpace(AccountType);

    public AnalyzeResultStepViewModel(StatementExtractorWizardState state, IMediator? mediator = null)
    {
        _state = state;
        _mediator = mediator;
    }

    public async Task AnalyzeAsync()
    {
        // Returning here leaves every flag untouched, so a previous AnalysisComplete value
        // survives.
        if (_state.PdfBytes == null) return;

        IsAnalyzing = true;
        AnalysisComplete = false;
        HasExistingParser = false;

        try
        {
            // Each assignment fires its change hook, which writes the same value back into the
            // state.
            BankName = _state.BankName;
            AccountType = _state.AccountType;
            Fingerprint = _state.BankFingerprint;

            // With no mediator or no fingerprint the lookup is skipped, and analysis still
            // completes with no existing parser.
            if (_mediator != null && !string.IsNullOrEmpty(Fingerprint))
            {
                var existing = await _mediator.Send(new GetParserByFingerprintQuery(Fingerprint));
                if (existing != null)
                {
                    HasExistingParser = true;
                    // P0 renders a fraction as a whole percentage, so a Confidence of 0.85 shows
                    // as roughly 85%, with culture-dependent spacing.
                    ExistingParserInfo = $"v{existing.ActiveVersionNumber} ({existing.Status}) - " +
                                         $"Confidence: {existing.Confidence:P0}";
                }
            }

            AnalysisComplete = true;
        }
        finally
        {
            // If Send throws, AnalysisComplete stays false while this still clears the busy flag.
            IsAnalyzing = false;
        }
    }

    partial void OnBankNameChanged(string value)
    {
        _state.BankName = value;
    }

    partial void OnAccountTypeChanged(string value)
    {
        _state.AccountType = value;
    }
}
