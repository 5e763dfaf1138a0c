/*
 * Copies the statement extractor wizard's shared state into bindable properties: LoadResults reads
 * confidence, generator, parsed transactions, warnings and optional balance validation from the
 * state given to the constructor. Nothing watches that state, so LoadResults must be called after
 * the state is filled, and again after it changes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.StatementExtractor.DTOs;

namespace RenlaRa.Desktop.ViewModels.StatementExtractor;

public partial class TestResultsStepViewModel : ViewModelBase
{
    private readonly StatementExtractorWizardState _state;

    [ObservableProperty]
    private double _confidence;

    [ObservableProperty]
    private string? _generatedBy;

    [ObservableProperty]
    private int _transactionCount;

    [ObservableProperty]
    private bool _balancePassed;

    [ObservableProperty]
    private decimal? _expectedBeginningBalance;

    [ObservableProperty]
    private decimal? _expectedEndingBalance;

    [ObservableProperty]
    private decimal? _calculatedEndingBalance;

    [ObservableProperty]
    private decimal? _balanceDifference;

    [ObservableProperty]
    private bool _hasBalanceValidation;

    public ObservableCollection<ParsedTransactionPreview> Transactions { get; } = new();
    public ObservableCollection<string> Warnings { get; } = new();

    public TestResultsStepViewModel(StatementExtractorWizardState state)
    {
        _state = state;
    }

    public void LoadResults()
    {
        Confidence = _state.Confidence;
        GeneratedBy = _state.GeneratedBy;
        TransactionCount = _state.ParsedTransactions.Count;

        // Clearing first makes repeated loads replace items rather than append them, and refilling
        // in place keeps bindings to the same collection instances.
        Transactions.Clear();
        foreach (var tx in _state.ParsedTransactions)
            Transactions.Add(tx);

        Warnings.Clear();
        foreach (var w in _state.Warnings)
            Warnings.Add(w);

        if (_state.BalanceValidation != null)
        {
            HasBalanceValidation = true;
            BalancePassed = _state.BalanceValidation.Passed;
            ExpectedBeginningBalance = _state.BalanceValidation.ExpectedBeginningBalance;
            ExpectedEndingBalance = _state.BalanceValidation.ExpectedEndingBalance;
            CalculatedEndingBalance = _state.BalanceValidation.CalculatedEndingBalance;
            BalanceDifference = _state.BalanceValidation.Difference;
        }
        else
        {
            // Only the flag is reset here, so the balance properties keep values from any earlier
            // load; views should check HasBalanceValidation before showing them.
            HasBalanceValidation = false;
        }
    }
}
