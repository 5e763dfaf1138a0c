/*
 * Loads one payee into editable fields, fills the category picker in the background, and saves
 * edits by sending an update command through MediatR. The constructor starts LoadCategoriesAsync
 * without awaiting it, so CategoryLookupItems and SelectedCategoryId are filled after
 * construction. SaveAsync checks the name, maps the business-type string to the domain enum, sends
 * the command and then calls OnSaved; an exception sets an error message instead. The owner sets
 * OnSaved and OnCancelled to react to Save and Cancel.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Desktop.Controls;

namespace RenlaRa.Desktop.ViewModels.Payees;

/// <summary>
/// Inline editor for a payee.
/// </summary>
public partial class PayeeEditorViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly Guid _payeeId;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private bool _isHidden;

    /// <summary>
    /// Holds one of the BusinessTypes strings; SaveAsync treats any value other than "Business" as
    /// Personal.
    /// </summary>
    [ObservableProperty]
    private string _selectedBusinessType = "Personal";

    [ObservableProperty]
    private Guid? _selectedCategoryId;

    public ObservableCollection<CategoryLookupItemWrapper> CategoryLookupItems { get; } = new();
    public ObservableCollection<string> BusinessTypes { get; } = new() { "Personal", "Business" };

    public int UsageCount { get; }
    public string LastUsedDisplay { get; }

    /// <summary>Invoked after a successful save.</summary>
    public Action? OnSaved { get; set; }
    /// <summary>Invoked when editing is cancelled.</summary>
    public Action? OnCancelled { get; set; }

    public PayeeEditorViewModel(IMediator mediator, PayeeMasterDto payee)
    {
        _mediator = mediator;
        _payeeId = payee.Id;
        Name = payee.Name;
        IsHidden = payee.IsHidden;
        SelectedBusinessType = payee.DefaultBusinessType;
        UsageCount = payee.UsageCount;
        // Shows month, day, year and 12-hour time in local time, or "Never" when there is no last
        // use.
        LastUsedDisplay = payee.LastUsedAt.HasValue
            ? payee.LastUsedAt.Value.ToLocalTime().ToString("MMM d, yyyy h:mm tt")
            : "Never";
        // This is not awaited: the constructor returns at the first await inside, and the list
        // fills in later.
        LoadCategoriesAsync(payee.DefaultCategoryId);
    }

    private async Task LoadCategoriesAsync(Guid? selectedCategoryId)
    {
        // If this fails, the list stays as filled so far and no error message is set.
        try
        {
            // Only visible categories are requested, so a hidden default category has no entry in
            // the list.
            var query = new RenlaRa.Application.Categories.Queries.GetAllCategories.GetAllCategoriesQuery(IncludeHidden: false);
            var categories = await _mediator.Send(query);

            // Sorting by FullPath keeps categories that share a path prefix next to each other.
            foreach (var cat in categories.OrderBy(c => c.FullPath))
                CategoryLookupItems.Add(new CategoryLookupItemWrapper(cat.Id, cat.FullPath, cat.Type.ToString()));

            // The selection is set after the list is filled, so it can match an entry already in
            // CategoryLookupItems.
            SelectedCategoryId = selectedCategoryId;
        }
        catch { }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // This check runs before IsLoading is set, so a blank name never reaches the command.
        if (string.IsNullOrWhiteSpace(Name))
        {
            SetError("Name is required.");
            return;
        }

        IsLoading = true;
        ClearError();

        try
        {
            var businessType = SelectedBusinessType == "Business"
                ? RenlaRa.Domain.Transactions.BusinessType.Business
                : RenlaRa.Domain.Transactions.BusinessType.Personal;

            // The name is trimmed only in the request; the Name property keeps any surrounding
            // spaces.
            var request = new UpdatePayeeMasterRequest
            {
                Name = Name.Trim(),
                DefaultCategoryId = SelectedCategoryId,
                DefaultBusinessType = businessType,
                IsHidden = IsHidden
            };

            var command = new RenlaRa.Application.Payees.Commands.UpdatePayeeMaster.UpdatePayeeMasterCommand(_payeeId, request);
            await _mediator.Send(command);

            // This runs only after the command completes without throwing.
            OnSaved?.Invoke();
        }
        catch (Exception ex)
        {
            SetError("Failed to save: " + ex.Message);
        }
        finally
        {
            // IsLoading is reset on both success and failure.
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // No state changes here; the owner decides what cancelling does.
        OnCancelled?.Invoke();
    }
}
