/*
 * Keeps track of which help topic matches the current screen and whether the help panel is open or
 * pinned. The constructor subscribes to navigation. Each navigation maps the view-model type to a
 * topic id and then to a topic through GuideContent, and sets CurrentTopic, which raises
 * TopicChanged only on a real change. Search keeps the topics whose combined text contains every
 * lowercase term and ranks them by a weighted score.
 */
using System.Runtime.CompilerServices;
using RenlaRa.Desktop.Content;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service that wires the top-right help menu to module/topic content.
/// </summary>
public class UserGuideService : IUserGuideService
{
    private readonly INavigationService _navigationService;
    private GuideTopic _currentTopic;
    private bool _isPanelOpen;
    private bool _isPinned;

    public UserGuideService(INavigationService navigationService)
    {
        // Subscribing here makes the topic follow every navigation from the first one onward.
        _navigationService = navigationService;

        // Subscribe to navigation changes
        _navigationService.Navigated += OnNavigated;

        // Start with the dashboard topic
        _currentTopic = GuideContent.AllTopics.GetValueOrDefault("dashboard")!;
    }

    /// <inheritdoc />
    public GuideTopic CurrentTopic
    {
        get => _currentTopic;
        private set
        {
            // Setting the current topic again raises no event. Listeners get both the old and the
            // new topic.
            if (_currentTopic != value)
            {
                var oldTopic = _currentTopic;
                _currentTopic = value;
                TopicChanged?.Invoke(this, new GuideTopicChangedEventArgs(oldTopic, value));
            }
        }
    }

    /// <inheritdoc />
    public bool IsPanelOpen
    {
        get => _isPanelOpen;
        set
        {
            // Re-setting the same panel state raises no PanelStateChanged.
            if (_isPanelOpen != value)
            {
                _isPanelOpen = value;
                PanelStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <inheritdoc />
    public bool IsPinned
    {
        get => _isPinned;
        set
        {
            // Unlike IsPanelOpen, changing the pin state raises no event.
            _isPinned = value;
        }
    }

    /// <inheritdoc />
    public event EventHandler<GuideTopicChangedEventArgs>? TopicChanged;

    /// <inheritdoc />
    public event EventHandler<EventArgs>? PanelStateChanged;

    /// <inheritdoc />
    public GuideTopic? GetTopicForView(Type viewModelType)
    {
        // Returns null when either the view-model type has no mapping or the mapped id has no
        // topic.
        if (GuideContent.ViewModelToTopicMap.TryGetValue(viewModelType, out var topicId))
        {
            return GuideContent.AllTopics.GetValueOrDefault(topicId);
        }
        return null;
    }

    /// <inheritdoc />
    public GuideTopic? GetTopicById(string topicId)
    {
        return GuideContent.AllTopics.GetValueOrDefault(topicId);
    }

    /// <inheritdoc />
    public IReadOnlyList<GuideTopic> GetAllTopics()
    {
        return GuideContent.GetAllTopicsOrdered();
    }

    /// <inheritdoc />
    public IReadOnlyList<GuideTopic> SearchTopics(string query)
    {
        // A blank query returns the full ordered list rather than an empty one.
        if (string.IsNullOrWhiteSpace(query))
        {
            return GetAllTopics();
        }

        // Splits only on spaces and drops empty parts, so "Import  CSV" becomes ["import", "csv"].
        var searchTerms = query.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);

        // Ties in score fall back to alphabetical order by title.
        return GuideContent.AllTopics.Values
            .Where(topic => MatchesTopic(topic, searchTerms))
            .OrderByDescending(topic => GetRelevanceScore(topic, searchTerms))
            .ThenBy(topic => topic.Title)
            .ToList();
    }

    /// <inheritdoc />
    public void NavigateToTopic(string topicId)
    {
        var topic = GetTopicById(topicId);
        if (topic != null)
        {
            CurrentTopic = topic;
        }
    }

    /// <inheritdoc />
    public void TogglePanel()
    {
        IsPanelOpen = !IsPanelOpen;
    }

    /// <summary>
    /// Views with no mapped topic leave the current topic unchanged.
    /// </summary>
    private void OnNavigated(object? sender, NavigationEventArgs e)
    {
        var topic = GetTopicForView(e.ViewModelType);
        if (topic != null)
        {
            CurrentTopic = topic;
        }
    }

    private static bool MatchesTopic(GuideTopic topic, string[] searchTerms)
    {
        var searchableText = string.Join(" ",
            topic.Title,
            topic.Tagline,
            topic.WhatItDoes,
            string.Join(" ", topic.KeyCapabilities),
            string.Join(" ", topic.ProTips)).ToLowerInvariant();

        // Every term must occur as a substring, so "cat" matches "category" and one missing term
        // excludes the topic.
        return searchTerms.All(term => searchableText.Contains(term));
    }

    private static int GetRelevanceScore(GuideTopic topic, string[] searchTerms)
    {
        // Example: for the term "bud" and the title "Budget", the score is 10 + 5 = 15. It gains 5
        // more if the tagline contains "bud" and 2 more if the category does.
        var score = 0;
        var titleLower = topic.Title.ToLowerInvariant();
        var taglineLower = topic.Tagline.ToLowerInvariant();

        foreach (var term in searchTerms)
        {
            if (titleLower.Contains(term)) score += 10;
            if (titleLower.StartsWith(term)) score += 5;
            if (taglineLower.Contains(term)) score += 5;
            if (topic.Category.ToLowerInvariant().Contains(term)) score += 2;
        }

        return score;
    }
}
