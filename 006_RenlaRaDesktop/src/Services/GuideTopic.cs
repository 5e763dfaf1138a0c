using FluentIcons.Common;
using Microsoft.Extensions.DependencyInjection;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Data model representing a help guide topic.
/// </summary>
public record GuideTopic
{
    /// <summary>
    /// Unique topic ID (kebab-case, e.g., "custom-fields", "date-status-messages").
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Display title (e.g., "Custom Fields", "Date Status Messages").
    /// </summary>
    public required string Title { get; init; }

    /// <summary>
    /// One-liner subtitle (1 sentence, ~100 chars).
    /// </summary>
    public required string Tagline { get; init; }

    /// <summary>
    /// What this feature does (1-2 paragraphs, ~200 words).
    /// </summary>
    public required string WhatItDoes { get; init; }

    /// <summary>
    /// Bulleted key capabilities (4-6 items).
    /// </summary>
    public required IReadOnlyList<string> KeyCapabilities { get; init; }

    /// <summary>
    /// Numbered steps for figuring it out (4-6 items).
    /// </summary>
    public required IReadOnlyList<string> QuickStartSteps { get; init; }

    /// <summary>
    /// Pro tips / gotchas / power-user workflows (3-5 items).
    /// </summary>
    public required IReadOnlyList<string> ProTips { get; init; }

    /// <summary>
    /// Related topic IDs for cross-linking (renders as clickable links).
    /// </summary>
    public required IReadOnlyList<string> RelatedTopicIds { get; init; }

    /// <summary>
    /// Sidebar icon for navigation.
    /// </summary>
    public required Symbol Icon { get; init; }

    /// <summary>
    /// Grouping key for sidebar display (e.g., "Organization", "Tools", "Input").
    /// </summary>
    public required string Category { get; init; }
}
