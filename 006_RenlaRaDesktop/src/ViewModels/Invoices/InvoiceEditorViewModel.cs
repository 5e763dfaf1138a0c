/*
 * Holds the state and commands of a screen that creates or edits one invoice: its header fields,
 * its line items and the totals derived from them. Data arrives through MediatR queries, either
 * loading a stored invoice or starting a new one with the next invoice number. It leaves through
 * commands: create or update, finalize, delete, and per-line add, update, remove and move. For a
 * stored invoice, line item changes go to the store at once. For a new invoice, the lines stay in
 * memory until the create request carries them all. A cache invalidation event sets a reload flag
 * that the restore and navigation entry points consume.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Invoices.Commands.AddLineItem;
using RenlaRa.Application.Invoices.Commands.CreateInvoice;
using RenlaRa.Application.Invoices.Commands.DeleteInvoice;
using RenlaRa.Application.Invoices.Commands.MoveLineItem;
using RenlaRa.Application.Invoices.Commands.RemoveLineItem;
using RenlaRa.Application.Invoices.Commands.UpdateInvoice;
using RenlaRa.Application.Invoices.Commands.UpdateLineItem;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Queries.GetCustomers;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Application.Invoices.Queries.GetInvoiceById;
using RenlaRa.Application.Invoices.Queries.GetNextInvoiceNumber;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// ViewModel for the invoice create/edit screen.
/// </summary>
public partial class InvoiceEditorViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;
    private readonly IInvoicePdfService _pdfService;
    /// <summary>
    /// Optional. When it is null, no invalidation handler is attached, so _needsReload is never set
    /// and every InvalidateAll call is skipped.
    /// </summary>
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    /// <summary>
    /// Set only by OnCacheInvalidated. Cleared either by OnRestoredFromCache, which then reloads,
    /// or by OnNavigatedTo, which also clears the service's dirty mark.
    /// </summary>
    private bool _needsReload;
    /// <summary>
    /// The row opened by EditLineItem, or null after AddLineItem. OnLineItemSaved uses it to tell
    /// which unsaved row (Id of Guid.Empty) the dialog was editing.
    /// </summary>
    private InvoiceLineItemViewModel? _editingLineItem;

    #region Observable Properties

    [ObservableProperty]
    private Guid? _invoiceId;

    /// <summary>
    /// Kept in step with SelectedCustomer by OnSelectedCustomerChanged. Save and validation read
    /// this Id, not the object.
    /// </summary>
    [ObservableProperty]
    private Guid? _selectedCustomerId;

    /// <summary>
    /// Setting this also sets SelectedCustomerId and marks the editor as having unsaved changes.
    /// </summary>
    [ObservableProperty]
    private CustomerLookupDto? _selectedCustomer;

    [ObservableProperty]
    private string _invoiceNumber = string.Empty;

    /// <summary>
    /// Passed both to the next-number query and to the create request.
    /// </summary>
    [ObservableProperty]
    private string _invoiceNumberPrefix = "INV-";

    /// <summary>
    /// A change to this value recomputes DueDate through the selected payment terms. Field
    /// initializers do not run that handler.
    /// </summary>
    [ObservableProperty]
    private DateTime? _issueDate = DateTime.Today;

    [ObservableProperty]
    private DateTime? _dueDate = DateTime.Today.AddDays(30);

    [ObservableProperty]
    private string? _notes;

    [ObservableProperty]
    private string? _terms;

    [ObservableProperty]
    private string? _customerReference;

    [ObservableProperty]
    private bool _applyTax;

    /// <summary>
    /// A percentage: a rate of 8.25 means 8.25 percent. It only takes effect when ApplyTax is true.
    /// </summary>
    [ObservableProperty]
    private decimal _taxRate;

    [ObservableProperty]
    private InvoiceLineItemViewModel? _selectedLineItem;

    [ObservableProperty]
    private InvoiceStatus _status = InvoiceStatus.Draft;

    [ObservableProperty]
    private bool _canEdit = true;

    [ObservableProperty]
    private bool _isLineItemDialogOpen;

    [ObservableProperty]
    private bool _isCustomerSelectorOpen;

    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    [ObservableProperty]
    private LineItemDialogViewModel? _lineItemDialogViewModel;

    /// <summary>
    /// The change handlers set this to true. Load, initialize, save and reset set it back to false
    /// after their own setters have run.
    /// </summary>
    [ObservableProperty]
    private bool _hasUnsavedChanges;

    [ObservableProperty]
    private bool _isPreviewVisible;

    [ObservableProperty]
    private string? _customerError;

    [ObservableProperty]
    private string? _paymentTermsText;

    /// <summary>
    /// A change to this recomputes DueDate from IssueDate. The default is not applied by a handler
    /// when the object is built.
    /// </summary>
    [ObservableProperty]
    private string? _selectedPaymentTerms = "Net 30";

    [ObservableProperty]
    private bool _isPrinting;

    #endregion

    #region Computed Properties

    /// <summary>
    /// Gets status display name.
    /// </summary>
    public string StatusDisplayName => Status.GetDisplayName();

    /// <summary>
    /// Gets status color.
    /// </summary>
    public string StatusColor => Status.GetStatusColor();

    /// <summary>
    /// Gets whether this is a new invoice.
    /// </summary>
    public bool IsNewInvoice => InvoiceId == null;

    /// <summary>
    /// Gets whether the invoice can be sent.
    /// </summary>
    public bool CanSend => CanEdit && LineItems.Count > 0 && Total > 0 && SelectedCustomerId.HasValue;

    /// <summary>
    /// Gets whether the invoice can be deleted.
    /// </summary>
    public bool CanDelete => CanEdit && InvoiceId.HasValue;

    /// <summary>
    /// Gets whether there are line items.
    /// </summary>
    public bool HasLineItems => LineItems.Count > 0;

    /// <summary>
    /// Gets whether this ViewModel should be cached when navigating away.
    /// Returns false for pristine ViewModels (no unsaved changes, customer, line items or invoice number) so fresh ones are created on re-entry.
    /// </summary>
    public bool ShouldCache => HasUnsavedChanges || SelectedCustomerId != null || LineItems.Count > 0 || !string.IsNullOrEmpty(InvoiceNumber);

    /// <summary>
    /// Called after this ViewModel is restored from navigation cache.
    /// Re-reads the invoice from database if a pending save/cancel invalidated the cache.
    /// </summary>
    public void OnRestoredFromCache()
    {
        // The reload runs without being awaited. With a stored InvoiceId it reloads that invoice;
        // otherwise it starts a fresh new invoice.
        if (_needsReload)
        {
            _needsReload = false;
            // Reload from database to get saved invoice ID, customer, line items, etc.
            _ = InvoiceId != null ? LoadInvoiceAsync(InvoiceId.Value) : InitializeNewInvoiceAsync();
        }
        Serilog.Log.Information("[InvoiceEditor] OnRestoredFromCache called - HasUnsavedChanges={HasChanges}, CustomerId={CustomerId}, LineItems={Count}",
            HasUnsavedChanges, SelectedCustomerId, LineItems.Count);

        // Force update computed properties
        OnPropertyChanged(nameof(HasUnsavedChanges));
        // Sums and totals are computed properties with no change notifications of their own, so
        // bindings are nudged to read them again after restore.
        OnPropertyChanged(nameof(SelectedCustomer));
        OnPropertyChanged(nameof(LineItems));
        OnPropertyChanged(nameof(Subtotal));
        OnPropertyChanged(nameof(Total));
    }

    /// <summary>
    /// Gets the title.
    /// </summary>
    public string PageTitle => IsNewInvoice ? "Create Invoice" : "Edit Invoice";

    /// <summary>
    /// Gets whether a customer is selected.
    /// </summary>
    public bool HasSelectedCustomer => SelectedCustomer != null;

    /// <summary>
    /// Gets the customer billing address from the selected customer.
    /// </summary>
    public string? CustomerBillingAddress => SelectedCustomer?.Address;

    /// <summary>
    /// Gets the subtotal.
    /// </summary>
    public decimal Subtotal => LineItems.Sum(li => li.Amount);

    /// <summary>
    /// Gets the taxable subtotal.
    /// </summary>
    public decimal TaxableSubtotal => LineItems.Where(li => li.IsTaxable).Sum(li => li.Amount);

    /// <summary>
    /// Gets the tax amount.
    /// </summary>
    public decimal TaxAmount => ApplyTax && TaxRate > 0
        ? Math.Round(TaxableSubtotal * TaxRate / 100, 2)
        : 0;

    /// <summary>
    /// Gets the total.
    /// </summary>
    public decimal Total => Subtotal + TaxAmount;

    // Formatted versions
    public string FormattedSubtotal => Subtotal.ToString("C");
    /// <summary>
    /// The "C" format uses the current culture's currency symbol and decimal places.
    /// </summary>
    public string FormattedTaxableSubtotal => TaxableSubtotal.ToString("C");
    public string FormattedTaxAmount => TaxAmount.ToString("C");
    public string FormattedTotal => Total.ToString("C");
    /// <summary>
    /// F2 always shows two decimals: a rate of 7 shows as "7.00%", and 8.25 as "8.25%".
    /// </summary>
    public string TaxRateDisplay => $"{TaxRate:F2}%";

    /// <summary>
    /// Gets available payment terms options.
    /// </summary>
    public IReadOnlyList<string> PaymentTermsOptions { get; } =
        ["Due on Receipt", "Net 10", "Net 15", "Net 30", "Net 45", "Net 60", "Net 90", "Custom"];

    #endregion

    #region Collections

    /// <summary>
    /// Filled by LoadCustomersAsync with active customers only. A loaded invoice's customer is
    /// looked up in this list.
    /// </summary>
    public ObservableCollection<CustomerLookupDto> Customers { get; } = [];
    /// <summary>
    /// The source for Subtotal, TaxableSubtotal and Total. Each row is wired with edit and delete
    /// callbacks when it is added.
    /// </summary>
    public ObservableCollection<InvoiceLineItemViewModel> LineItems { get; } = [];

    #endregion

    #region Callbacks

    /// <summary>
    /// Set by the host. OnSaved runs after a successful save, before the reset. OnCancelled runs on
    /// Cancel and after a successful delete.
    /// </summary>
    public Action? OnSaved { get; set; }
    public Action? OnCancelled { get; set; }

    #endregion

    #region Constructor

    public InvoiceEditorViewModel(
        IMediator mediator,
        INavigationService navigationService,
        IInvoicePdfService pdfService,
        ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _navigationService = navigationService;
        _pdfService = pdfService;
        _cacheInvalidationService = cacheInvalidationService;

        if (_cacheInvalidationService != null)
        {
            // The subscription is made once, here, for the lifetime of this instance.
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }
    }

    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        // Only an invalidation of every cache type marks this editor for reload. Narrower
        // invalidations are ignored.
        if (e.CacheType == CacheType.All)
        {
            _needsReload = true;
        }
    }

    #endregion

    #region INavigationAware

    /// <summary>
    /// A Guid parameter loads that invoice. Any other value, null included, starts a new invoice.
    /// Both loads are started without awaiting, and each handles its own errors.
    /// </summary>
    public void OnNavigatedTo(object? parameter)
    {
        if (_needsReload)
        {
            _needsReload = false;
            // Because this navigation reloads anyway, the pending dirty mark is cleared here so it
            // is not acted on twice.
            _cacheInvalidationService?.ClearDirty(CacheType.All);
        }

        if (parameter is Guid invoiceId)
        {
            _ = LoadInvoiceAsync(invoiceId);
        }
        else
        {
            _ = InitializeNewInvoiceAsync();
        }
    }

    public void OnNavigatedFrom()
    {
    }

    #endregion

    #region Commands - Load/Initialize

    /// <summary>
    /// Sets IsLoading for the whole call and clears it in finally, even on the not-found early
    /// return.
    /// </summary>
    [RelayCommand]
    private async Task LoadInvoiceAsync(Guid invoiceId)
    {
        IsLoading = true;
        ClearError();

        try
        {
            var invoice = await _mediator.Send(new GetInvoiceByIdQuery(invoiceId));
            if (invoice == null)
            {
                SetError("Invoice not found.");
                return;
            }

            // Load customers into the Customers collection
            await LoadCustomersAsync();

            InvoiceId = invoice.Id;
            SelectedCustomerId = invoice.CustomerId;
            // If the customer is not among the active customers, this becomes null. When it held
            // an earlier value, its change handler then also clears SelectedCustomerId.
            SelectedCustomer = Customers.FirstOrDefault(c => c.Id == invoice.CustomerId);
            InvoiceNumber = invoice.InvoiceNumber;
            // IssueDate is set before DueDate because its change handler recomputes DueDate from
            // the payment terms. Setting DueDate afterwards keeps the stored due date.
            IssueDate = invoice.IssueDate;
            DueDate = invoice.DueDate;
            Notes = invoice.Notes;
            Terms = invoice.Terms;
            CustomerReference = invoice.CustomerReference;
            ApplyTax = invoice.ApplyTax;
            // A stored null tax rate is shown as 0.
            TaxRate = invoice.TaxRate ?? 0;
            Status = invoice.Status;
            CanEdit = invoice.CanEdit;

            // The rows are rebuilt, and each one gets callbacks so its own edit and delete buttons
            // route back to this view model.
            LineItems.Clear();
            foreach (var lineItem in invoice.LineItems)
            {
                var viewModel = InvoiceLineItemViewModel.FromDto(lineItem);
                viewModel.OnEditRequested = EditLineItem;
                viewModel.OnDeleteRequested = RemoveLineItem;
                LineItems.Add(viewModel);
            }

            // Reset after all the setters above, because several of their change handlers set this
            // flag to true.
            HasUnsavedChanges = false;
            UpdateCalculatedProperties();
        }
        catch (Exception ex)
        {
            SetError("Failed to load invoice: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task InitializeNewInvoiceAsync()
    {
        // An invoice opened earlier is cleared, so saving creates a new one; a new invoice in
        // progress keeps its customer and lines.
        if (InvoiceId != null) ResetEditor();
        IsLoading = true;
        ClearError();

        try
        {
            await LoadCustomersAsync();

            // The number is built from the current prefix, so a prefix change before this call
            // affects the number returned.
            var nextNumber = await _mediator.Send(new GetNextInvoiceNumberQuery(InvoiceNumberPrefix));
            InvoiceNumber = nextNumber;
            IssueDate = DateTime.Today;
            // Set after IssueDate, so the due date is 30 days from today whatever the payment
            // terms handler computed when IssueDate changed.
            DueDate = DateTime.Today.AddDays(30);
            Status = InvoiceStatus.Draft;
            CanEdit = true;
            // Set last so the flags raised by the setters above do not count as user edits.
            HasUnsavedChanges = false;
        }
        catch (Exception ex)
        {
            SetError("Failed to initialize invoice: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Has no try block of its own. A failure surfaces through the caller's catch and error
    /// message.
    /// </summary>
    private async Task LoadCustomersAsync()
    {
        // Load customers from the database
        var customerViewModels = await _mediator.Send(new GetCustomersQuery(IncludeInactive: false, ActiveOnly: true));
        Customers.Clear();
        foreach (var c in customerViewModels)
        {
            // The customer's Summary is what appears as the billing address in
            // CustomerBillingAddress.
            Customers.Add(new CustomerLookupDto
            {
                Id = c.Id,
                Name = c.Name,
                ContactName = c.ContactName,
                Email = c.Email,
                Address = c.Summary,
                IsActive = c.IsActive
            });
        }
    }

    #endregion

    #region Commands - Save/Cancel

    /// <summary>
    /// Returns the invoice Id either way. For a new invoice the create request carries every line
    /// item. For a stored one only header fields are sent, because line item changes were already
    /// sent one by one.
    /// </summary>
    private async Task<Guid> SaveInvoiceInternalAsync()
    {
        if (IsNewInvoice)
        {
            var createRequest = new CreateInvoiceRequest
            {
                CustomerId = SelectedCustomerId!.Value,
                InvoiceNumber = InvoiceNumber,
                InvoiceNumberPrefix = InvoiceNumberPrefix,
                IssueDate = IssueDate ?? DateTime.Today,
                DueDate = DueDate ?? DateTime.Today.AddDays(30),
                Notes = Notes,
                Terms = Terms,
                TaxRate = ApplyTax ? TaxRate : null,
                ApplyTax = ApplyTax,
                CustomerReference = CustomerReference,
                LineItems = LineItems.Select(li => li.ToRequest()).ToList()
            };

            var newInvoiceId = await _mediator.Send(new CreateInvoiceCommand(createRequest));
            // Once set, IsNewInvoice turns false and printing becomes available through
            // OnInvoiceIdChanged.
            InvoiceId = newInvoiceId;
            return newInvoiceId;
        }
        else
        {
            var updateRequest = new UpdateInvoiceRequest
            {
                CustomerId = SelectedCustomerId,
                InvoiceNumber = InvoiceNumber,
                IssueDate = IssueDate ?? DateTime.Today,
                DueDate = DueDate ?? DateTime.Today.AddDays(30),
                Notes = Notes,
                Terms = Terms,
                TaxRate = ApplyTax ? TaxRate : null,
                ApplyTax = ApplyTax,
                CustomerReference = CustomerReference
            };

            await _mediator.Send(new UpdateInvoiceCommand(InvoiceId!.Value, updateRequest));
            return InvoiceId!.Value;
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // When validation fails, the error is already set and nothing is sent.
        if (!ValidateInvoice()) return;

        IsLoading = true;
        ClearError();

        try
        {
            await SaveInvoiceInternalAsync();

            // Clear cache so fresh ViewModel loads after navigation
            _cacheInvalidationService?.InvalidateAll("InvoiceChanged");

            HasUnsavedChanges = false;
            OnSaved?.Invoke();
            // The reset runs after OnSaved, so the callback still sees the saved values.
            ResetEditor();
            _navigationService.NavigateTo("Invoices");
        }
        catch (Exception ex)
        {
            SetError("Failed to save invoice: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task SaveAndFinalizeAsync()
    {
        if (!ValidateInvoice()) return;

        IsLoading = true;
        ClearError();

        try
        {
            // If finalizing fails after this save succeeded, the invoice stays saved with its Id
            // set. A retry then takes the update path.
            var newInvoiceId = await SaveInvoiceInternalAsync();

            // Finalize the invoice
            await _mediator.Send(new RenlaRa.Application.Invoices.Commands.Finalize.FinalizeInvoiceCommand(newInvoiceId));

            // Clear cache so fresh ViewModel loads after navigation
            _cacheInvalidationService?.InvalidateAll("InvoiceFinalized");

            HasUnsavedChanges = false;
            OnSaved?.Invoke();

            // newInvoiceId is captured before this reset clears InvoiceId, so navigation still
            // gets the right detail page.
            ResetEditor();
            // Navigate to detail view instead of back to list
            _navigationService.NavigateTo("InvoiceDetail", newInvoiceId);
        }
        catch (Exception ex)
        {
            SetError("Failed to finalize invoice: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Nothing is sent to the store here. Line item changes already sent for a stored invoice
        // stay in place.
        OnCancelled?.Invoke();
        ResetEditor();
        _navigationService.NavigateTo("Invoices");
    }

    /// <summary>
    /// Tax settings, status, CanEdit, payment terms, prefix and the customer list are left as they
    /// were.
    /// </summary>
    private void ResetEditor()
    {
        InvoiceId = null;
        SelectedCustomerId = null;
        SelectedCustomer = null;
        InvoiceNumber = string.Empty;
        // This setter's handler recomputes DueDate and sets HasUnsavedChanges. Clearing the
        // customer does the same to the flag, which is why the flag is reset afterwards.
        IssueDate = DateTime.Today;
        DueDate = DateTime.Today.AddDays(30);
        Notes = null;
        Terms = null;
        CustomerReference = null;
        LineItems.Clear();
        HasUnsavedChanges = false;
        IsLoading = false;
        ClearError();
    }

    /// <summary>
    /// The checks run in order, and only the first failure's message is shown.
    /// </summary>
    private bool ValidateInvoice()
    {
        if (SelectedCustomerId == null)
        {
            SetError("Please select a customer.");
            return false;
        }

        if (string.IsNullOrWhiteSpace(InvoiceNumber))
        {
            SetError("Invoice number is required.");
            return false;
        }

        // Equal dates pass. The check is skipped when either date is missing.
        if (DueDate != null && IssueDate != null && DueDate < IssueDate)
        {
            SetError("Due date must be on or after issue date.");
            return false;
        }

        return true;
    }

    #endregion

    #region Commands - Line Items

    [RelayCommand]
    private void AddLineItem()
    {
        // Clearing this makes a dialog save with an unsaved Id append a new row rather than
        // replace one.
        _editingLineItem = null;
        LineItemDialogViewModel = new LineItemDialogViewModel(_mediator)
        {
            OnSaved = OnLineItemSaved,
            OnCancelled = CloseLineItemDialog
        };
        // The dialog's initialization is started without awaiting, and the dialog is shown at
        // once.
        _ = LineItemDialogViewModel.InitializeCommand.ExecuteAsync(null);
        IsLineItemDialogOpen = true;
    }

    /// <summary>
    /// Declared async void because it is used as a dialog callback. The dialog is closed before any
    /// store call.
    /// </summary>
    private async void OnLineItemSaved(InvoiceLineItemViewModel lineItem)
    {
        CloseLineItemDialog();

        // Items not yet saved carry Guid.Empty and match only the item opened for editing;
        // otherwise each one saved from the dialog is appended as new.
        var existing = LineItems.FirstOrDefault(li => li.Id == lineItem.Id && (lineItem.Id != Guid.Empty || li == _editingLineItem));

        if (existing != null)
        {
            // Update existing
            if (InvoiceId != null)
            {
                try
                {
                    await _mediator.Send(new UpdateLineItemCommand(
                        InvoiceId.Value,
                        lineItem.Id,
                        lineItem.Description,
                        lineItem.Quantity,
                        lineItem.Rate,
                        lineItem.UnitLabel,
                        lineItem.Details,
                        lineItem.IsTaxable
                    ));
                }
                catch (Exception ex)
                {
                    SetError("Failed to update line item: " + ex.Message);
                    return;
                }
            }

            var index = LineItems.IndexOf(existing);
            lineItem.OnEditRequested = EditLineItem;
            lineItem.OnDeleteRequested = RemoveLineItem;
            // The edited row is swapped in at the same position, with its callbacks wired again.
            LineItems[index] = lineItem;
        }
        else
        {
            // Add new
            if (InvoiceId != null)
            {
                try
                {
                    var newLineItemId = await _mediator.Send(new AddLineItemCommand(
                        InvoiceId.Value,
                        lineItem.ToRequest()
                    ));
                    lineItem.Id = newLineItemId; // Update the ViewModel with the actual database ID
                }
                catch (Exception ex)
                {
                    SetError("Failed to add line item: " + ex.Message);
                    return;
                }
            }

            // Numbered before it is added: with three rows, the new one gets 4.
            lineItem.LineNumber = LineItems.Count + 1;
            lineItem.OnEditRequested = EditLineItem;
            lineItem.OnDeleteRequested = RemoveLineItem;
            LineItems.Add(lineItem);
        }

        HasUnsavedChanges = true;
        UpdateCalculatedProperties();
    }

    private void CloseLineItemDialog()
    {
        IsLineItemDialogOpen = false;
        LineItemDialogViewModel = null;
    }

    [RelayCommand]
    private void RemoveSelectedLineItem()
    {
        if (SelectedLineItem != null)
            RemoveLineItemInternal(SelectedLineItem);
    }

    /// <summary>
    /// Line numbers are 1-based and follow the collection order.
    /// </summary>
    private void RenumberLineItems()
    {
        for (var i = 0; i < LineItems.Count; i++)
            LineItems[i].LineNumber = i + 1;
    }

    [RelayCommand]
    private async Task MoveLineItemUpAsync(InvoiceLineItemViewModel? lineItem)
    {
        if (lineItem == null) return;
        var idx = LineItems.IndexOf(lineItem);
        // A row that is already first, or not in the list, is not moved.
        if (idx <= 0) return;

        var moveToNumber = idx; // After move, line item will be at position idx (1-indexed: idx)
        LineItems.Move(idx, idx - 1);
        RenumberLineItems();

        HasUnsavedChanges = true;

        // Only rows known to the store are moved there. If that call fails, the local order stays
        // changed and an error is shown.
        if (InvoiceId != null && lineItem.Id != Guid.Empty)
        {
            try
            {
                await _mediator.Send(new MoveLineItemCommand(InvoiceId.Value, lineItem.Id, moveToNumber));
            }
            catch (Exception ex)
            {
                SetError($"Failed to reorder: {ex.Message}");
            }
        }
    }

    [RelayCommand]
    private async Task MoveLineItemDownAsync(InvoiceLineItemViewModel? lineItem)
    {
        if (lineItem == null) return;
        var idx = LineItems.IndexOf(lineItem);
        // A row that is already last, or not found, is not moved.
        if (idx < 0 || idx >= LineItems.Count - 1) return;

        var moveToNumber = idx + 2; // After move, line item will be at position idx+1 (1-indexed: idx+2)
        LineItems.Move(idx, idx + 1);
        RenumberLineItems();

        HasUnsavedChanges = true;

        if (InvoiceId != null && lineItem.Id != Guid.Empty)
        {
            try
            {
                await _mediator.Send(new MoveLineItemCommand(InvoiceId.Value, lineItem.Id, moveToNumber));
            }
            catch (Exception ex)
            {
                SetError($"Failed to reorder: {ex.Message}");
            }
        }
    }

    #endregion

    #region Commands - Delete Invoice

    [RelayCommand]
    private void ShowDeleteDialog()
    {
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        // Only a stored invoice can be deleted. For a new one this does nothing.
        if (InvoiceId == null) return;

        IsLoading = true;
        ClearError();

        try
        {
            await _mediator.Send(new DeleteInvoiceCommand(InvoiceId.Value));

            // Clear cache so fresh ViewModel loads after navigation
            _cacheInvalidationService?.InvalidateAll("InvoiceDeleted");

            IsDeleteDialogOpen = false;
            // This method does not navigate. Leaving the screen after a delete is up to the
            // OnCancelled callback. On failure the dialog stays open with the error.
            OnCancelled?.Invoke();
        }
        catch (Exception ex)
        {
            SetError("Failed to delete invoice: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
    }

    #endregion

    #region Commands - Preview

    [RelayCommand]
    private void ShowPreview()
    {
        IsPreviewVisible = true;
    }

    [RelayCommand]
    private void HidePreview()
    {
        IsPreviewVisible = false;
    }

    [RelayCommand]
    private void TogglePreview()
    {
        IsPreviewVisible = !IsPreviewVisible;
    }

    #endregion

    #region Commands - Print

    /// <summary>
    /// Printing needs a stored invoice, because the PDF service is given only its Id.
    /// </summary>
    public bool CanPrint => InvoiceId != null;

    [RelayCommand(CanExecute = nameof(CanPrint))]
    private async Task PrintAsync()
    {
        if (InvoiceId == null) return;

        try
        {
            IsPrinting = true;

            // Generate PDF to temp file and open for printing
            var tempPath = RenlaRa.Shared.Utilities.FileNameHelper.GetSafeTempFilePath(
                $"Invoice-{RenlaRa.Shared.Utilities.FileNameHelper.SanitizeFileName(InvoiceNumber)}", ".pdf");
            // Only the Id is passed, so none of the unsaved values in this editor reach the PDF.
            await _pdfService.SaveInvoicePdfAsync(InvoiceId.Value, tempPath);

            // Open the PDF in the default viewer which also has print options
            var processInfo = new System.Diagnostics.ProcessStartInfo(tempPath) { UseShellExecute = true };
            // With UseShellExecute, the file opens in whatever application the system associates
            // with PDF files.
            System.Diagnostics.Process.Start(processInfo);
        }
        catch (Exception ex)
        {
            SetError($"Failed to print invoice: {ex.Message}");
        }
        finally
        {
            // Cleared once the viewer has been launched, not when printing ends.
            IsPrinting = false;
        }
    }

    #endregion

    #region Commands - Generate Invoice Number

    [RelayCommand]
    private async Task GenerateInvoiceNumberAsync()
    {
        try
        {
            var nextNumber = await _mediator.Send(new GetNextInvoiceNumberQuery(InvoiceNumberPrefix));
            InvoiceNumber = nextNumber;
            // A generated number counts as an edit.
            HasUnsavedChanges = true;
        }
        catch (Exception ex)
        {
            SetError($"Failed to generate invoice number: {ex.Message}");
        }
    }

    #endregion

    #region Commands - Line Item Actions

    [RelayCommand]
    private void EditLineItem(InvoiceLineItemViewModel? lineItem)
    {
        if (lineItem == null) return;

        // Remembered so OnLineItemSaved can find this row even when its Id is still Guid.Empty.
        _editingLineItem = lineItem;
        LineItemDialogViewModel = new LineItemDialogViewModel(_mediator)
        {
            OnSaved = OnLineItemSaved,
            OnCancelled = CloseLineItemDialog
        };
        // The dialog is filled with the row's values before its initialization starts.
        LineItemDialogViewModel.LoadForEdit(lineItem);
        _ = LineItemDialogViewModel.InitializeCommand.ExecuteAsync(null);
        IsLineItemDialogOpen = true;
    }

    /// <summary>
    /// Also used as each row's delete callback.
    /// </summary>
    [RelayCommand]
    private void RemoveLineItem(InvoiceLineItemViewModel? lineItem)
    {
        if (lineItem == null) return;
        RemoveLineItemInternal(lineItem);
    }

    /// <summary>
    /// Declared async void so the synchronous commands can call it. For a stored row the removal is
    /// sent first, and on failure the row stays in the list.
    /// </summary>
    private async void RemoveLineItemInternal(InvoiceLineItemViewModel lineItem)
    {
        if (InvoiceId != null && lineItem.Id != Guid.Empty)
        {
            try
            {
                await _mediator.Send(new RemoveLineItemCommand(InvoiceId.Value, lineItem.Id));
            }
            catch (Exception ex)
            {
                SetError("Failed to remove line item: " + ex.Message);
                return;
            }
        }

        LineItems.Remove(lineItem);
        RenumberLineItems();
        HasUnsavedChanges = true;
        UpdateCalculatedProperties();
    }

    #endregion

    #region Helpers

    /// <summary>
    /// The totals are computed on every read and raise no notifications of their own, so every
    /// change to lines or tax must call this for the bindings to refresh.
    /// </summary>
    private void UpdateCalculatedProperties()
    {
        OnPropertyChanged(nameof(Subtotal));
        OnPropertyChanged(nameof(TaxableSubtotal));
        OnPropertyChanged(nameof(TaxAmount));
        OnPropertyChanged(nameof(Total));
        OnPropertyChanged(nameof(FormattedSubtotal));
        OnPropertyChanged(nameof(FormattedTaxableSubtotal));
        OnPropertyChanged(nameof(FormattedTaxAmount));
        OnPropertyChanged(nameof(FormattedTotal));
        OnPropertyChanged(nameof(HasLineItems));
        OnPropertyChanged(nameof(CanSend));
    }

    #endregion

    #region Property Change Handlers

    partial void OnInvoiceIdChanged(Guid? value)
    {
        OnPropertyChanged(nameof(CanPrint));
        // The print command's enabled state depends on InvoiceId, so the command is asked to query
        // it again.
        PrintCommand.NotifyCanExecuteChanged();
    }

    partial void OnSelectedCustomerChanged(CustomerLookupDto? value)
    {
        // Clearing the customer also clears the Id, which makes ValidateInvoice reject the save.
        SelectedCustomerId = value?.Id;
        OnPropertyChanged(nameof(HasSelectedCustomer));
        OnPropertyChanged(nameof(CustomerBillingAddress));
        HasUnsavedChanges = true;
        OnPropertyChanged(nameof(CanSend));
    }

    partial void OnIssueDateChanged(DateTime? value)
    {
        // Recalculate due date based on payment terms when issue date changes
        OnSelectedPaymentTermsChanged(SelectedPaymentTerms);
    }

    partial void OnApplyTaxChanged(bool value)
    {
        HasUnsavedChanges = true;
        UpdateCalculatedProperties();
    }

    /// <summary>
    /// With tax applied, a taxable subtotal of 200 and a rate of 8.25 give 200 × 8.25 / 100 = 16.50
    /// tax. Math.Round to 2 places rounds midpoints to even, so 0.125 becomes 0.12.
    /// </summary>
    partial void OnTaxRateChanged(decimal value)
    {
        HasUnsavedChanges = true;
        OnPropertyChanged(nameof(TaxRateDisplay));
        UpdateCalculatedProperties();
    }

    partial void OnStatusChanged(InvoiceStatus value)
    {
        OnPropertyChanged(nameof(StatusDisplayName));
        OnPropertyChanged(nameof(StatusColor));
    }

    partial void OnSelectedPaymentTermsChanged(string? value)
    {
        // "Custom", null and any unlisted value all fall back to 30 days.
        var days = value switch
        {
            "Due on Receipt" => 0,
            "Net 10" => 10,
            "Net 15" => 15,
            "Net 30" => 30,
            "Net 45" => 45,
            "Net 60" => 60,
            "Net 90" => 90,
            _ => 30
        };

        // With no issue date, today is used. With "Net 15", the due date is the issue date plus 15
        // days.
        DueDate = (IssueDate ?? DateTime.Today).AddDays(days);
        HasUnsavedChanges = true;
    }

    #endregion
}
