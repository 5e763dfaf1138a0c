/*
 * Shows the outcome of the statement extractor wizard and lets the user save the generated parser
 * locally or publish it. The displayed properties are copied from the shared wizard state at
 * construction and again whenever RefreshFromState is called. Saving creates a parser record if
 * the state has no ParserId yet, writes the new id back into the shared state, and then sends the
 * script update, mark-for-testing and promote commands in turn. Publishing only proceeds once
 * ParserId is set, so in practice it follows a save. Both commands share IsSaving and
 * StatusMessage, and both do nothing when no mediator was supplied.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.StatementExtractor.Commands.CreateStatementParser;
using RenlaRa.Application.StatementExtractor.Commands.MarkParserForTesting;
using RenlaRa.Application.StatementExtractor.Commands.PromoteParser;
using RenlaRa.Application.StatementExtractor.Commands.UpdateParserScript;

namespace RenlaRa.Desktop.ViewModels.StatementExtractor;

/// <summary>
/// ViewModel for the completed step that displays the result and optionally saves
/// the generated parser locally or submits it for community publication.
/// </summary>
public partial class PublishStepViewModel : ViewModelBase
{
    private readonly StatementExtractorWizardState _state;
    private readonly IMediator? _mediator;

    [ObservableProperty]
    private double _confidence;

    [ObservableProperty]
    private string _bankName = string.Empty;

    [ObservableProperty]
    private string _accountType = string.Empty;

    [ObservableProperty]
    private string? _generatedBy;

    [ObservableProperty]
    private int _iterationCount;

    [ObservableProperty]
    private int _transactionCount;

    [ObservableProperty]
    private bool _isSaving;

    [ObservableProperty]
    private bool _savedLocally;

    [ObservableProperty]
    private bool _publishedToAzure;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private bool _supportSubmitAvailable;

    /// <summary>
    /// Initializes a new instance of the <see cref="PublishStepViewModel"/> class.
    /// </summary>
    /// <param name="state">The shared wizard state.</param>
    /// <param name="mediator">
    /// The MediatR mediator used to send persistence commands, or <c>null</c> when
    /// persistence is not available.
    /// </param>
    public PublishStepViewModel(StatementExtractorWizardState state, IMediator? mediator = null)
    {
        _state = state;
        _mediator = mediator;
        // The snapshot is taken at construction, but earlier wizard steps may change the shared
        // state afterwards, which is why RefreshFromState exists.
        LoadFromState();
    }

    /// <summary>
    /// Refreshes all properties from the shared wizard state.
    /// Call this when transitioning to this step.
    /// </summary>
    public void RefreshFromState()
    {
        LoadFromState();
    }

    private void LoadFromState()
    {
        Confidence = _state.Confidence;
        BankName = _state.BankName;
        AccountType = _state.AccountType;
        GeneratedBy = _state.GeneratedBy;
        IterationCount = _state.IterationCount;
        // This is the list's count at load time and does not follow later changes to the list.
        TransactionCount = _state.ParsedTransactions.Count;
    }

    [RelayCommand]
    private async Task SaveLocallyAsync()
    {
        // This returns before IsSaving or StatusMessage change, so nothing is shown to the user in
        // this case.
        if (_mediator == null || string.IsNullOrEmpty(_state.GeneratedScript))
        {
            return;
        }

        IsSaving = true;
        StatusMessage = "Saving parser locally...";

        try
        {
            // Reusing an existing ParserId means repeated saves update the same record instead of
            // creating another. Storing the new id in the shared state is what later enables
            // publishing.
            if (_state.ParserId == null)
            {
                var createCmd = new CreateStatementParserCommand(
                    _state.BankName,
                    _state.BankFingerprint,
                    _state.AccountType);
                var newId = await _mediator.Send(createCmd);
                _state.ParserId = newId;
            }

            // At this point ParserId holds a value, either one it already had or the one just
            // created.
            await _mediator.Send(new UpdateParserScriptCommand(
                _state.ParserId.Value,
                _state.GeneratedScript,
                _state.Confidence,
                _state.GeneratedBy ?? "Unknown"));

            // Each command is awaited in sequence. If a later one throws, the earlier ones stay
            // applied and SavedLocally remains false.
            await _mediator.Send(new MarkParserForTestingCommand(_state.ParserId.Value));
            await _mediator.Send(new PromoteParserCommand(_state.ParserId.Value));

            SavedLocally = true;
            StatusMessage = "Parser saved and promoted to Production.";
        }
        catch (Exception ex)
        {
            // Any exception is shown in the status message and is not rethrown.
            StatusMessage = $"Save failed: {ex.Message}";
        }
        finally
        {
            // This runs on both success and failure, so the busy flag is always cleared.
            IsSaving = false;
        }
    }

    [RelayCommand]
    private void SubmitForSupport()
    {
        StatusMessage = "Support submission coming soon.";
    }

    [RelayCommand]
    private async Task PublishToAzureAsync()
    {
        // Without a saved parser id there is nothing to publish, so the command returns silently.
        if (_mediator == null || _state.ParserId == null)
        {
            return;
        }

        IsSaving = true;
        StatusMessage = "Publishing to community...";

        try
        {
            await _mediator.Send(new RenlaRa.Application.StatementExtractor.Commands.PublishParser.PublishParserCommand(
                _state.ParserId.Value));
            // This is set only after the publish command has completed without throwing.
            PublishedToAzure = true;
            StatusMessage = "Parser published to community library.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Publish failed: {ex.Message}";
        }
        finally
        {
            IsSaving = false;
        }
    }
}
