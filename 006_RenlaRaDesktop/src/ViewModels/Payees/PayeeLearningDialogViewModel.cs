/*
 * Runs a dialog that asks whether a payee rename on one transaction should be learned as a rule.
 * ShowAsync fills the fields, shows the dialog, then asks the mediator how many other transactions
 * share the original payee. The "apply to existing" option is ticked only when that count is above
 * zero. Apply sends a learn command with the chosen options, hides the dialog and raises Applied
 * with the result; Skip hides it and raises Skipped. IsLoading covers both the count query and the
 * apply, so Apply does nothing while either is running.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Payees.Commands.LearnPayeeFromTransaction;
using RenlaRa.Application.Payees.Queries.GetSimilarTransactionCount;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Desktop.ViewModels.Payees;

public partial class PayeeLearningDialogViewModel : ObservableObject
{
    private readonly IMediator _mediator;

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private string _originalPayee = string.Empty;

    [ObservableProperty]
    private string _newPayee = string.Empty;

    [ObservableProperty]
    private string? _categoryName;

    [ObservableProperty]
    private bool _hasCategory;

    [ObservableProperty]
    private bool _applyToFuture = true;

    [ObservableProperty]
    private bool _applyToExisting;

    [ObservableProperty]
    private int _existingCount;

    [ObservableProperty]
    private bool _hasExistingTransactions;

    [ObservableProperty]
    private bool _isLoading;

    public Guid? CategoryId { get; private set; }
    public Guid? SourceTransactionId { get; private set; }
    public BusinessType BusinessType { get; private set; }

    public event EventHandler? Skipped;
    public event EventHandler<LearnPayeeResult>? Applied;

    public PayeeLearningDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    public async Task ShowAsync(
        string originalPayee,
        string newPayee,
        Guid? categoryId,
        string? categoryName,
        Guid? sourceTransactionId,
        BusinessType businessType = BusinessType.Personal)
    {
        OriginalPayee = originalPayee;
        NewPayee = newPayee;
        CategoryId = categoryId;
        CategoryName = categoryName;
        // Both parts are needed: an id with an empty or null name gives false.
        HasCategory = categoryId.HasValue && !string.IsNullOrEmpty(categoryName);
        SourceTransactionId = sourceTransactionId;
        BusinessType = businessType;
        // Reset on every show so choices from an earlier show don't carry over.
        ApplyToFuture = true;
        ApplyToExisting = false;
        IsLoading = true;
        IsVisible = true;

        try
        {
            var count = await _mediator.Send(
                new GetSimilarTransactionCountQuery(originalPayee, sourceTransactionId));

            ExistingCount = count;
            HasExistingTransactions = ExistingCount > 0;
            // Example: a count of 3 sets HasExistingTransactions and ticks ApplyToExisting; 0
            // clears both. If the query throws, the exception reaches the caller and ExistingCount
            // keeps its earlier value.
            ApplyToExisting = HasExistingTransactions;
        }
        finally
        {
            IsLoading = false;
        }
    }

    public void Hide()
    {
        IsVisible = false;
    }

    [RelayCommand]
    private void Skip()
    {
        Hide();
        Skipped?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private async Task ApplyAsync()
    {
        // Blocks a double submit, and blocks applying before the count query has finished.
        if (IsLoading)
        {
            return;
        }

        IsLoading = true;
        try
        {
            var result = await _mediator.Send(new LearnPayeeFromTransactionCommand(
                NewPayee,
                OriginalPayee,
                CategoryId,
                BusinessType,
                ApplyToExisting,
                SourceTransactionId));

            // Reached only if the command succeeds; on an exception the dialog stays visible and
            // Applied is not raised.
            Hide();
            Applied?.Invoke(this, result);
        }
        finally
        {
            IsLoading = false;
        }
    }
}
