/*
 * Shows the linked bank accounts found broken during a sync preview and lets the user pick, per
 * account or for all at once, whether to remove the link or keep its history. Each account starts
 * out set to removal. ContinueSyncAsync splits the accounts by that choice and sends
 * RemoveLinkedAccountsCommand up to twice: the removal batch first, then the keep batch. It calls
 * the host's OnContinue only when every command it sent succeeds. A failure or exception instead
 * fills ErrorMessage and leaves the dialog open.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using MediatR;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// Dialog for warning about broken account links detected during sync preview.
/// </summary>
public partial class BrokenLinksWarningDialogViewModel : ViewModelBase
{
    private readonly IScopedMediator _mediator;
    private readonly Guid _bankConnectionId;
    private readonly ILogger<BrokenLinksWarningDialogViewModel>? _logger;

    public ObservableCollection<BrokenLinkItem> BrokenLinks { get; } = [];

    [ObservableProperty]
    private bool _isProcessing;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>
    /// Derived from ErrorMessage: null or empty means no error is shown.
    /// </summary>
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    /// <summary>
    /// Only the count 1 gets the singular wording; for example 0 gives "0 Account Link Issues" and
    /// 3 gives "3 Account Link Issues".
    /// </summary>
    public string TitleText => BrokenLinks.Count == 1
        ? "1 Account Link Issue"
        : $"{BrokenLinks.Count} Account Link Issues";

    public string DescriptionText => BrokenLinks.Count == 1
        ? "The following account no longer exists in SimpleFin:"
        : "The following accounts no longer exist in SimpleFin:";

    public Action? OnContinue { get; set; }
    public Action? OnCancelled { get; set; }

    public BrokenLinksWarningDialogViewModel(
        IScopedMediator mediator,
        Guid bankConnectionId,
        IReadOnlyList<LinkedBankAccountDto> brokenLinks,
        ILogger<BrokenLinksWarningDialogViewModel>? logger = null)
    {
        _mediator = mediator;
        _bankConnectionId = bankConnectionId;
        _logger = logger;

        // Each DTO becomes one item set to RemoveLink. A null InternalAccountName falls back to
        // "Linked Account", and a null Mask becomes empty so DisplayName shows just the account
        // name.
        foreach (var link in brokenLinks)
        {
            BrokenLinks.Add(new BrokenLinkItem
            {
                LinkedAccountId = link.Id,
                ExternalAccountId = link.ExternalAccountId,
                AccountName = link.AccountName,
                InternalAccountName = link.InternalAccountName ?? "Linked Account",
                Mask = link.Mask ?? string.Empty,
                Action = BrokenLinkAction.RemoveLink
            });
        }
    }

    [RelayCommand]
    private async Task ContinueSyncAsync()
    {
        // ErrorMessage is cleared so a retry starts without the previous failure text;
        // IsProcessing is reset in the finally block on every exit path.
        IsProcessing = true;
        ErrorMessage = null;

        try
        {
            _logger?.LogInformation("[BrokenLinks] Processing {Count} broken links", BrokenLinks.Count);

            // The two lists come from each item's current Action, so they reflect any per-item or
            // bulk choices made before Continue.
            var toDelete = BrokenLinks.Where(l => l.Action == BrokenLinkAction.RemoveLink).ToList();
            var toKeep = BrokenLinks.Where(l => l.Action == BrokenLinkAction.KeepHistory).ToList();

            // When nothing is marked for removal, no command is sent for this step.
            if (toDelete.Count > 0)
            {
                _logger?.LogDebug("[BrokenLinks] Removing {Count} linked accounts", toDelete.Count);
                // Same command as the keep path; DisableOnly false removes the link outright.
                var deleteCommand = new RemoveLinkedAccountsCommand(
                    _bankConnectionId,
                    toDelete.Select(l => l.LinkedAccountId).ToList(),
                    DisableOnly: false);

                var deleteResult = await _mediator.Send(deleteCommand);
                
                // A failed removal returns before the keep batch is sent, so OnContinue is not
                // called and the message stays visible.
                if (!deleteResult.Success)
                {
                    _logger?.LogError("[BrokenLinks] Failed to remove links: {Error}", deleteResult.ErrorMessage);
                    ErrorMessage = deleteResult.ErrorMessage;
                    return;
                }
                _logger?.LogInformation("[BrokenLinks] Removed {Count} linked accounts", deleteResult.RemovedCount);
            }

            if (toKeep.Count > 0)
            {
                _logger?.LogDebug("[BrokenLinks] Disabling sync for {Count} linked accounts", toKeep.Count);
                // DisableOnly true keeps the link and its history but stops syncing; the result's
                // RemovedCount is logged as the number disabled.
                var keepCommand = new RemoveLinkedAccountsCommand(
                    _bankConnectionId,
                    toKeep.Select(l => l.LinkedAccountId).ToList(),
                    DisableOnly: true);

                var keepResult = await _mediator.Send(keepCommand);

                // By this point any removal batch has already succeeded; only the disable step
                // failed.
                if (!keepResult.Success)
                {
                    _logger?.LogError("[BrokenLinks] Failed to disable links: {Error}", keepResult.ErrorMessage);
                    ErrorMessage = keepResult.ErrorMessage;
                    return;
                }
                _logger?.LogInformation("[BrokenLinks] Disabled sync for {Count} linked accounts", keepResult.RemovedCount);
            }

            // Reached only when each command sent succeeded. With an empty list no command is sent
            // and the dialog continues directly.
            OnContinue?.Invoke();
        }
        catch (Exception ex)
        {
            // Exceptions from the mediator are turned into a user-facing message prefixed "Failed
            // to process: ".
            _logger?.LogError(ex, "[BrokenLinks] Error processing broken links: {Message}", ex.Message);
            ErrorMessage = $"Failed to process: {ex.Message}";
        }
        finally
        {
            IsProcessing = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Sends no commands, so the broken links stay as they are.
        OnCancelled?.Invoke();
    }

    [RelayCommand]
    private void RemoveAll()
    {
        // Setting Action on each item triggers OnActionChanged, which refreshes that item's two
        // boolean bindings.
        foreach (var link in BrokenLinks)
        {
            link.Action = BrokenLinkAction.RemoveLink;
        }
    }

    [RelayCommand]
    private void KeepAll()
    {
        foreach (var link in BrokenLinks)
        {
            link.Action = BrokenLinkAction.KeepHistory;
        }
    }
}

/// <summary>
/// Item representing a single broken link.
/// </summary>
public partial class BrokenLinkItem : ObservableObject
{
    public Guid LinkedAccountId { get; set; }
    public string ExternalAccountId { get; set; } = string.Empty;
    public string AccountName { get; set; } = string.Empty;
    public string InternalAccountName { get; set; } = string.Empty;
    public string? Mask { get; set; }

    /// <summary>
    /// For example AccountName "Checking" with Mask "1234" gives "Checking ****1234".
    /// </summary>
    public string DisplayName => string.IsNullOrEmpty(Mask)
        ? AccountName
        : $"{AccountName} ****{Mask}";

    [ObservableProperty]
    private BrokenLinkAction _action;

    /// <summary>
    /// Paired booleans for two-way binding of the two choices. The setter ignores false, so
    /// clearing one choice does not change Action; only setting the other one to true does.
    /// </summary>
    public bool IsRemoveLink
    {
        get => Action == BrokenLinkAction.RemoveLink;
        set { if (value) Action = BrokenLinkAction.RemoveLink; }
    }

    public bool IsKeepHistory
    {
        get => Action == BrokenLinkAction.KeepHistory;
        set { if (value) Action = BrokenLinkAction.KeepHistory; }
    }

    /// <summary>
    /// Raised whenever Action changes, including bulk changes, so both derived booleans are
    /// re-read.
    /// </summary>
    partial void OnActionChanged(BrokenLinkAction value)
    {
        OnPropertyChanged(nameof(IsRemoveLink));
        OnPropertyChanged(nameof(IsKeepHistory));
    }
}
