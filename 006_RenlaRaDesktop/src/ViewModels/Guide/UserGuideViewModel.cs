/*
 * Exposes a guide service's current topic, panel-open and pinned state as bindable properties, and
 * builds topic lists for browsing and searching. The constructor subscribes to the service's
 * events and copies its initial state. Panel and pin changes made here are written back to the
 * service through the generated change hooks. Navigation goes through the service, and
 * CurrentTopic follows only when the service raises TopicChanged. Every edit to SearchQuery
 * rebuilds FilteredTopics from the service's search.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Guide;

public partial class UserGuideViewModel : ViewModelBase
{
    private readonly IUserGuideService _guideService;

    [ObservableProperty]
    private GuideTopicViewModel? _currentTopic;

    [ObservableProperty]
    private bool _isPanelOpen;

    [ObservableProperty]
    private bool _isPinned;

    [ObservableProperty]
    private bool _showTableOfContents;

    [ObservableProperty]
    private string _searchQuery = string.Empty;

    public ObservableCollection<GuideTopicViewModel> AllTopics { get; } = new();

    public ObservableCollection<GuideTopicViewModel> FilteredTopics { get; } = new();

    public ObservableCollection<TopicCategoryGroup> TopicsByCategory { get; } = new();

    public UserGuideViewModel(IUserGuideService guideService)
    {
        _guideService = guideService;

        _guideService.TopicChanged += OnTopicChanged;
        _guideService.PanelStateChanged += OnPanelStateChanged;

        // Fields are assigned rather than properties, so the change hooks do not run and nothing
        // is written back to the service during construction.
        _isPanelOpen = _guideService.IsPanelOpen;
        _isPinned = _guideService.IsPinned;

        LoadAllTopics();

        if (_guideService.CurrentTopic != null)
        {
            CurrentTopic = new GuideTopicViewModel(_guideService.CurrentTopic, _guideService);
        }
    }

    /// <summary>
    /// AllTopics and TopicsByCategory each get their own GuideTopicViewModel instance per topic, so
    /// the same topic appears as two separate objects.
    /// </summary>
    private void LoadAllTopics()
    {
        AllTopics.Clear();
        TopicsByCategory.Clear();

        var topics = _guideService.GetAllTopics();
        foreach (var topic in topics)
        {
            AllTopics.Add(new GuideTopicViewModel(topic, _guideService));
        }

        // Group by category
        var categories = topics.GroupBy(t => t.Category).OrderBy(g => GetCategoryOrder(g.Key));
        foreach (var group in categories)
        {
            var categoryGroup = new TopicCategoryGroup(group.Key);
            foreach (var topic in group.OrderBy(t => t.Title))
            {
                categoryGroup.Topics.Add(new GuideTopicViewModel(topic, _guideService));
            }
            TopicsByCategory.Add(categoryGroup);
        }
    }

    private static int GetCategoryOrder(string category) => category switch
    {
        "Main" => 0,
        "Planning" => 1,
        "Contacts" => 2,
        "Sales" => 3,
        "Tools" => 4,
        _ => 99
    };

    private void UpdateFilteredTopics()
    {
        FilteredTopics.Clear();

        // A blank or whitespace query empties the results without calling the service, which
        // leaves both result flags false.
        if (string.IsNullOrWhiteSpace(SearchQuery))
        {
            // The two flags are computed properties with no notification of their own, so they are
            // raised by hand after every rebuild.
            OnPropertyChanged(nameof(HasSearchResults));
            OnPropertyChanged(nameof(HasNoSearchResults));
            return;
        }

        var results = _guideService.SearchTopics(SearchQuery);
        foreach (var topic in results)
        {
            FilteredTopics.Add(new GuideTopicViewModel(topic, _guideService));
        }

        OnPropertyChanged(nameof(HasSearchResults));
        OnPropertyChanged(nameof(HasNoSearchResults));
    }

    public bool HasSearchResults => !string.IsNullOrWhiteSpace(SearchQuery) && FilteredTopics.Count > 0;
    public bool HasNoSearchResults => !string.IsNullOrWhiteSpace(SearchQuery) && FilteredTopics.Count == 0;

    private void OnTopicChanged(object? sender, GuideTopicChangedEventArgs e)
    {
        // A null new topic leaves the current topic on screen.
        if (e.NewTopic != null)
        {
            CurrentTopic = new GuideTopicViewModel(e.NewTopic, _guideService);
            ShowTableOfContents = false;
        }
    }

    private void OnPanelStateChanged(object? sender, System.EventArgs e)
    {
        IsPanelOpen = _guideService.IsPanelOpen;
    }

    [RelayCommand]
    private void TogglePanel()
    {
        IsPanelOpen = !IsPanelOpen;
    }

    [RelayCommand]
    private void TogglePin()
    {
        IsPinned = !IsPinned;
    }

    [RelayCommand]
    private void ShowToc()
    {
        ShowTableOfContents = true;
    }

    [RelayCommand]
    private void HideToc()
    {
        ShowTableOfContents = false;
    }

    [RelayCommand]
    private void NavigateToTopic(string topicId)
    {
        // CurrentTopic is not set here; it changes when the service raises TopicChanged. Clearing
        // the query also empties FilteredTopics through OnSearchQueryChanged.
        _guideService.NavigateToTopic(topicId);
        ShowTableOfContents = false;
        SearchQuery = string.Empty;
    }

    [RelayCommand]
    private void ClearSearch()
    {
        SearchQuery = string.Empty;
    }

    [RelayCommand]
    private void ClosePanel()
    {
        IsPanelOpen = false;
    }

    /// <summary>
    /// The generated setter calls this only when the value actually changes, and it pushes the new
    /// value to the service.
    /// </summary>
    partial void OnIsPanelOpenChanged(bool value)
    {
        _guideService.IsPanelOpen = value;
    }

    partial void OnIsPinnedChanged(bool value)
    {
        _guideService.IsPinned = value;
    }

    partial void OnSearchQueryChanged(string value)
    {
        UpdateFilteredTopics();
    }
}

/// <summary>
/// Holds one category name and its topics, sorted by title when LoadAllTopics fills it.
/// </summary>
public class TopicCategoryGroup
{
    public string Category { get; }
    public ObservableCollection<GuideTopicViewModel> Topics { get; } = new();

    public TopicCategoryGroup(string category)
    {
        Category = category;
    }
}
