/*
 * Adds display text, an optimistic active toggle and edit/delete requests to a categorisation rule
 * row. When IsActive changes, the new value is sent to the backend in the background. Success
 * raises ActiveChanged, while a failed result or an exception flips the flag back under a guard so
 * that the revert is not sent itself. Edit and Delete only raise events, leaving the owner to open
 * the editor or the delete dialog.
 */
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Queries.Banking;
using RenlaRa.Application.Commands.Banking;
using RenlaRa.Domain.Entities.Banking;
using RenlaRa.Desktop.ViewModels;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class CategoryRuleViewModel
{
    /// <summary>
    /// Set only while RevertIsActive flips the flag, so OnIsActiveChanged can tell a revert from a
    /// user toggle.
    /// </summary>
    private bool _isRevertingIsActive;

    public bool HasAccountScope => BankingAccountPks.Count > 0;

    public string CategoryDisplay => string.IsNullOrWhiteSpace(CategoryPath)
        ? CategoryName
        : $"{CategoryName} ({CategoryPath})";

    public string EffectiveCategoryDisplay
        => CategoryDisplay;

    public bool HasEffectiveCategory
        => CategoryPk.HasValue;

    /// <summary>
    /// Joins the account names, so Checking and Savings give "Checking, Savings"; with no names, or
    /// only blank ones, it reads "All accounts".
    /// </summary>
    public string AccountScopeDisplay => string.IsNullOrWhiteSpace(string.Join(", ", BankingAccountNames))
        ? "All accounts"
        : string.Join(", ", BankingAccountNames);

    /// <summary>
    /// Unlisted match types fall back to the enum name and the quoted value, so Contains with
    /// Safeway gives "Contains 'Safeway'".
    /// </summary>
    public string ConditionDisplay => MatchType switch
    {
        RuleMatchType.AbsoluteAmount => $"Absolute amount = {MatchValue}",
        RuleMatchType.Always => "Always",
        RuleMatchType.Regex => $"Regex: {MatchValue}",
        _ => $"{MatchType} '{MatchValue}'",
    };

    /// <summary>
    /// Raised when <see cref="IsActive"/> has been persisted to the backend.
    /// </summary>
    public event EventHandler? ActiveChanged;

    /// <summary>
    /// Raised when this rule should be opened in the editor.
    /// </summary>
    public event EventHandler? EditRequested;

    /// <summary>
    /// Raised when the user requests deletion for this rule.
    /// </summary>
    public event EventHandler? DeleteRequested;

    partial void OnIsActiveChanged(bool value)
    {
        if (_isRevertingIsActive)
        {
            return;
        }

        // The task is discarded because the toggle is already visible and ToggleIsActiveAsync
        // catches its own failures.
        _ = ToggleIsActiveAsync();
    }

    private async Task ToggleIsActiveAsync()
    {
        try
        {
            var metadata = UserProfileMetadataViewModel.GetDefaultMetadata();
            var command = new UpdateCategoryRuleIsActiveCommand(Pk, IsActive, metadata);
            var result = await Mediator.Send(command);

            if (result.IsSuccess)
            {
                ActiveChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // Revert optimistic toggle on failure.
                RevertIsActive();
            }
        }
        catch
        {
            // Revert optimistic toggle on unexpected failures.
            RevertIsActive();
        }
    }

    private void RevertIsActive()
    {
        _isRevertingIsActive = true;
        try
        {
            IsActive = !IsActive;
        }
        finally
        {
            _isRevertingIsActive = false;
        }
    }

    [RelayCommand]
    private void Edit()
    {
        EditRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Delete()
    {
        DeleteRequested?.Invoke(this, EventArgs.Empty);
    }
}
