/*
 * Lists products with their current cost per unit for editing and writes the entered costs back
 * through the mediator. The owner must call LoadAsync to fill Products from GetProductCostsQuery.
 * The save command then sends one ProductCostUpdateDto per row that has a cost. OnComplete and
 * OnCancel are callbacks to whoever opened the dialog.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Marketplace.Commands.SaveProductCosts;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetProductCosts;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

/// <summary>
/// ViewModel for the product cost entry dialog.
/// Allows users to enter landed cost per unit for uncosted SKUs,
/// enabling COGS JE generation during marketplace settlements.
/// </summary>
public partial class ProductCostDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    [ObservableProperty]
    private bool _hasProducts;

    [ObservableProperty]
    private bool _isSortEnabled = true;

    /// <summary>
    /// Rows are editable copies of the query result; after loading, only CostPerUnit can change.
    /// </summary>
    public ObservableCollection<EditableProductCostItem> Products { get; } = [];

    public Action? OnComplete { get; set; }
    public Action? OnCancel { get; set; }

    public ProductCostDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// The constructor does not call this, so Products stays empty until the owner awaits it.
    /// </summary>
    public async Task LoadAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var query = new GetProductCostsQuery();
            var result = await _mediator.Send(query);

            // Clearing first means a repeated LoadAsync replaces the rows rather than appending
            // duplicates.
            Products.Clear();
            foreach (var product in result.Products)
            {
                Products.Add(new EditableProductCostItem
                {
                    Sku = product.Sku,
                    ProductName = product.ProductName,
                    Platform = product.Platform,
                    UnitsSold = product.UnitsSold,
                    CostPerUnit = product.CurrentCostPerUnit,
                    ExistingCostId = product.ExistingCostId,
                });
            }

            // Set after the rows are added; an empty result gives false.
            HasProducts = Products.Count > 0;
        }
        catch (Exception ex)
        {
            SetError($"Failed to load product costs: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Rows whose cost is blank are skipped, so no null cost is ever sent; for rows with
            // costs 2.50, blank and 4.00, two DTOs are built.
            var costsToSave = Products
                .Where(p => p.CostPerUnit.HasValue)
                .Select(p => new ProductCostUpdateDto
                {
                    Sku = p.Sku,
                    Platform = p.Platform,
                    CostPerUnit = p.CostPerUnit!.Value,
                    ProductName = p.ProductName,
                })
                .ToList();

            // With no costs entered, no command is sent, but OnComplete is still invoked as after
            // a normal save.
            if (costsToSave.Count > 0)
            {
                var command = new SaveProductCostsCommand
                {
                    Costs = costsToSave,
                };
                await _mediator.Send(command);
            }

            // Reached only if the send did not throw; a failure sets the error and skips
            // OnComplete.
            OnComplete?.Invoke();
        }
        catch (Exception ex)
        {
            SetError($"Failed to save product costs: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel() => OnCancel?.Invoke();

    public partial class EditableProductCostItem : ObservableObject
    {
        public string Sku { get; init; } = string.Empty;
        public string? ProductName { get; init; }
        public MarketplacePlatform Platform { get; init; }
        public int UnitsSold { get; init; }

        /// <summary>
        /// Observable so edits raise change notifications; null means no cost has been entered for
        /// this SKU.
        /// </summary>
        [ObservableProperty]
        private decimal? _costPerUnit;

        public Guid? ExistingCostId { get; init; }
    }
}
