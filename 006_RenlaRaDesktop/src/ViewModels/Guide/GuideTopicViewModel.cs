/*
 * Builds a display model from a guide topic. Scalar fields are read from the topic on each access.
 * The list fields are copied once in the constructor into observable collections, with quick-start
 * steps numbered and related topic ids resolved to titles and icons through the guide service.
 */
using System.Collections.ObjectModel;
using FluentIcons.Common;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Guide;

/// <summary>
/// ViewModel that wraps <see cref="GuideTopic"/> with collection properties
/// for binding in the Guide content pane.
/// </summary>
public class GuideTopicViewModel : ViewModelBase
{
    private readonly GuideTopic _topic;

    public GuideTopicViewModel(GuideTopic topic, IUserGuideService guideService)
    {
        _topic = topic;

        foreach (var capability in topic.KeyCapabilities)
        {
            KeyCapabilities.Add(capability);
        }

        // Numbering is one-based, so index 0 becomes step 1 and index 2 becomes step 3.
        for (var i = 0; i < topic.QuickStartSteps.Count; i++)
        {
            QuickStartSteps.Add(new NumberedStep(i + 1, topic.QuickStartSteps[i]));
        }

        foreach (var tip in topic.ProTips)
        {
            ProTips.Add(tip);
        }

        foreach (var relatedId in topic.RelatedTopicIds)
        {
            var relatedTopic = guideService.GetTopicById(relatedId);
            // Ids the service cannot resolve are skipped, so RelatedTopics can hold fewer items
            // than RelatedTopicIds.
            if (relatedTopic is not null)
            {
                RelatedTopics.Add(new RelatedTopicItem(relatedTopic.Id, relatedTopic.Title, relatedTopic.Icon));
            }
        }
    }

    // ── Pass-through properties ──

    public string Id => _topic.Id;
    public string Title => _topic.Title;
    public string Tagline => _topic.Tagline;
    public string WhatItDoes => _topic.WhatItDoes;
    public Symbol Icon => _topic.Icon;
    public string Category => _topic.Category;

    // ── Collection properties ──

    public ObservableCollection<string> KeyCapabilities { get; } = [];
    /// <summary>
    /// These collections are filled only by the constructor, so later changes to the topic's lists
    /// do not appear here.
    /// </summary>
    public ObservableCollection<NumberedStep> QuickStartSteps { get; } = [];
    public ObservableCollection<string> ProTips { get; } = [];
    public ObservableCollection<RelatedTopicItem> RelatedTopics { get; } = [];
}

/// <summary>A numbered quick-start step.</summary>
public record NumberedStep(int Number, string Text);

/// <summary>A resolved related-topic link for display.</summary>
public record RelatedTopicItem(string Id, string Title, Symbol Icon);
