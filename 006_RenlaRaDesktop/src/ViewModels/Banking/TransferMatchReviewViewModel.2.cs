/*
 * Runs transfer matching and bulk confirmation through the mediator. Each run reloads the pending
 * list after its call, successful or not, and then reports the outcome in StatusMessage.
 */
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Queries.Banking;
using RenlaRa.Application.Commands.Banking;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class TransferMatchReviewViewModel
{
    /// <summary>
    /// Fixed confidence steps from 60 to 100 in tens.
    /// </summary>
    public static int[] ConfidenceOptions { get; } = [60, 70, 80, 90, 100];

    private Task ExecuteLoadPendingMatchesAsync()
    {
        return LoadPendingMatchesAsync();
    }

    private async Task ExecuteRunMatchingAsync()
    {
        StatusMessage = "Finding transfer matches…";
        var result = await _mediator.Send(
            new MatchTransfersCommand(GetCurrentMetadata()));

        await LoadPendingMatchesAsync();

        // The count is read after the reload, so it reflects the refreshed list.
        StatusMessage = result.IsSuccess
            ? $"Pending matches refreshed. {PendingMatches.Count} item(s) found."
            : $"Matching finished with an error: {result.ErrorDescription}";
    }

    private async Task ExecuteConfirmAllHighConfidenceAsync()
    {
        StatusMessage = "Confirming all high-confidence matches…";
        var result = await _mediator.Send(
            new ConfirmAllTransferMatchesCommand(MinimumConfidence, GetCurrentMetadata()));

        if (result.IsSuccess)
        {
            // Accumulates across runs, so confirming 3 and then 2 matches gives 5.
            ConfirmedCount += result.Value;
        }

        await LoadPendingMatchesAsync();

        StatusMessage = result.IsSuccess
            ? $"{result.Value} match(es) confirmed."
            : $"Confirmation failed: {result.ErrorDescription}";
    }
}
