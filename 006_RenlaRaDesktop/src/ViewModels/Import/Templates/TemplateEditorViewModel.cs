/*
 * Builds a bank-statement extraction template on top of a rendered PDF. The user picks a balance
 * field or a transaction-table column, drags a rectangle over the page image, and the rectangle is
 * converted to 0–1 page coordinates. Text is then read from that region and stored with the
 * coordinates. InitializeAsync or LoadTemplateForEditAsync must run first, because they supply the
 * PDF bytes and fingerprint that rendering, capture, testing and saving depend on. Highlights are
 * rebuilt only after the view reports the new image size through UpdateImageInfo. Saving
 * serializes the configured mappings and table config to JSON and sends either a create or an
 * update command, depending on whether a template id was loaded.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Import.Templates.Commands;
using RenlaRa.Application.Import.Templates.DTOs;
using RenlaRa.Application.Import.Templates.Interfaces;
using RenlaRa.Application.Import.Templates.Queries;
using RenlaRa.Desktop.Services;
using DomainFieldMapping = RenlaRa.Domain.Import.ValueObjects.FieldMapping;
using DomainTransactionTableConfig = RenlaRa.Domain.Import.ValueObjects.TransactionTableConfig;

namespace RenlaRa.Desktop.ViewModels.Import.Templates;

/// <summary>
/// ViewModel for the template editor dialog.
/// </summary>
public partial class TemplateEditorViewModel : ViewModelBase
{
    /// <summary>
    /// Sends the fingerprint lookup query and the create and update commands; the design-time
    /// constructor leaves it null, so those paths need the injected constructor.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly IPdfRendererService _pdfRenderer;
    /// <summary>
    /// Optional; when it or the fingerprint is null, TestTemplateAsync only lists the captured
    /// field values instead of running a full extraction.
    /// </summary>
    private readonly ITemplateExecutionService? _templateExecutionService;
    /// <summary>
    /// Every log call goes through the null-conditional operator, so a missing logger silently
    /// skips logging.
    /// </summary>
    private readonly ILogger<TemplateEditorViewModel>? _logger;
    /// <summary>
    /// Set only by InitializeAsync and LoadTemplateForEditAsync; while null, rendering,
    /// re-extraction, capture and testing all return without doing anything.
    /// </summary>
    private byte[]? _pdfBytes;
    /// <summary>
    /// Comes from the renderer for a fresh PDF or from the template when editing; SaveAsync refuses
    /// to run while it is null, and it becomes the key of a newly created template.
    /// </summary>
    private string? _pdfFingerprint;
    /// <summary>
    /// A value here means an existing template is being edited; IsEditing, DialogTitle,
    /// SaveButtonText and the create-versus-update branch in SaveAsync all read it, and because it
    /// is a plain field the loaders raise those property changes by hand.
    /// </summary>
    private Guid? _loadedTemplateId;

    /// <summary>
    /// The fixed list of balance fields is built before any loading, so LoadFromTemplateAsync
    /// always has view models to match stored mappings against.
    /// </summary>
    public TemplateEditorViewModel(
        IMediator mediator,
        IPdfRendererService pdfRenderer,
        ITemplateExecutionService? templateExecutionService = null,
        ILogger<TemplateEditorViewModel>? logger = null)
    {
        _mediator = mediator;
        _pdfRenderer = pdfRenderer;
        _templateExecutionService = templateExecutionService;
        _logger = logger;
        InitializeFieldMappings();
    }

    /// <summary>
    /// Design-time constructor for previewer.
    /// </summary>
    public TemplateEditorViewModel()
    {
        // The null-forgiving assignments only satisfy the compiler; any command that reaches the
        // mediator or renderer in this mode would throw, so only the sample values below are meant
        // to be shown.
        _mediator = null!;
        _pdfRenderer = null!;
        InitializeFieldMappings();
        // Setting BankName here also runs OnBankNameChanged, so the previewer starts with
        // HasChanges true.
        BankName = "Sample Bank";
        TotalPages = 3;
    }

    #region Properties

    /// <summary>
    /// Currently rendered PDF page image.
    /// </summary>
    [ObservableProperty]
    private Bitmap? _pageImage;

    /// <summary>
    /// Current page number (1-based).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoToPreviousPage))]
    [NotifyPropertyChangedFor(nameof(CanGoToNextPage))]
    [NotifyPropertyChangedFor(nameof(PageIndicator))]
    private int _currentPage = 1;

    /// <summary>
    /// Total pages in the PDF.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoToPreviousPage))]
    [NotifyPropertyChangedFor(nameof(CanGoToNextPage))]
    [NotifyPropertyChangedFor(nameof(PageIndicator))]
    private int _totalPages;

    /// <summary>
    /// Before any PDF is loaded this reads "Page 1 of 0", since TotalPages starts at zero.
    /// </summary>
    public string PageIndicator => $"Page {CurrentPage} of {TotalPages}";

    /// <summary>
    /// Current zoom level (1.0 = 100%).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZoomDisplayText))]
    [NotifyPropertyChangedFor(nameof(CanZoomIn))]
    [NotifyPropertyChangedFor(nameof(CanZoomOut))]
    private double _zoomLevel = 1.0;

    /// <summary>
    /// The cast truncates rather than rounds: 1.25 gives "125%", and a level of 0.755 would show
    /// "75%".
    /// </summary>
    public string ZoomDisplayText => $"{(int)(ZoomLevel * 100)}%";

    /// <summary>
    /// Bank name for the template.
    /// </summary>
    [ObservableProperty]
    private string _bankName = string.Empty;

    /// <summary>
    /// Optional notes for the template.
    /// </summary>
    [ObservableProperty]
    private string? _notes;

    /// <summary>
    /// All field mappings for balance fields.
    /// </summary>
    public ObservableCollection<TemplateFieldMappingViewModel> FieldMappings { get; } = [];

    /// <summary>
    /// Currently active field being configured.
    /// </summary>
    [ObservableProperty]
    private TemplateFieldMappingViewModel? _activeField;

    /// <summary>
    /// Transaction table configuration.
    /// </summary>
    [ObservableProperty]
    private TemplateTableConfigViewModel _transactionTable = new();

    /// <summary>
    /// Highlight rectangles for configured fields and columns on the current page.
    /// </summary>
    public ObservableCollection<FieldHighlight> FieldHighlights { get; } = [];

    /// <summary>
    /// Whether loading is in progress.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading;

    /// <summary>
    /// Whether testing is in progress.
    /// </summary>
    [ObservableProperty]
    private bool _isTesting;

    /// <summary>
    /// Status message to display.
    /// </summary>
    [ObservableProperty]
    private string? _statusMessage;

    /// <summary>
    /// Whether there are unsaved changes.
    /// </summary>
    [ObservableProperty]
    private bool _hasChanges;

    /// <summary>
    /// Test results summary.
    /// </summary>
    [ObservableProperty]
    private string? _testResults;

    /// <summary>
    /// Whether to show the unsaved changes dialog.
    /// </summary>
    [ObservableProperty]
    private bool _showUnsavedChangesDialog;

    /// <summary>
    /// Whether the template is being edited (vs created new).
    /// </summary>
    public bool IsEditing => _loadedTemplateId.HasValue;

    /// <summary>
    /// Dialog title based on edit/create mode.
    /// </summary>
    public string DialogTitle => IsEditing ? "Edit Template" : "Create Template";

    /// <summary>
    /// Save button text based on edit/create mode.
    /// </summary>
    public string SaveButtonText => IsEditing ? "Save Changes" : "Save Template";

    /// <summary>
    /// Whether all required fields are configured.
    /// </summary>
    public bool RequiredFieldsConfigured => FieldMappings
        .Where(f => f.IsRequired)
        .All(f => f.IsConfigured);

    /// <summary>
    /// Validation message describing missing required fields.
    /// </summary>
    public string? ValidationMessage => RequiredFieldsConfigured
        ? null
        : "Please configure required fields (marked with *)";

    /// <summary>
    /// Whether the template can be saved.
    /// </summary>
    public bool CanSave => !string.IsNullOrWhiteSpace(BankName)
        && HasChanges
        && RequiredFieldsConfigured;

    /// <summary>
    /// Selection rectangle in display pixels.
    /// </summary>
    [ObservableProperty]
    private double _selectionLeft;

    /// <summary>
    /// Together with SelectionLeft these hold the drag rectangle in display pixels relative to the
    /// image; StartSelection and UpdateSelection write them and CaptureSelectionAsync divides them
    /// by the page image size.
    /// </summary>
    [ObservableProperty]
    private double _selectionTop;

    [ObservableProperty]
    private double _selectionWidth;

    [ObservableProperty]
    private double _selectionHeight;

    /// <summary>
    /// Whether a selection rectangle is being drawn.
    /// </summary>
    [ObservableProperty]
    private bool _isDrawingSelection;

    /// <summary>
    /// Whether a completed selection rectangle exists.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanCaptureSelection))]
    private bool _hasSelection;

    /// <summary>
    /// Last image size and offset reported by the view; UpdateImageInfo compares new reports
    /// against them, and CaptureSelectionAsync logs them, but normalization divides by
    /// PageImage.Size instead.
    /// </summary>
    private double _currentImageWidth;
    private double _currentImageHeight;
    private double _currentImageOffsetX;
    private double _currentImageOffsetY;
    /// <summary>
    /// Fixed start point of the current drag, written once in StartSelection and read on every
    /// UpdateSelection.
    /// </summary>
    private double _selectionAnchorX;
    private double _selectionAnchorY;

    /// <summary>
    /// Message shown in the capture toast.
    /// </summary>
    [ObservableProperty]
    private string? _captureToastMessage;

    /// <summary>
    /// Placed just below the captured rectangle by ShowCaptureToastAt, in the same display-pixel
    /// space as the selection.
    /// </summary>
    [ObservableProperty]
    private double _captureToastLeft;

    [ObservableProperty]
    private double _captureToastTop;

    [ObservableProperty]
    private bool _showCaptureToast;

    #endregion

    #region Callbacks

    /// <summary>
    /// Action to invoke when template is saved.
    /// </summary>
    public Action<Guid>? OnSaved { get; set; }

    /// <summary>
    /// Action to invoke when editor is cancelled.
    /// </summary>
    public Action? OnCancelled { get; set; }

    /// <summary>
    /// Action to close the dialog (called after save or cancel).
    /// </summary>
    public Action? CloseDialog { get; set; }

    #endregion

    #region Initialization

    /// <summary>
    /// Creates the balance field mappings shown in the editor.
    /// </summary>
    private void InitializeFieldMappings()
    {
        // FieldName strings act as keys: LoadFromTemplateAsync matches stored mappings by them,
        // and ValidateCapturedValue and RefreshFieldHighlights branch on substrings such as
        // "date", "balance", "account" and "days". Only closingDate and closingBalance pass true
        // as the boolean argument.
        FieldMappings.Add(new TemplateFieldMappingViewModel("openingDate", "Opening Date", false));
        FieldMappings.Add(new TemplateFieldMappingViewModel("closingDate", "Closing Date", true));
        FieldMappings.Add(new TemplateFieldMappingViewModel("openingBalance", "Opening Balance", false));
        FieldMappings.Add(new TemplateFieldMappingViewModel("closingBalance", "Closing Balance", true));
        FieldMappings.Add(new TemplateFieldMappingViewModel("daysInCycle", "Days in Cycle", false));
        FieldMappings.Add(new TemplateFieldMappingViewModel("accountNumber", "Account Number (last 4)", false));
    }

    /// <summary>
    /// Initializes the editor with a PDF file.
    /// </summary>
    public async Task InitializeAsync(byte[] pdfBytes, string? bankName = null, CancellationToken ct = default)
    {
        // IsLoading feeds every navigation and zoom CanExecute through OnIsLoadingChanged, so
        // those buttons stay disabled until the finally block.
        IsLoading = true;
        StatusMessage = "Loading PDF...";

        try
        {
            // The bytes are stored before any renderer call so that RenderCurrentPageAsync and
            // re-extraction later in this method can see them.
            _pdfBytes = pdfBytes;
            // This setter, and BankName set again by a loaded template, marks HasChanges through
            // OnBankNameChanged; the reset to false at the end undoes that.
            BankName = bankName ?? "Unknown Bank";

            // Get page count
            TotalPages = await _pdfRenderer.GetPageCountAsync(pdfBytes, ct);
            // CurrentPage is set after TotalPages, so the navigation CanExecute values are
            // recomputed against the real page count.
            CurrentPage = 1;

            // Calculate fingerprint
            _pdfFingerprint = await _pdfRenderer.GetFingerprintAsync(pdfBytes, ct);

            _logger?.LogInformation("InitializeAsync: fingerprint={Fingerprint}", _pdfFingerprint);

            // Check if template already exists for this fingerprint
            string? loadedInfo = null;
            // An empty or null fingerprint skips the lookup, and the editor stays in create mode
            // with no template id.
            if (!string.IsNullOrEmpty(_pdfFingerprint))
            {
                // The query can return several templates; only the first one is loaded.
                var result = await _mediator.Send(new GetTemplateByFingerprintQuery(_pdfFingerprint), ct);
                _logger?.LogInformation("InitializeAsync: found {Count} existing templates", result.Count);
                if (result.Count > 0)
                {
                    var existingTemplate = result[0]; // Take the first/active template
                    StatusMessage = "Found existing template, loading...";

                    // Track that we're editing an existing template
                    _loadedTemplateId = existingTemplate.Id;

                    // Load the template
                    await LoadFromTemplateAsync(existingTemplate);

                    // Track what was loaded
                    var configuredFieldCount = FieldMappings.Count(f => f.IsConfigured);
                    // These counts both go into the status text and, through loadedInfo being
                    // non-null, switch on re-extraction after the first page renders.
                    var configuredColumnCount = TransactionTable.Columns.Count(c => c.IsConfigured);
                    loadedInfo = $"Loaded: {configuredFieldCount} fields, {configuredColumnCount} columns configured";
                    _logger?.LogInformation("InitializeAsync: {LoadedInfo}, TemplateId={TemplateId}",
                        loadedInfo, _loadedTemplateId);

                    // Update UI to show edit mode
                    OnPropertyChanged(nameof(IsEditing));
                    // IsEditing and the two texts derive from the private _loadedTemplateId, which
                    // raises no notification by itself.
                    OnPropertyChanged(nameof(DialogTitle));
                    OnPropertyChanged(nameof(SaveButtonText));
                }
            }

            // Render first page
            await RenderCurrentPageAsync(ct);

            // Re-extract values from PDF for configured fields
            // This is critical for fresh DB where values aren't stored
            if (loadedInfo != null)
            {
                // Stored templates carry region coordinates but need their text values filled in
                // from this PDF, so re-extraction runs only when a template was actually loaded.
                StatusMessage = "Re-extracting field values...";
                await ReExtractAllFieldValuesAsync(ct);
            }

            // For a brand-new template loadedInfo is null, which clears the "Loading PDF..."
            // message.
            StatusMessage = loadedInfo;
            // Reset last because the BankName assignments above have already set HasChanges to
            // true.
            HasChanges = false;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Init failed");
            // Failures are only reported in the status line; whatever state was set before the
            // exception stays in place and the dialog remains open.
            StatusMessage = "Error: " + ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Loads a template's configuration into the editor.
    /// </summary>
    private Task LoadFromTemplateAsync(BankStatementTemplateDto template)
    {
        // Both setters mark HasChanges, so each caller resets it once loading is finished.
        BankName = template.BankName;
        Notes = template.Notes;

        // Load field mappings
        if (!string.IsNullOrEmpty(template.FieldMappingsJson))
        {
            // Any parse failure is swallowed, leaving the field view models as they were before
            // this call.
            try
            {
                // Case-insensitive matching lets both camelCase and PascalCase property names
                // bind, including the PascalCase JSON that SaveAsync writes with default options.
                var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var mappings = System.Text.Json.JsonSerializer.Deserialize<List<RenlaRa.Domain.Import.ValueObjects.FieldMapping>>(template.FieldMappingsJson, options);
                if (mappings is not null)
                {
                    foreach (var mapping in mappings)
                    {
                        // Stored mappings are matched to the fixed list by FieldName; a name not
                        // in the list is skipped, and if a name appears twice the later entry
                        // overwrites the earlier one.
                        var vm = FieldMappings.FirstOrDefault(f => f.FieldName == mapping.FieldName);
                        vm?.FromFieldMapping(mapping);
                    }
                }
            }
            catch { /* JSON parse failure - skip */ }
        }

        // Load table config
        if (!string.IsNullOrEmpty(template.TransactionTableConfigJson))
        {
            // Logs the full table JSON at debug level, followed by each column's header region, to
            // diagnose coordinates that fail to survive a round trip.
            _logger?.LogDebug("LOAD: TransactionTableConfigJson length = {Len}, JSON = {Json}",
                template.TransactionTableConfigJson.Length, template.TransactionTableConfigJson);
            try
            {
                var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var tableConfig = System.Text.Json.JsonSerializer.Deserialize<DomainTransactionTableConfig>(template.TransactionTableConfigJson, options);
                if (tableConfig is not null)
                {
                    _logger?.LogDebug("LOAD: Deserialized {Count} columns from config", tableConfig.Columns.Count);
                    var columnsWithCoords = 0;
                    foreach (var col in tableConfig.Columns)
                    {
                        var hasRegion = col.HeaderRegion != null;
                        if (hasRegion) columnsWithCoords++;
                        _logger?.LogDebug(
                            "LOAD: Column '{Name}' HeaderRegion={HasRegion}, Page={Page}, X={X}",
                            col.FieldName, hasRegion,
                            col.HeaderRegion?.Page ?? 0,
                            col.HeaderRegion?.X ?? 0);
                    }

                    // Replaces the table view model's column state from the deserialized config;
                    // the configured count read afterwards reflects what actually loaded.
                    TransactionTable.FromTransactionTableConfig(tableConfig);
                    var loadedCount = TransactionTable.Columns.Count(col => col.IsConfigured);
                    _logger?.LogDebug("LOAD: After FromConfig, {Total} columns with {Configured} configured",
                        TransactionTable.Columns.Count, loadedCount);

                    // Log each column after loading
                    foreach (var vmCol in TransactionTable.Columns)
                    {
                        _logger?.LogDebug(
                            "LOAD: VM Column '{Name}' IsConfigured={Cfg}, Page={Page}, X={X:F4}",
                            vmCol.FieldName, vmCol.IsConfigured,
                            vmCol.Page, vmCol.X);
                    }
                }
            }
            catch (Exception ex)
            {
                // A bad table config is logged and skipped; the table view model keeps its
                // previous columns.
                _logger?.LogError(ex, "LOAD: Failed to deserialize TransactionTableConfigJson");
                // ignore table config deserialize failures
            }
        }
        else
        {
            // Templates without a table config only produce a warning, and the field mappings
            // loaded above still apply.
            _logger?.LogWarning("LOAD: TransactionTableConfigJson is empty or null");
        }

        // Refresh highlights
        RefreshFieldHighlights();
        // Runs synchronously and returns a completed task so callers can await it. When it runs
        // before the first render, PageImage is null, so the highlight refresh above only clears
        // the list.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Loads an existing template for editing.
    /// </summary>
    public async Task LoadTemplateForEditAsync(BankStatementTemplateDto template, byte[] pdfBytes, CancellationToken ct = default)
    {
        IsLoading = true;
        StatusMessage = "Loading template...";

        try
        {
            // Set before anything else so that IsEditing is already true when the notifications at
            // the end are raised.
            _loadedTemplateId = template.Id;
            _pdfBytes = pdfBytes;
            // The stored fingerprint is reused rather than recomputed from the PDF bytes, so an
            // update keeps the template's original key.
            _pdfFingerprint = template.BankFingerprint;

            // Load template data
            await LoadFromTemplateAsync(template);

            // Get page count
            TotalPages = await _pdfRenderer.GetPageCountAsync(pdfBytes, ct);
            // Rendering and re-extraction below depend on this page count and page number.
            CurrentPage = 1;

            // Render first page
            await RenderCurrentPageAsync(ct);

            // Extract values from PDF for all configured fields
            await ReExtractAllFieldValuesAsync(ct);

            // Cleared after loading because the BankName and Notes setters inside
            // LoadFromTemplateAsync marked the editor as changed.
            HasChanges = false;
            StatusMessage = null;

            // Notify property changes for edit mode
            OnPropertyChanged(nameof(IsEditing));
            OnPropertyChanged(nameof(DialogTitle));
            OnPropertyChanged(nameof(SaveButtonText));
            // Validation-related properties are computed from the field list and are raised by
            // hand, because loading mappings raises no change on this view model.
            OnPropertyChanged(nameof(CanSave));
            OnPropertyChanged(nameof(RequiredFieldsConfigured));
            OnPropertyChanged(nameof(ValidationMessage));
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to load template for editing");
            StatusMessage = "Error: " + ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Renders the current PDF page.
    /// </summary>
    private async Task RenderCurrentPageAsync(CancellationToken ct = default)
    {
        // Nothing to render before a PDF is supplied; PageImage keeps whatever it held.
        if (_pdfBytes is null)
        {
            return;
        }

        try
        {
            // Rendering resolution follows the zoom level: 150 dpi at 100%, 75 at 0.5, 450 at 3.0,
            // and 187 at 1.25 because the cast truncates 187.5.
            var dpi = (int)(150 * ZoomLevel);
            PageImage = await _pdfRenderer.RenderPageAsync(_pdfBytes, CurrentPage, dpi, ct);

            // Mark that we need to refresh highlights - the image size may not be updated yet
            _pendingHighlightRefresh = true;

            // Clear highlights from previous page
            // Highlights will be regenerated with correct dimensions after image is fully loaded
            FieldHighlights.Clear();

            _logger?.LogDebug(
                "RenderCurrentPageAsync: Page={Page}, ConfiguredColumns on this page: {Count}",
                CurrentPage,
                TransactionTable.Columns.Count(c => c.IsConfigured && c.Page == CurrentPage));
        }
        catch (Exception ex)
        {
            // Render errors go to the status line instead of being thrown, so callers such as
            // InitializeAsync carry on with re-extraction.
            StatusMessage = "Render failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Re-extracts text values from the PDF for all configured fields and columns.
    /// Called after loading a template to populate field values.
    /// </summary>
    private async Task ReExtractAllFieldValuesAsync(CancellationToken ct = default)
    {
        // Re-extraction needs the PDF bytes; without them the configured values stay as they are.
        if (_pdfBytes is null)
        {
            return;
        }

        _logger?.LogInformation("ReExtract: Starting re-extraction for configured fields/columns");

        // Re-extract field mappings
        foreach (var field in FieldMappings.Where(f => f.IsConfigured))
        {
            // Each region gets its own try block, so one failing field is logged and the loop
            // continues with the rest.
            try
            {
                var value = await _pdfRenderer.GetTextInRegionAsync(
                    _pdfBytes,
                    field.Page,
                    field.X,
                    field.Y,
                    field.Width,
                    field.Height,
                    ct);

                // Empty or whitespace text leaves the field's previous value untouched rather than
                // blanking it.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Uses the same 1.0 confidence that a manual capture in CaptureSelectionAsync
                    // assigns.
                    field.SetValue(value.Trim(), 1.0m);
                    _logger?.LogInformation("ReExtract: Field '{Name}' = '{Value}'", field.FieldName, value.Trim());
                }
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Failed to re-extract value for field {Field}", field.FieldName);
            }
        }

        // Re-extract table columns
        foreach (var column in TransactionTable.Columns.Where(c => c.IsConfigured))
        {
            try
            {
                _logger?.LogInformation(
                    "ReExtract: Attempting column '{Name}' Page={Page}, X={X:F4}, Y={Y:F4}, W={W:F4}, H={H:F4}",
                    column.FieldName, column.Page, column.X, column.Y, column.Width, column.Height);

                // Column regions are read the same way as fields, but the result only becomes the
                // column's sample value.
                var value = await _pdfRenderer.GetTextInRegionAsync(
                    _pdfBytes,
                    column.Page,
                    column.X,
                    column.Y,
                    column.Width,
                    column.Height,
                    ct);

                // Empty text keeps the earlier sample value.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    column.SampleValue = value.Trim();
                    _logger?.LogInformation("ReExtract: Column '{Name}' = '{Value}'", column.FieldName, value.Trim());
                }
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Failed to re-extract value for column {Column}", column.FieldName);
            }
        }

        _logger?.LogInformation(
            "ReExtract: Complete. {Fields} fields configured, {Columns} columns configured",
            FieldMappings.Count(f => f.IsConfigured),
            TransactionTable.Columns.Count(c => c.IsConfigured));
    }

    /// <summary>
    /// The generated commands do not re-query CanExecute when CanGoToPreviousPage or
    /// CanGoToNextPage change, so both are notified explicitly.
    /// </summary>
    private void NotifyPageNavigationCommands()
    {
        PreviousPageCommand.NotifyCanExecuteChanged();
        NextPageCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Called by the generated CurrentPage setter; TotalPages changes go through the handler below
    /// for the same reason.
    /// </summary>
    partial void OnCurrentPageChanged(int value)
    {
        NotifyPageNavigationCommands();
    }

    partial void OnTotalPagesChanged(int value)
    {
        NotifyPageNavigationCommands();
    }

    /// <summary>
    /// Every assignment counts as an edit, including programmatic ones from the loaders, which is
    /// why they reset HasChanges afterwards. CanSave also depends on the bank name not being blank.
    /// </summary>
    partial void OnBankNameChanged(string value)
    {
        HasChanges = true;
        OnPropertyChanged(nameof(CanSave));
    }

    /// <summary>
    /// CanSave is refreshed indirectly here, since setting HasChanges runs OnHasChangesChanged.
    /// </summary>
    partial void OnNotesChanged(string? value)
    {
        HasChanges = true;
    }

    /// <summary>
    /// All four paging and zoom CanExecute predicates include !IsLoading, so each of their commands
    /// is notified when loading starts or stops.
    /// </summary>
    partial void OnIsLoadingChanged(bool value)
    {
        NotifyPageNavigationCommands();
        ZoomInCommand.NotifyCanExecuteChanged();
        ZoomOutCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// CanSave is a computed property, so it needs this explicit notification.
    /// </summary>
    partial void OnHasChangesChanged(bool value)
    {
        OnPropertyChanged(nameof(CanSave));
    }

    /// <summary>
    /// Updates FieldHighlights to reflect current selections on the displayed page.
    /// </summary>
    private void RefreshFieldHighlights()
    {
        // Clearing comes first, so a missing image leaves no stale rectangles from an earlier
        // page.
        FieldHighlights.Clear();

        if (PageImage is null)
        {
            _logger?.LogDebug("HIGHLIGHT: PageImage is null, skipping refresh");
            return;
        }

        // Convert normalized (0-1) page coordinates to pixel coordinates for display
        // Normalized coordinates are relative to the full PDF page
        // We need to scale by the actual image size in display (PageImage.Size)
        var imageW = (double)PageImage.Size.Width;
        // Normalized coordinates scale by the image size: a field with X 0.25 and Width 0.5 on an
        // image 800 wide gives left 200 and width 400.
        var imageH = (double)PageImage.Size.Height;

        _logger?.LogDebug(
            "HIGHLIGHT: RefreshFieldHighlights called. PageImage size: {W}x{H}, CurrentPage={Page}",
            imageW, imageH, CurrentPage);

        // Add balance field highlights for configured fields on current page
        var configuredFields = FieldMappings
            .Where(f => f.IsConfigured && f.Page == CurrentPage)
            .ToList();

        _logger?.LogDebug(
            "HIGHLIGHT: Found {Count} configured fields on page {Page}",
            configuredFields.Count, CurrentPage);

        // Each colour has a faint border (alpha 100) for the normal state and an opaque border
        // (alpha 255) for the highlighted state; new brushes are created on every refresh.
        var borderDate = new SolidColorBrush(Color.FromArgb(100, 0x42, 0x85, 0xF4), 1); // Blue
        var borderDateHL = new SolidColorBrush(Color.FromArgb(255, 0x42, 0x85, 0xF4), 1);
        var borderBalance = new SolidColorBrush(Color.FromArgb(100, 0x34, 0xA8, 0x53), 1); // Green
        var borderBalanceHL = new SolidColorBrush(Color.FromArgb(255, 0x34, 0xA8, 0x53), 1);
        var borderAccount = new SolidColorBrush(Color.FromArgb(100, 0xEA, 0xB3, 0x08), 1); // Yellow
        var borderAccountHL = new SolidColorBrush(Color.FromArgb(255, 0xEA, 0xB3, 0x08), 1);

        foreach (var field in configuredFields)
        {
            // Scale from normalized (0-1) to display pixels
            var left = (double)field.X * imageW;
            var top = (double)field.Y * imageH;
            var width = (double)field.Width * imageW;
            var height = (double)field.Height * imageH;

            _logger?.LogDebug(
                "HIGHLIGHT: Field '{Field}' - Normalized: ({NX:F4},{NY:F4},{NW:F4},{NH:F4}) -> Screen: ({L:F1},{T:F1},{W:F1},{H:F1})",
                field.FieldName, field.X, field.Y, field.Width, field.Height, left, top, width, height);

            IBrush border, borderHL;
            // Colour is picked by case-insensitive substring: openingDate and closingDate are
            // blue, the two balances are green, and daysInCycle and accountNumber fall through to
            // yellow.
            if (field.FieldName.Contains("Date", StringComparison.OrdinalIgnoreCase))
            {
                border = borderDate; borderHL = borderDateHL;
            }
            else if (field.FieldName.Contains("Balance", StringComparison.OrdinalIgnoreCase))
            {
                border = borderBalance; borderHL = borderBalanceHL;
            }
            else
            {
                border = borderAccount; borderHL = borderAccountHL;
            }

            // Only fields whose stored page equals CurrentPage reach this point, so changing pages
            // swaps the visible set.
            FieldHighlights.Add(new FieldHighlight(field.FieldName, left, top, width, height, border, borderHL));
        }

        // Add table column highlights for configured columns on current page
        var borderTable = new SolidColorBrush(Color.FromArgb(100, 0x9C, 0x27, 0xB0), 1); // Purple
        // Table columns share a single purple pair, whatever their field name.
        var borderTableHL = new SolidColorBrush(Color.FromArgb(255, 0x9C, 0x27, 0xB0), 1);
        var configuredColumns = TransactionTable.Columns
            .Where(c => c.IsConfigured && c.Page == CurrentPage)
            .ToList();

        _logger?.LogDebug(
            "HIGHLIGHT: Found {Count} configured table columns on page {Page}",
            configuredColumns.Count, CurrentPage);
        foreach (var column in configuredColumns)
        {
            var left = (double)column.X * imageW;
            var top = (double)column.Y * imageH;
            var width = (double)column.Width * imageW;
            var height = (double)column.Height * imageH;

            _logger?.LogDebug(
                "HIGHLIGHT: Column '{Column}' - Normalized: ({NX:F4},{NY:F4},{NW:F4},{NH:F4}) -> Screen: ({L:F1},{T:F1},{W:F1},{H:F1})",
                column.FieldName, column.X, column.Y, column.Width, column.Height, left, top, width, height);

            // The "table:" prefix keeps a column's highlight key distinct from a balance field
            // that has the same name.
            FieldHighlights.Add(new FieldHighlight($"table:{column.FieldName}", left, top, width, height, borderTable, borderTableHL));
        }
    }

    #endregion

    #region Navigation Commands

    /// <summary>
    /// The guard inside repeats the CanExecute rule, so a direct call on the first page does
    /// nothing.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoToPreviousPage))]
    private async Task PreviousPageAsync()
    {
        if (CurrentPage > 1)
        {
            // The page number changes before rendering so that RenderCurrentPageAsync draws the
            // new page, and the setter also refreshes the command states.
            CurrentPage--;
            await RenderCurrentPageAsync();
        }
    }

    [RelayCommand(CanExecute = nameof(CanGoToNextPage))]
    private async Task NextPageAsync()
    {
        // This stops at TotalPages, so with zero pages the command never advances.
        if (CurrentPage < TotalPages)
        {
            CurrentPage++;
            await RenderCurrentPageAsync();
        }
    }

    /// <summary>
    /// These predicates are bound as the commands' CanExecute values and are refreshed through the
    /// change handlers above.
    /// </summary>
    public bool CanGoToPreviousPage => CurrentPage > 1 && !IsLoading;
    public bool CanGoToNextPage => CurrentPage < TotalPages && !IsLoading;
    /// <summary>
    /// The bounds 0.5 and 3.0 match the first and last entries of ZoomLevels.
    /// </summary>
    public bool CanZoomIn => ZoomLevel < 3.0 && !IsLoading;
    public bool CanZoomOut => ZoomLevel > 0.5 && !IsLoading;
    /// <summary>
    /// Selection-mode properties are computed from ActiveField and SelectedColumn, and the methods
    /// that change those raise these notifications themselves.
    /// </summary>
    public bool IsSelectingField => ActiveField is not null || TransactionTable.SelectedColumn is not null;
    public bool CanCaptureSelection => HasSelection && (ActiveField is not null || TransactionTable.SelectedColumn is not null);

    #endregion

    #region Zoom Commands

    /// <summary>
    /// Ascending list of allowed zoom steps; ZoomInAsync and ZoomOutAsync step through it by index.
    /// </summary>
    private static readonly double[] ZoomLevels = [0.5, 0.75, 1.0, 1.25, 1.5, 2.0, 2.5, 3.0];

    [RelayCommand(CanExecute = nameof(CanZoomIn))]
    private async Task ZoomInAsync()
    {
        // IndexOf compares doubles exactly, which works because every level set here comes from
        // this array. For example, 1.0 is found at index 2 and steps to 1.25, while an off-list
        // 1.1 falls through to the loop and lands on the next higher step, 1.25.
        var currentIndex = Array.IndexOf(ZoomLevels, ZoomLevel);
        if (currentIndex < 0)
        {
            // Current zoom is not in predefined levels, find next higher
            for (int i = 0; i < ZoomLevels.Length; i++)
            {
                if (ZoomLevels[i] > ZoomLevel)
                {
                    ZoomLevel = ZoomLevels[i];
                    break;
                }
            }
        }
        else if (currentIndex < ZoomLevels.Length - 1)
        {
            // At the last index the level stays unchanged, but the page is still re-rendered
            // below.
            ZoomLevel = ZoomLevels[currentIndex + 1];
        }
        // Re-rendering picks up the new dpi and schedules a highlight refresh at the new size.
        await RenderCurrentPageAsync();
    }

    [RelayCommand(CanExecute = nameof(CanZoomOut))]
    private async Task ZoomOutAsync()
    {
        // Mirror of zoom in: an off-list 1.1 steps down to 1.0, and a level found at index 0 stays
        // where it is.
        var currentIndex = Array.IndexOf(ZoomLevels, ZoomLevel);
        if (currentIndex < 0)
        {
            // Current zoom is not in predefined levels, find next lower
            for (int i = ZoomLevels.Length - 1; i >= 0; i--)
            {
                if (ZoomLevels[i] < ZoomLevel)
                {
                    ZoomLevel = ZoomLevels[i];
                    break;
                }
            }
        }
        else if (currentIndex > 0)
        {
            // Moves one step down the list, for example 1.25 to 1.0.
            ZoomLevel = ZoomLevels[currentIndex - 1];
        }
        await RenderCurrentPageAsync();
    }

    [RelayCommand]
    private async Task ResetZoomAsync()
    {
        // Returns straight to 100%, or 150 dpi, whatever the current step is.
        ZoomLevel = 1.0;
        await RenderCurrentPageAsync();
    }

    #endregion

    #region Field Selection Commands

    /// <summary>
    /// Choosing a balance field ends any table-column selection, so at most one capture target is
    /// active at a time.
    /// </summary>
    [RelayCommand]
    private void SelectField(TemplateFieldMappingViewModel field)
    {
        // Clear table column selection
        if (TransactionTable.SelectedColumn is not null)
        {
            // The old column is unmarked before the reference is dropped, so its selected styling
            // does not linger.
            TransactionTable.SelectedColumn.IsSelected = false;
            TransactionTable.SelectedColumn = null;
        }

        if (ActiveField is not null)
        {
            ActiveField.IsSelected = false;
        }

        // The new target is marked selected, and the status line tells the user what to draw.
        ActiveField = field;
        field.IsSelected = true;
        StatusMessage = $"Draw a rectangle around '{field.DisplayLabel}' on the PDF";
        // A rectangle drawn for the previous target must not be captured for this one, so it is
        // reset along with the toast.
        ClearSelection();
        HideCaptureToast();

        // Both properties read ActiveField, which the generated setter does not list as a
        // dependency.
        OnPropertyChanged(nameof(IsSelectingField));
        OnPropertyChanged(nameof(CanCaptureSelection));
    }

    /// <summary>
    /// Starts a rectangle selection on the PDF image.
    /// </summary>
    public void StartSelection(double x, double y, double imageWidth, double imageHeight, double offsetX = 0, double offsetY = 0)
    {
        // Allow drawing if either a field or table column is selected
        if (ActiveField is null && TransactionTable.SelectedColumn is null)
        {
            // Drags with no field or column chosen are ignored, so the overlay never starts a
            // rectangle.
            return;
        }

        // Store image size and offset for coordinate conversion during drawing
        _currentImageWidth = imageWidth;
        _currentImageHeight = imageHeight;
        _currentImageOffsetX = offsetX;
        _currentImageOffsetY = offsetY;

        // The starting point is kept as the fixed anchor of the drag, which UpdateSelection reads
        // on every move.
        _selectionAnchorX = x;
        _selectionAnchorY = y;
        SelectionLeft = x;
        SelectionTop = y;
        // A fresh drag starts as a zero-size rectangle at the anchor, and HasSelection stays false
        // until EndSelectionAsync judges its size.
        SelectionWidth = 0;
        SelectionHeight = 0;
        IsDrawingSelection = true;
        HasSelection = false;
    }

    /// <summary>
    /// Updates the selection rectangle during drag.
    /// </summary>
    public void UpdateSelection(double x, double y)
    {
        // Pointer moves outside an active drag are ignored.
        if (!IsDrawingSelection)
        {
            return;
        }

        // If the target was cancelled during the drag, the rectangle stops following the pointer.
        if (ActiveField is null && TransactionTable.SelectedColumn is null)
        {
            return;
        }

        // The anchor is the fixed start point of the drag, so it stays put while SelectionLeft/Top
        // follow the pointer past it.
        var startX = _selectionAnchorX;
        var startY = _selectionAnchorY;

        // Calculate width/height (can be negative if dragging up/left)
        if (x < startX)
        {
            // The rectangle is normalized so its width stays positive: anchor (100, 50) and
            // pointer (60, 80) give left 60, width 40, top 50 and height 30.
            SelectionLeft = x;
            SelectionWidth = startX - x;
        }
        else
        {
            SelectionLeft = startX;
            SelectionWidth = x - startX;
        }

        // The vertical axis follows the same rule as the horizontal one.
        if (y < startY)
        {
            SelectionTop = y;
            SelectionHeight = startY - y;
        }
        else
        {
            SelectionTop = startY;
            SelectionHeight = y - startY;
        }
    }

    /// <summary>
    /// Ends the selection and captures the text from the selected area.
    /// </summary>
    public async Task EndSelectionAsync(double imageWidth, double imageHeight, double offsetX = 0, double offsetY = 0)
    {
        if (!IsDrawingSelection)
        {
            return;
        }

        // Drawing ends first, so later pointer moves no longer change the rectangle.
        IsDrawingSelection = false;
        _currentImageWidth = imageWidth;
        _currentImageHeight = imageHeight;
        _currentImageOffsetX = offsetX;
        _currentImageOffsetY = offsetY;
        // Both sides must exceed 3 display pixels: a 50 by 3 drag counts as no selection and only
        // produces the size message.
        HasSelection = SelectionWidth > 3 && SelectionHeight > 3;
        _logger?.LogDebug("EndSelection: SelectionSize=({W:F1},{H:F1}) pixels, HasSelection={Has}",
            SelectionWidth, SelectionHeight, HasSelection);

        if (HasSelection)
        {
            // Releasing the pointer captures immediately; the separate capture command is only
            // needed when capture has not already run.
            await CaptureSelectionAsync();
        }
        else
        {
            StatusMessage = $"Selection too small ({SelectionWidth:F0}x{SelectionHeight:F0}px). Draw a larger rectangle.";
        }

        // HasSelection raises this through its attribute, but the explicit call also covers a
        // target that changed during the drag.
        OnPropertyChanged(nameof(CanCaptureSelection));
    }

    /// <summary>
    /// Clears the current selection rectangle.
    /// </summary>
    [RelayCommand]
    private void ClearSelection()
    {
        // Resetting to zero together with HasSelection false disables capture until a new
        // rectangle is drawn.
        SelectionLeft = 0;
        SelectionTop = 0;
        SelectionWidth = 0;
        SelectionHeight = 0;
        HasSelection = false;
        IsDrawingSelection = false;
        OnPropertyChanged(nameof(CanCaptureSelection));
    }

    /// <summary>
    /// Captures the text from the selected rectangle area.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCaptureSelection))]
    private async Task CaptureSelectionAsync()
    {
        // Capture needs the PDF bytes, a rendered image to scale against and a completed
        // rectangle.
        if (_pdfBytes is null || PageImage is null || !HasSelection)
        {
            return;
        }

        // The field and column selections are normally exclusive, and if both are set the field
        // branch below wins.
        var isFieldSelection = ActiveField is not null;
        var isColumnSelection = TransactionTable.SelectedColumn is not null;

        if (!isFieldSelection && !isColumnSelection)
        {
            return;
        }

        // Convert selection from screen pixels to normalized (0-1) page coordinates
        // The selection is relative to the displayed PageImage
        // We need to convert to normalized coords relative to the full PDF page
        var imageW = (double)PageImage.Size.Width;
        // These are the same sizes RefreshFieldHighlights scales by, so a captured region redraws
        // exactly over the rectangle that was dragged.
        var imageH = (double)PageImage.Size.Height;

        _logger?.LogDebug(
            "CaptureSelection: ZoomLevel={Zoom}, Selection=({L:F1},{T:F1},{W:F1},{H:F1}), SourceSize={SW}x{SH}, StoredSize={CSW}x{CSH}",
            ZoomLevel, SelectionLeft, SelectionTop, SelectionWidth, SelectionHeight, imageW, imageH, _currentImageWidth, _currentImageHeight);

        // Convert to normalized coordinates (0-1) relative to full PDF page
        // Selection is in display coordinates (top-left origin, same as PDF)
        var normLeft = SelectionLeft;
        var normTop = SelectionTop;

        // Display pixels divided by the image size give page fractions; for example, left 200 on
        // an image 800 wide becomes 0.25.
        decimal x = (decimal)(normLeft / imageW);
        decimal y = (decimal)(normTop / imageH);
        decimal width = (decimal)(SelectionWidth / imageW);
        decimal height = (decimal)(SelectionHeight / imageH);

        _logger?.LogDebug(
            "CaptureSelection: Normalized coords: x={X:F4}, y={Y:F4}, w={W:F4}, h={H:F4}",
            x, y, width, height);

        // Clamp to valid range
        x = Math.Max(0, Math.Min(x, 1));
        // Origins are clamped into 0 to 1.
        y = Math.Max(0, Math.Min(y, 1));
        // Sizes are trimmed so the region ends at the page edge: x 0.9 with width 0.2 becomes
        // width 0.1, and x clamped to 1 leaves width 0, which the check below rejects.
        width = Math.Min(width, 1 - x);
        height = Math.Min(height, 1 - y);

        // Validate - minimum size required
        if (width <= 0.001m || height <= 0.001m)
        {
            // The limit is a tenth of a percent of the page in either direction.
            StatusMessage = "Selection too small. Try zooming in (use + button) for better precision.";
            return;
        }

        // The renderer receives normalized coordinates and the current page; no cancellation token
        // is passed.
        StatusMessage = "Extracting text...";

        // Get text in the selected rectangle
        var extractedText = await _pdfRenderer.GetTextInRegionAsync(_pdfBytes, CurrentPage, x, y, width, height);

        // When no text is found, the target stays active and the rectangle stays visible so the
        // user can redraw.
        if (!string.IsNullOrWhiteSpace(extractedText))
        {
            // This branch re-checks ActiveField, since it can change between the check at the
            // start and the end of the awaited extraction.
            if (isFieldSelection && ActiveField is not null)
            {
                var value = extractedText.Trim();
                var fieldLabel = ActiveField.DisplayLabel;

                // Validate the captured value looks like the expected field type
                var (isValid, warningMessage) = ValidateCapturedValue(ActiveField.FieldName, value);

                // Show warning if value doesn't match expected type
                if (!isValid)
                {
                    // The warning is advisory: the coordinates and value are still stored just
                    // below, with the same confidence as a valid capture.
                    StatusMessage = $"⚠ {fieldLabel}: {warningMessage}";
                    ShowCaptureToastAt(SelectionLeft, SelectionTop + SelectionHeight + 10, $"⚠ {warningMessage}\nCaptured: \"{value}\"");
                }

                // The name is copied because ActiveField is cleared a few lines down, before the
                // verification lookup.
                var capturedFieldName = ActiveField.FieldName;
                // Setting coordinates is what makes the field count as configured, which the
                // highlights, re-extraction, test and save all filter on.
                ActiveField.SetCoordinates(CurrentPage, x, y, width, height);
                ActiveField.SetValue(value, 1.0m);

                _logger?.LogDebug(
                    "CAPTURE: Field '{Field}' coords set: Page={Page}, X={X:F4}, Y={Y:F4}, W={W:F4}, H={H:F4}, IsConfigured={Cfg}",
                    capturedFieldName, ActiveField.Page, ActiveField.X, ActiveField.Y,
                    ActiveField.Width, ActiveField.Height, ActiveField.IsConfigured);

                if (isValid)
                {
                    StatusMessage = $"✓ {fieldLabel}: {value}";
                    ShowCaptureToastAt(SelectionLeft, SelectionTop + SelectionHeight + 10, $"✓ {fieldLabel}: {value}");
                }
                // The field is released after a capture, so the next rectangle needs a fresh
                // selection.
                ActiveField.IsSelected = false;
                ActiveField = null;

                // Update visual highlights for configured fields
                RefreshFieldHighlights();

                // Verify coordinates were stored correctly
                var storedField = FieldMappings.FirstOrDefault(f => f.FieldName == capturedFieldName);
                _logger?.LogDebug(
                    "VERIFY: After RefreshHighlights, field '{Field}' has: X={X:F4}, Y={Y:F4}, W={W:F4}, H={H:F4}, IsConfigured={Cfg}",
                    capturedFieldName, storedField?.X ?? 0, storedField?.Y ?? 0, storedField?.Width ?? 0, storedField?.Height ?? 0, storedField?.IsConfigured ?? false);
            }
            else if (isColumnSelection && TransactionTable.SelectedColumn is not null)
            {
                // A local copy is kept because SelectedColumn is set to null below while the
                // column's label is still needed.
                var column = TransactionTable.SelectedColumn;
                var columnName = column.FieldName;
                // Columns skip the type check that fields get; whatever text is found becomes the
                // sample value.
                column.SetCoordinates(CurrentPage, x, y, width, height);
                column.SampleValue = extractedText.Trim();

                _logger?.LogDebug(
                    "CAPTURE: Column '{Column}' coords set: Page={Page}, X={X:F4}, Y={Y:F4}, W={W:F4}, H={H:F4}, IsConfigured={Cfg}",
                    columnName, column.Page, column.X, column.Y, column.Width, column.Height, column.IsConfigured);

                StatusMessage = $"✓ {column.DisplayLabel}: {extractedText.Trim()}";
                ShowCaptureToastAt(SelectionLeft, SelectionTop + SelectionHeight + 10, $"✓ {column.DisplayLabel}: {extractedText.Trim()}");
                // As with fields, a capture ends the column's selection.
                column.IsSelected = false;
                TransactionTable.SelectedColumn = null;

                // Update visual highlights for configured columns
                RefreshFieldHighlights();
            }

            // Clear selection rectangle after capture
            ClearSelection();
            OnPropertyChanged(nameof(IsSelectingField));

            // The editor is marked dirty only when text was actually captured, followed by a
            // refresh of the validation properties.
            HasChanges = true;

            // Validate after saving a field/column
            NotifyValidationChanged();
        }
        else
        {
            // On an empty result the target stays active so the user can redraw.
            StatusMessage = "No text found in selection. Try zooming in and drawing a larger rectangle around the text.";
        }
    }

    /// <summary>
    /// Cancels the current selection and deactivates the active field.
    /// </summary>
    [RelayCommand]
    private void CancelSelection()
    {
        // Whichever target is active is unmarked and released, and the rectangle, toast and status
        // line are then reset.
        if (ActiveField is not null)
        {
            ActiveField.IsSelected = false;
            ActiveField = null;
        }

        // The column is unmarked before its reference is dropped, matching SelectField.
        if (TransactionTable.SelectedColumn is not null)
        {
            TransactionTable.SelectedColumn.IsSelected = false;
            TransactionTable.SelectedColumn = null;
        }

        ClearSelection();
        HideCaptureToast();
        StatusMessage = null;
        OnPropertyChanged(nameof(IsSelectingField));
        OnPropertyChanged(nameof(CanCaptureSelection));
    }

    private void ShowCaptureToastAt(double left, double top, string message)
    {
        // The position is given in display pixels below the captured rectangle.
        CaptureToastLeft = left;
        CaptureToastTop = top;
        CaptureToastMessage = message;
        ShowCaptureToast = true;

        // Auto-hide after 3 seconds
        _ = Task.Delay(3000).ContinueWith(_ =>
        {
            // The delay continuation runs off the UI thread, so the hide is posted back to the
            // dispatcher before the bound properties change.
            Avalonia.Threading.Dispatcher.UIThread.Post(() => HideCaptureToast());
        });
    }

    private void HideCaptureToast()
    {
        // The toast text is cleared together with the visibility flag.
        ShowCaptureToast = false;
        CaptureToastMessage = null;
    }
    #endregion

    #region Table Column Mapping Commands

    /// <summary>
    /// Choosing a column ends any balance-field selection, so only one target is active.
    /// </summary>
    [RelayCommand]
    private void SelectTableColumn(TemplateColumnMappingViewModel column)
    {
        // Clear field selection
        if (ActiveField is not null)
        {
            ActiveField.IsSelected = false;
            ActiveField = null;
        }

        // Clear previous column selection
        foreach (var col in TransactionTable.Columns)
        {
            // Every column is unmarked, not only the previous SelectedColumn, so at most one
            // column shows as selected.
            col.IsSelected = false;
        }

        // The new column is marked selected and becomes the capture target for the next rectangle.
        column.IsSelected = true;
        TransactionTable.SelectedColumn = column;
        StatusMessage = $"Draw a rectangle around a '{column.DisplayLabel}' value in the transaction table";
        ClearSelection();
        HideCaptureToast();
        OnPropertyChanged(nameof(IsSelectingField));
        OnPropertyChanged(nameof(CanCaptureSelection));
    }

    /// <summary>
    /// True while a table column is the capture target.
    /// </summary>
    public bool IsSelectingTableColumn => TransactionTable.SelectedColumn is not null;


    #endregion

    #region Test Commands

    /// <summary>
    /// Tests the template against the PDF to validate configuration.
    /// </summary>
    [RelayCommand]
    private async Task TestTemplateAsync()
    {
        // Testing needs the PDF bytes; without them it returns before any state changes.
        if (_pdfBytes is null)
        {
            return;
        }

        // IsTesting frames the run and is reset in the finally block even on failure.
        IsTesting = true;
        StatusMessage = "Testing template...";
        TestResults = null;

        try
        {
            // Each header string ends with "\n", and AppendLine adds another line break, which
            // leaves a blank line after every section title.
            var results = new System.Text.StringBuilder();
            results.AppendLine("=== Configured Fields ===\n");

            // Test individual fields
            foreach (var field in FieldMappings.Where(f => f.IsConfigured))
            {
                // Lists the values captured so far in the editor, not values read again from the
                // PDF.
                results.AppendLine($"  {field.DisplayLabel}: {field.Value ?? "(empty)"}");
            }

            // Test full extraction if execution service is available
            if (_templateExecutionService is not null && _pdfFingerprint is not null)
            {
                // Create domain objects and serialize to JSON
                var fieldMappings = FieldMappings
                    .Where(f => f.IsConfigured)
                    .Select(f => f.ToFieldMapping())
                    .ToList();
                // Uses the same conversions SaveAsync serializes, so the test exercises the same
                // configuration that would be saved.
                var tableConfig = TransactionTable.ToTransactionTableConfig();

                // The DTO is built only in memory for the run, with an empty id and a fixed
                // version string.
                var templateDto = new RenlaRa.Application.Import.Templates.DTOs.BankStatementTemplateDto
                {
                    Id = Guid.Empty,
                    BankName = BankName,
                    BankFingerprint = _pdfFingerprint,
                    TemplateVersion = "1.0.0",
                    FieldMappingsJson = System.Text.Json.JsonSerializer.Serialize(fieldMappings),
                    TransactionTableConfigJson = System.Text.Json.JsonSerializer.Serialize(tableConfig),
                };

                results.AppendLine($"\n=== Extraction Results ===\n");

                // The whole PDF is run through the unsaved template; any exception lands in the
                // catch block below.
                var extractionResult = await _templateExecutionService.ExecuteTemplateAsync(_pdfBytes, templateDto);

                if (extractionResult.Success)
                {
                    results.AppendLine($"  Status: SUCCESS");
                    // P0 shows confidence as a whole percentage, so 0.873 is shown as 87%.
                    results.AppendLine($"  Confidence: {extractionResult.Confidence:P0}");
                    results.AppendLine($"  Transactions: {extractionResult.Transactions.Count}");

                    if (extractionResult.StatementStartDate.HasValue || extractionResult.StatementEndDate.HasValue)
                    {
                        // A missing start or end date prints "?" on its side of the range.
                        results.AppendLine($"  Date Range: {extractionResult.StatementStartDate?.ToString("M/d/yyyy") ?? "?"} - {extractionResult.StatementEndDate?.ToString("M/d/yyyy") ?? "?"}");
                    }

                    if (extractionResult.BeginningBalance.HasValue)
                    {
                        results.AppendLine($"  Beginning Balance: {extractionResult.BeginningBalance:C2}");
                    }

                    if (extractionResult.EndingBalance.HasValue)
                    {
                        results.AppendLine($"  Ending Balance: {extractionResult.EndingBalance:C2}");
                    }

                    if (extractionResult.BalanceValidationPassed.HasValue)
                    {
                        results.AppendLine($"  Balance Validation: {(extractionResult.BalanceValidationPassed.Value ? "PASSED" : "FAILED")}");
                        if (!string.IsNullOrEmpty(extractionResult.ValidationWarning))
                        {
                            results.AppendLine($"  Warning: {extractionResult.ValidationWarning}");
                        }
                    }

                    if (extractionResult.Transactions.Count > 0)
                    {
                        results.AppendLine($"\n=== Sample Transactions ===\n");
                        foreach (var item in extractionResult.Transactions.Take(5))
                        {
                            // Payees longer than 30 characters are cut to 30 followed by "...", so
                            // a 45-character payee shows 33 characters.
                            var payeeShort = item.Payee?.Length > 30
                                ? item.Payee.Substring(0, 30) + "..."
                                : item.Payee;
                            results.AppendLine($"  {item.Date?.ToString("M/d") ?? "?"} | {item.Amount:C2} | {payeeShort}");
                        }

                        // At most five sample rows are shown; with 12 transactions the line reads
                        // "... and 7 more".
                        if (extractionResult.Transactions.Count > 5)
                        {
                            results.AppendLine($"  ... and {extractionResult.Transactions.Count - 5} more");
                        }
                    }

                    StatusMessage = $"Test complete: {extractionResult.Transactions.Count} transactions found";
                }
                else
                {
                    // A failed extraction still produces a report, with a default message if the
                    // service gives no error text.
                    results.AppendLine($"  Status: FAILED");
                    results.AppendLine($"  Error: {extractionResult.ErrorMessage ?? "Unknown error"}");
                    StatusMessage = "Test failed";
                }
            }
            else
            {
                // Without the execution service or a fingerprint, only the field list and the
                // column count are reported.
                results.AppendLine($"\n(Template execution service not available - showing field preview only)");
                results.AppendLine($"\nTable Configuration: {TransactionTable.Columns.Count} columns");
                StatusMessage = "Test complete (preview only)";
            }

            TestResults = results.ToString();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Template test failed");
            // An exception replaces the whole report with the error message.
            TestResults = $"=== Test Failed ===\n\nError: {ex.Message}";
            StatusMessage = "Test failed";
        }
        finally
        {
            // Reset in finally so the test indicator always clears.
            IsTesting = false;
        }
    }

    #endregion

    #region Save Commands

    [RelayCommand]
    private async Task SaveAsync()
    {
        // The command checks only the bank name and fingerprint; the HasChanges and required-field
        // conditions in CanSave are left to the view.
        if (string.IsNullOrWhiteSpace(BankName) || _pdfFingerprint is null)
        {
            StatusMessage = "Missing bank name/fingerprint";
            return;
        }

        // IsLoading also disables paging and zoom while the save is in progress.
        IsLoading = true;
        StatusMessage = "Saving...";

        try
        {
            // Build field mappings
            var fieldMappings = FieldMappings
                .Where(f => f.IsConfigured)
                .Select(f => f.ToFieldMapping())
                .ToList();

            // Build table config
            var tableConfig = TransactionTable.ToTransactionTableConfig();

            // Log what we're saving
            _logger?.LogDebug("SAVE: Preparing to save {ColCount} columns", TransactionTable.Columns.Count);
            // Debug logs of view-model columns and then domain columns let a missing header region
            // be traced to the conversion step.
            foreach (var vmCol in TransactionTable.Columns)
            {
                _logger?.LogDebug(
                    "SAVE: Column '{Name}' IsConfigured={Cfg}, Page={Page}, Coords=({X:F4},{Y:F4},{W:F4},{H:F4})",
                    vmCol.FieldName, vmCol.IsConfigured, vmCol.Page, vmCol.X, vmCol.Y, vmCol.Width, vmCol.Height);
            }

            // Check domain model before serialization
            foreach (var domainCol in tableConfig.Columns)
            {
                var hasRegion = domainCol.HeaderRegion != null;
                _logger?.LogDebug(
                    "SAVE: Domain Column '{Name}' HeaderRegion={HasRegion}, Page={Page}, X={X:F4}",
                    domainCol.FieldName, hasRegion,
                    domainCol.HeaderRegion?.Page ?? 0,
                    domainCol.HeaderRegion?.X ?? 0);
            }

            // Serialize to JSON for DTO
            var fieldMappingsJson = System.Text.Json.JsonSerializer.Serialize(fieldMappings);
            // Default serializer options write PascalCase names, which the case-insensitive reader
            // in LoadFromTemplateAsync accepts.
            var tableConfigJson = System.Text.Json.JsonSerializer.Serialize(tableConfig);

            _logger?.LogDebug("SAVE: TransactionTableConfigJson ({Len} chars) = {Json}",
                tableConfigJson.Length, tableConfigJson);

            Guid templateId;

            // Updating sends the stored id without the fingerprint, so the template keeps its
            // original key; creating sends the fingerprint and a fixed version string.
            if (IsEditing && _loadedTemplateId.HasValue)
            {
                // Update existing template
                await _mediator.Send(new UpdateTemplateCommand(
                    _loadedTemplateId.Value,
                    BankName,
                    fieldMappingsJson,
                    tableConfigJson,
                    Notes));
                // The existing id is the one reported to OnSaved after an update.
                templateId = _loadedTemplateId.Value;
                _logger?.LogInformation("Updated template {TemplateId}", templateId);
            }
            else
            {
                // Create new template
                var command = new CreateTemplateCommand(
                    BankName,
                    _pdfFingerprint,
                    fieldMappingsJson,
                    tableConfigJson,
                    "1.0.0",
                    Notes);

                // For a new template the id comes back from the mediator.
                templateId = await _mediator.Send(command);
                _logger?.LogInformation("Created template {TemplateId}", templateId);
            }

            // HasChanges is cleared before the callbacks run, so anything that reads it during
            // close sees no pending edits.
            StatusMessage = "Saved!";
            HasChanges = false;
            // OnSaved runs before CloseDialog so the host receives the id while the dialog is
            // still open.
            OnSaved?.Invoke(templateId);
            CloseDialog?.Invoke();
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open with its edits intact, and the message goes to the
            // status line.
            StatusMessage = "Save failed: " + ex.Message;
            _logger?.LogError(ex, "Save template failed");
        }
        finally
        {
            IsLoading = false;
        }
    }

    #endregion

    #region Cancel Commands

    [RelayCommand]
    private void Cancel()
    {
        // Unsaved edits open the confirmation dialog instead of closing; DiscardChanges or
        // ContinueEditing then resolves it.
        if (HasChanges)
        {
            ShowUnsavedChangesDialog = true;
            return;
        }

        OnCancelled?.Invoke();
        CloseDialog?.Invoke();
    }

    [RelayCommand]
    private void DiscardChanges()
    {
        // Discarding closes through the same callbacks as a plain cancel, without saving.
        ShowUnsavedChangesDialog = false;
        OnCancelled?.Invoke();
        CloseDialog?.Invoke();
    }

    [RelayCommand]
    private void ContinueEditing()
    {
        // Hides the prompt and keeps all edits and state.
        ShowUnsavedChangesDialog = false;
    }

    #endregion

    #region Misc Commands

    [RelayCommand]
    private void ClearAllFields()
    {
        // Only balance fields are cleared; transaction-table columns keep their regions and sample
        // values.
        foreach (var field in FieldMappings)
        {
            field.Clear();
        }

        // Refresh highlights to remove old borders
        RefreshFieldHighlights();

        // Clearing counts as an edit, and the validation refresh below disables CanSave because
        // the required fields are now unconfigured.
        HasChanges = true;
        StatusMessage = "Cleared";

        // Validate after clearing all fields
        NotifyValidationChanged();
    }

    /// <summary>
    /// Notifies the UI to update validation-related properties.
    /// </summary>
    public void NotifyValidationChanged()
    {
        // All three are computed from the field list, so any change to field configuration needs
        // these raised together.
        OnPropertyChanged(nameof(RequiredFieldsConfigured));
        OnPropertyChanged(nameof(ValidationMessage));
        OnPropertyChanged(nameof(CanSave));
    }

    /// <summary>
    /// Validates that captured value looks like the expected field type.
    /// </summary>
    private (bool IsValid, string? WarningMessage) ValidateCapturedValue(string fieldName, string value)
    {
        // The checks are substring tests on the lowercased name, applied in order, so the first
        // match decides the rule: openingDate and closingDate hit "date", and daysInCycle only
        // reaches "days".
        var lowerFieldName = fieldName.ToLowerInvariant();

        // Dates must contain a month name or a numeric date shape.
        if (lowerFieldName.Contains("date"))
        {
            // Should contain a month name or date pattern
            var hasMonthName = System.Text.RegularExpressions.Regex.IsMatch(value,
                @"\b(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec|January|February|March|April|May|June|July|August|September|October|November|December)\b",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // The first alternative matches forms like 04/01/2024 or 4-1-24; the second matches a
            // standalone one- or two-digit number followed anywhere by a year in 19xx or 20xx, as
            // in "1, 2024".
            var hasDatePattern = System.Text.RegularExpressions.Regex.IsMatch(value, @"\b\d{1,2}[/\-\.]\d{1,2}[/\-\.]\d{2,4}\b|\b\d{1,2}\b.*\b(19|20)\d{2}\b");

            if (!hasMonthName && !hasDatePattern)
            {
                return (false, $"Doesn't look like a date. Expected format like 'Apr 1, 2024' or '04/01/2024'. Got: \"{value}\"");
            }

            // Check if it's just a year
            if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), @"^(19|20)\d{2}$"))
            {
                return (false, $"Only captured year. Zoom in and select the full date (month, day, year).");
            }

            return (true, "Valid date");
        }

        if (lowerFieldName.Contains("balance"))
        {
            // Should be a monetary amount
            var cleaned = System.Text.RegularExpressions.Regex.Replace(value, @"[$£€¥,\s]", "");
            // Currency symbols, commas and whitespace are already stripped, and accounting-style
            // parentheses are removed too, so "($1,234.50)" becomes "1234.50" and parses.
            if (cleaned.StartsWith("(") && cleaned.EndsWith(")"))
            {
                cleaned = cleaned.Substring(1, cleaned.Length - 2);
            }

            // Parsing uses the current culture; a leading minus such as "-$5" is reduced to "-5"
            // and accepted.
            if (!decimal.TryParse(cleaned, out _))
            {
                return (false, $"Doesn't look like a balance. Expected a number like '$186.90'. Got: \"{value}\"");
            }

            return (true, "Valid balance");
        }

        // Account numbers are judged by their digit count alone.
        if (lowerFieldName.Contains("account"))
        {
            // Should be 4+ digits
            var digits = System.Text.RegularExpressions.Regex.Replace(value, @"\D", "");
            // Masked text such as "****1234" keeps four digits and passes; any other characters
            // are ignored.
            if (digits.Length < 4)
            {
                return (false, $"Account number should have at least 4 digits. Got: \"{value}\"");
            }

            return (true, "Valid account number");
        }

        // Applies to daysInCycle, the only field name here containing "days".
        if (lowerFieldName.Contains("days"))
        {
            // Should be a small number
            var cleaned = System.Text.RegularExpressions.Regex.Replace(value, @"\D", "");
            // All non-digits are removed before parsing, so "31 days" gives 31 and passes, "30-31"
            // becomes 3031 and fails the range, and text with no digits fails to parse.
            if (!int.TryParse(cleaned, out var days) || days < 1 || days > 366)
            {
                return (false, $"Days in cycle should be a number between 1-366. Got: \"{value}\"");
            }

            return (true, "Valid days in cycle");
        }

        // Names that match none of the rules are accepted without checks.
        return (true, "OK");
    }

    /// <summary>
    /// Set by RenderCurrentPageAsync and consumed by UpdateImageInfo, so highlights are rebuilt
    /// once the view reports the newly rendered image.
    /// </summary>
    private bool _pendingHighlightRefresh;
    /// <summary>
    /// Updates stored image size and offset from the UI control.
    /// </summary>
    public void UpdateImageInfo(double width, double height, double offsetX, double offsetY)
    {
        // A change of more than one pixel in any size or offset counts, so sub-pixel layout jitter
        // does not trigger a refresh.
        var changed = Math.Abs(_currentImageWidth - width) > 1 ||
                      Math.Abs(_currentImageHeight - height) > 1 ||
                      Math.Abs(_currentImageOffsetX - offsetX) > 1 ||
                      Math.Abs(_currentImageOffsetY - offsetY) > 1;

        if (changed)
        {
            _logger?.LogDebug(
                "UpdateImageInfo: RenderedSize={W}x{H}, Offset=({OX},{OY}), ZoomLevel={Z}",
                width, height, offsetX, offsetY, ZoomLevel);
        }

        // The latest values are stored on every call, even when the change was too small to count.
        _currentImageWidth = width;
        _currentImageHeight = height;
        _currentImageOffsetX = offsetX;
        _currentImageOffsetY = offsetY;

        // Refresh highlights if there's a pending refresh request
        // or if the image size changed and we have existing highlights
        if (_pendingHighlightRefresh || (changed && FieldHighlights.Count > 0))
        {
            // The flag is cleared before refreshing, so later layout passes with the same size do
            // not rebuild the highlights again.
            _pendingHighlightRefresh = false;
            RefreshFieldHighlights();
        }
    }

    #endregion
}
