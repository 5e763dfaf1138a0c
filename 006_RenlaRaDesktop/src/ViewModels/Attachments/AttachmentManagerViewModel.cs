/*
 * Backs an attachment manager screen: it fetches attachment statistics and the full attachment
 * list through the mediator, keeps that list in Attachments, and rebuilds FilteredAttachments
 * whenever a search or filter property changes. Single and multi selection are tracked separately
 * and decide which items a delete removes. Viewing an attachment hands its id and the current
 * filtered order to a child viewer view model, whose close callback hides the viewer.
 * LoadAttachmentsAsync has to run before the filtered list shows anything. With the parameterless
 * constructor there is no mediator, so loading and deleting do nothing.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Attachments.Queries.GetAllAttachments;
using RenlaRa.Application.Attachments.Queries.GetAttachmentStats;
using RenlaRa.Application.Attachments.Commands.DeleteAttachment;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Desktop.ViewModels.Attachments;

public partial class AttachmentManagerViewModel : ViewModelBase
{
    /// <summary>
    /// Null only when the parameterless constructor is used; the load and delete methods check it
    /// and return early.
    /// </summary>
    private readonly IMediator? _mediator;

    [ObservableProperty]
    private AttachmentStatsDto? _stats;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private string? _fileTypeFilter;

    [ObservableProperty]
    private LinkStatusFilter _linkStatusFilter = LinkStatusFilter.All;

    [ObservableProperty]
    private AttachmentLinkType? _linkTypeFilter;

    [ObservableProperty]
    private bool _isViewerOpen;

    [ObservableProperty]
    private AttachmentViewerViewModel? _viewerViewModel;

    /// <summary>
    /// Setting this raises HasSelection as well, because HasSelection reads it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection))]
    private AttachmentManagerItemViewModel? _selectedAttachment;

    /// <summary>
    /// Adding to or removing from SelectedAttachments does not raise a change for this property, so
    /// the selection methods below raise it by hand.
    /// </summary>
    public int SelectionCount => SelectedAttachments.Count;

    /// <summary>
    /// True if one item is highlighted or any item is checked, so either kind of selection enables
    /// delete.
    /// </summary>
    public bool HasSelection => SelectedAttachment != null || SelectedAttachments.Count > 0;
    
    /// <summary>
    /// The master list from the last load; FilteredAttachments is always rebuilt from it and never
    /// edited on its own.
    /// </summary>
    public ObservableCollection<AttachmentManagerItemViewModel> Attachments { get; } = new();
    public ObservableCollection<AttachmentManagerItemViewModel> FilteredAttachments { get; } = new();
    public ObservableCollection<AttachmentManagerItemViewModel> SelectedAttachments { get; } = new();

    /// <summary>
    /// These strings must match the cases in ApplyFilters exactly; "All" and a null filter both
    /// mean no file-type filtering.
    /// </summary>
    public IReadOnlyList<string> FileTypeOptions { get; } = new[] { "All", "PDF", "Images", "Documents", "Spreadsheets" };
    public IReadOnlyList<LinkStatusFilter> LinkStatusOptions { get; } = Enum.GetValues<LinkStatusFilter>();
    /// <summary>
    /// The leading null entry stands for "any link type", which ApplyFilters treats as no filter.
    /// </summary>
    public IReadOnlyList<AttachmentLinkType?> LinkTypeOptions { get; } = [null, .. Enum.GetValues<AttachmentLinkType>().Cast<AttachmentLinkType?>()];

    public AttachmentManagerViewModel()
    {
    }

    public AttachmentManagerViewModel(IMediator mediator, IAttachmentStorageService storageService)
    {
        _mediator = mediator;
        // The viewer shares the same mediator, and its OnClose callback lets it close itself by
        // clearing IsViewerOpen here.
        ViewerViewModel = new AttachmentViewerViewModel(mediator, storageService);
        ViewerViewModel.OnClose = () => IsViewerOpen = false;
    }

    /// <summary>
    /// Each filter setter rebuilds the whole filtered list at once; the toolkit calls these hooks
    /// only when the value actually changes.
    /// </summary>
    partial void OnSearchTextChanged(string value) => ApplyFilters();

    partial void OnFileTypeFilterChanged(string? value) => ApplyFilters();

    partial void OnLinkStatusFilterChanged(LinkStatusFilter value) => ApplyFilters();

    partial void OnLinkTypeFilterChanged(AttachmentLinkType? value) => ApplyFilters();

    [RelayCommand]
    public async Task LoadAttachmentsAsync()
    {
        if (_mediator == null)
        {
            // No mediator available (design-time fallback)
            return;
        }
        IsLoading = true;
        ClearError();

        try
        {
            // Load stats
            var statsQuery = new GetAttachmentStatsQuery();
            // Stats are fetched first, so if that call throws, the attachment list keeps its
            // previous contents and only the error is shown.
            Stats = await _mediator.Send(statsQuery);

            // Load all attachments
            var query = new GetAllAttachmentsQuery();
            var attachments = await _mediator.Send(query);

            // The list is cleared and filled item by item, and each add raises its own collection
            // change.
            Attachments.Clear();
            foreach (var att in attachments)
            {
                Attachments.Add(AttachmentManagerItemViewModel.FromDto(att));
            }

            // The filters are applied again so the visible list matches the newly loaded data
            // under the current filter settings.
            ApplyFilters();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load attachments: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    public async Task OnNavigatedToAsync()
    {
        await LoadAttachmentsAsync();
    }

    /// <summary>
    /// Each step wraps the query in another lazy Where, and nothing is evaluated until the foreach
    /// at the end. The result is newest first by UploadedAt.
    /// </summary>
    private void ApplyFilters()
    {
        FilteredAttachments.Clear();

        var filtered = Attachments.AsEnumerable();

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // The match ignores case because both the search text and the fields are lowered; a
            // null Description counts as no match, so only the file name can hit.
            var search = SearchText.ToLowerInvariant();
            filtered = filtered.Where(a =>
                a.FileName.ToLowerInvariant().Contains(search) ||
                (a.Description?.ToLowerInvariant().Contains(search) ?? false));
        }

        // Any value not listed in the switch falls to the default arm and leaves the list
        // unfiltered.
        if (!string.IsNullOrWhiteSpace(FileTypeFilter) && FileTypeFilter != "All")
        {
            filtered = FileTypeFilter switch
            {
                "PDF" => filtered.Where(a => a.IsPdf),
                "Images" => filtered.Where(a => a.IsImage),
                "Documents" => filtered.Where(a => a.FileExtension is ".doc" or ".docx" or ".txt"),
                "Spreadsheets" => filtered.Where(a => a.FileExtension is ".xls" or ".xlsx" or ".csv"),
                _ => filtered
            };
        }

        // Linked and Unlinked use LinkCount, not the Links collection; for example, LinkCount 0
        // shows the item only under Unlinked or All.
        filtered = LinkStatusFilter switch
        {
            LinkStatusFilter.Linked => filtered.Where(a => a.LinkCount > 0),
            LinkStatusFilter.Unlinked => filtered.Where(a => a.LinkCount == 0),
            _ => filtered
        };

        if (LinkTypeFilter.HasValue)
        {
            // An item passes if at least one of its links has the chosen type.
            filtered = filtered.Where(a => a.Links.Any(l => l.LinkType == LinkTypeFilter.Value));
        }

        foreach (var item in filtered.OrderByDescending(a => a.UploadedAt))
        {
            FilteredAttachments.Add(item);
        }
    }

    [RelayCommand]
    public async Task ViewAttachmentAsync(AttachmentManagerItemViewModel? attachment)
    {
        if (attachment == null || ViewerViewModel == null)
            return;

        SelectedAttachment = attachment;
        
        // The viewer loads the chosen attachment before it gets the navigation list.
        await ViewerViewModel.LoadAttachmentAsync(attachment.Id);
        
        // Set up attachment list for navigation
        var allAttachments = FilteredAttachments.Select(a => new AttachmentItemViewModel 
        { 
            Id = a.Id, 
            FileName = a.FileName 
        }).ToList();
        // The index is the item's position in the filtered order, so the viewer's neighbours are
        // the same items, in the same order, as the visible list.
        var index = FilteredAttachments.IndexOf(attachment);
        ViewerViewModel.SetAttachmentList(allAttachments, index);
        
        IsViewerOpen = true;
    }

    [RelayCommand]
    public async Task DeleteSelectedAsync()
    {
        if (_mediator == null)
        {
            // No mediator available (design-time fallback)
            return;
        }

        // Checked items take priority over the highlighted item. For example, with three items
        // checked and a different one highlighted, only the three checked items are deleted.
        var itemsToDelete = SelectedAttachments.Count > 0 ? SelectedAttachments.ToList() : SelectedAttachment != null ? new List<AttachmentManagerItemViewModel> { SelectedAttachment } : new List<AttachmentManagerItemViewModel>();
        if (itemsToDelete.Count == 0) return;

        try
        {
            foreach (var attachment in itemsToDelete)
            {
                // One command is sent per item, and an item leaves Attachments only after its
                // command returns. If a send throws, the items already deleted stay removed and
                // the selection is left as it was.
                await _mediator.Send(new DeleteAttachmentCommand(attachment.Id, true));
                Attachments.Remove(attachment);
            }

            SelectedAttachments.Clear();
            SelectedAttachment = null;
            // The filtered list is rebuilt only after every item has been deleted, so the view
            // updates once.
            ApplyFilters();

            var statsQuery = new GetAttachmentStatsQuery();
            // Stats are fetched again rather than adjusted locally, so the totals come from the
            // backend's view after the deletes.
            Stats = await _mediator.Send(statsQuery);
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete attachments: {ex.Message}");
        }
    }

    [RelayCommand]
    private void ClearFilters()
    {
        // Each assignment that changes a value sets off its own ApplyFilters call, so clearing all
        // four filters can rebuild the list up to four times.
        SearchText = string.Empty;
        FileTypeFilter = null;
        LinkStatusFilter = LinkStatusFilter.All;
        LinkTypeFilter = null;
    }

    /// <summary>
    /// Keeps each item's IsSelected flag in step with whether it is in SelectedAttachments; it is
    /// called directly and is not a command.
    /// </summary>
    public void ToggleSelection(AttachmentManagerItemViewModel attachment)
    {
        if (SelectedAttachments.Contains(attachment))
        {
            SelectedAttachments.Remove(attachment);
            attachment.IsSelected = false;
        }
        else
        {
            SelectedAttachments.Add(attachment);
            attachment.IsSelected = true;
        }
        OnPropertyChanged(nameof(SelectionCount));
        OnPropertyChanged(nameof(HasSelection));
    }

    [RelayCommand]
    private void SelectAll()
    {
        // The new selection holds only the items that are visible now; checked items hidden by the
        // filters are dropped from the collection.
        SelectedAttachments.Clear();
        foreach (var item in FilteredAttachments)
        {
            item.IsSelected = true;
            SelectedAttachments.Add(item);
        }
        OnPropertyChanged(nameof(SelectionCount));
        OnPropertyChanged(nameof(HasSelection));
    }

    [RelayCommand]
    private void ClearSelection()
    {
        // The flags are reset before the collection is cleared, because afterwards the items can
        // no longer be reached from here.
        foreach (var item in SelectedAttachments)
        {
            item.IsSelected = false;
        }
        SelectedAttachments.Clear();
        SelectedAttachment = null;
        OnPropertyChanged(nameof(SelectionCount));
        OnPropertyChanged(nameof(HasSelection));
    }

    /// <summary>
    /// Fills both lists directly without ApplyFilters, so the preview shows the items in array
    /// order, and the stats are fixed values.
    /// </summary>
    public void LoadDesignData()
    {
        // Design-time mock data for XAML previewer
        Stats = new AttachmentStatsDto
        {
            TotalCount = 156,
            TotalSizeBytes = 268435456,
            FormattedTotalSize = "256 MB",
            UnlinkedCount = 3
        };
        
        var mockAttachments = new[]
        {
            new AttachmentManagerItemViewModel
            {
                // Each call creates new ids, so repeated calls add different items rather than
                // duplicates of the same id.
                Id = Guid.NewGuid(),
                FileName = "receipt_duke_jan.pdf",
                FileExtension = ".pdf",
                FormattedFileSize = "245 KB",
                IsPdf = true,
                UploadedAt = DateTime.Now.AddDays(-1),
                LinkCount = 1,
                LinkedEntityType = "Transaction"
            },
            new AttachmentManagerItemViewModel
            {
                Id = Guid.NewGuid(),
                FileName = "bank_statement_jan.pdf",
                FileExtension = ".pdf",
                FormattedFileSize = "1.2 MB",
                IsPdf = true,
                UploadedAt = DateTime.Now.AddDays(-3),
                LinkCount = 1,
                LinkedEntityType = "Account"
            },
            new AttachmentManagerItemViewModel
            {
                Id = Guid.NewGuid(),
                FileName = "photo_20260115.jpg",
                FileExtension = ".jpg",
                FormattedFileSize = "2.1 MB",
                IsImage = true,
                UploadedAt = DateTime.Now.AddDays(-5),
                LinkCount = 1,
                LinkedEntityType = "Transaction"
            },
            new AttachmentManagerItemViewModel
            {
                Id = Guid.NewGuid(),
                FileName = "misc_document.pdf",
                FileExtension = ".pdf",
                FormattedFileSize = "156 KB",
                IsPdf = true,
                UploadedAt = DateTime.Now.AddDays(-7),
                LinkCount = 0,
                LinkedEntityType = null
            }
        };
        
        foreach (var item in mockAttachments)
        {
            // Each item is added to both collections so the preview shows rows without running the
            // filters.
            Attachments.Add(item);
            FilteredAttachments.Add(item);
        }
    }
}
