/*
 * Runs a popup for editing a transaction's tags. Open loads the current tags into SelectedTags,
 * fills AvailableTags with the suggestions not already chosen, and syncs the fixed quick-tag
 * toggles. Tag and quick-tag child items call back into the parent through RemoveTag and
 * ToggleQuickTag, so all three collections are kept in step in one place. Saving is a two-step
 * check: if text is still in the input, Save first shows a warning, and the user then picks
 * AddPendingTagAndSave or SaveWithoutPendingTag. Each path ends in CommitSave. FormatTags and
 * ParseTags convert between a tag list and a colon-joined string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Common;

/// <summary>
/// ViewModel for the tags editor popup.
/// </summary>
public partial class TagsEditorViewModel : ObservableObject
{
    /// <summary>
    /// All three callbacks are optional. _onDeleteTag reports whether the deletion succeeded, and
    /// the collections change only when it returns true.
    /// </summary>
    private readonly Action<List<string>>? _onSave;
    private readonly Action? _onCancel;
    private readonly Func<string, Task<bool>>? _onDeleteTag;

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private string _transactionDescription = string.Empty;

    /// <summary>
    /// Each change also clears the unsaved-tag warning through OnNewTagTextChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(UnaddedTagMessage))]
    private string _newTagText = string.Empty;

    [ObservableProperty]
    private bool _showUnaddedTagWarning;

    public ObservableCollection<TagItemViewModel> SelectedTags { get; } = new();
    public ObservableCollection<string> AvailableTags { get; } = new();
    public ObservableCollection<QuickTagViewModel> QuickTags { get; } = new();

    public TagsEditorViewModel(
        Action<List<string>>? onSave = null, 
        Action? onCancel = null,
        Func<string, Task<bool>>? onDeleteTag = null)
    {
        _onSave = onSave;
        _onCancel = onCancel;
        _onDeleteTag = onDeleteTag;
        
        // Initialize quick tags with default values
        InitializeQuickTags();
    }

    /// <summary>
    /// Lets the view show delete buttons only when a delete callback was supplied.
    /// </summary>
    public bool CanDeleteTags => _onDeleteTag is not null;

    /// <summary>
    /// The quick-tag set is fixed at construction; later calls to Open only update the IsSelected
    /// state of each entry.
    /// </summary>
    private void InitializeQuickTags()
    {
        QuickTags.Add(new QuickTagViewModel("Personal", this));
        QuickTags.Add(new QuickTagViewModel("Business", this));
        QuickTags.Add(new QuickTagViewModel("Tax-Deductible", this));
        QuickTags.Add(new QuickTagViewModel("Reimbursable", this));
        QuickTags.Add(new QuickTagViewModel("Recurring", this));
        QuickTags.Add(new QuickTagViewModel("Mom", this));
        QuickTags.Add(new QuickTagViewModel("Dad", this));
        QuickTags.Add(new QuickTagViewModel("Joint", this));
    }

    /// <summary>
    /// existingTags is enumerated once for SelectedTags and again inside the loop for each
    /// available tag, so a lazily computed sequence is re-evaluated each time.
    /// </summary>
    public void Open(string description, IEnumerable<string> existingTags, IEnumerable<string> availableTags)
    {
        TransactionDescription = description;
        
        SelectedTags.Clear();
        foreach (var tag in existingTags)
        {
            SelectedTags.Add(new TagItemViewModel(tag, this));
        }

        AvailableTags.Clear();
        foreach (var tag in availableTags)
        {
            // This check is case-sensitive, so a suggestion that differs from an existing tag only
            // in case stays in AvailableTags.
            if (!existingTags.Contains(tag))
                AvailableTags.Add(tag);
        }
        
        // Update quick tags selection state
        foreach (var quickTag in QuickTags)
        {
            // Matching is by exact name, unlike the case-insensitive duplicate checks in AddTag
            // and AddSuggestion.
            quickTag.IsSelected = SelectedTags.Any(t => t.Name == quickTag.Name);
        }
        
        NewTagText = string.Empty;
        IsVisible = true;
    }

    [RelayCommand]
    private void AddTag()
    {
        if (string.IsNullOrWhiteSpace(NewTagText))
            return;

        var tagName = NewTagText.Trim();
        // A case-insensitive duplicate is dropped without a message, and the text stays in the
        // input box because the method returns before clearing it.
        if (SelectedTags.Any(t => t.Name.Equals(tagName, StringComparison.OrdinalIgnoreCase)))
            return;

        SelectedTags.Add(new TagItemViewModel(tagName, this));
        NewTagText = string.Empty;
    }

    [RelayCommand]
    private void AddSuggestion(string tag)
    {
        // Duplicates are detected case-insensitively, but the later Remove from AvailableTags
        // needs an exact match.
        if (SelectedTags.Any(t => t.Name.Equals(tag, StringComparison.OrdinalIgnoreCase)))
            return;

        SelectedTags.Add(new TagItemViewModel(tag, this));
        AvailableTags.Remove(tag);
    }

    [RelayCommand]
    private async Task DeleteAvailableTag(string tag)
    {
        if (string.IsNullOrWhiteSpace(tag))
        {
            return;
        }

        // With no callback this evaluates to false, so the method returns with nothing changed.
        var deleted = _onDeleteTag is not null && await _onDeleteTag(tag);
        if (!deleted)
        {
            return;
        }

        AvailableTags.Remove(tag);

        // Also drops the tag from the current selection, matching without regard to case.
        var selectedTag = SelectedTags.FirstOrDefault(t => t.Name.Equals(tag, StringComparison.OrdinalIgnoreCase));
        if (selectedTag is not null)
        {
            SelectedTags.Remove(selectedTag);
        }

        var quickTag = QuickTags.FirstOrDefault(t => t.Name.Equals(tag, StringComparison.OrdinalIgnoreCase));
        if (quickTag is not null)
        {
            quickTag.IsSelected = false;
        }
    }

    /// <summary>
    /// Puts the name back into AvailableTags so it can be picked again as a suggestion.
    /// </summary>
    public void RemoveTag(TagItemViewModel tag)
    {
        SelectedTags.Remove(tag);
        if (!AvailableTags.Contains(tag.Name))
            AvailableTags.Add(tag.Name);
        
        // Update quick tag selection state
        var quickTag = QuickTags.FirstOrDefault(t => t.Name == tag.Name);
        if (quickTag is not null)
        {
            quickTag.IsSelected = false;
        }
    }
    
    /// <summary>
    /// The action depends on the quick tag's current IsSelected: a selected tag is removed from
    /// SelectedTags, an unselected one is added. Both lookups compare names exactly.
    /// </summary>
    public void ToggleQuickTag(QuickTagViewModel quickTag)
    {
        if (quickTag.IsSelected)
        {
            // Remove from selected tags
            var tagToRemove = SelectedTags.FirstOrDefault(t => t.Name == quickTag.Name);
            if (tagToRemove is not null)
            {
                SelectedTags.Remove(tagToRemove);
            }
            quickTag.IsSelected = false;
        }
        else
        {
            // Add to selected tags if not already there
            if (!SelectedTags.Any(t => t.Name == quickTag.Name))
            {
                SelectedTags.Add(new TagItemViewModel(quickTag.Name, this));
            }
            quickTag.IsSelected = true;
        }
    }

    [RelayCommand]
    private void Save()
    {
        // Save with pending text only shows the warning the first time. A second Save while the
        // warning is still shown falls through to CommitSave, and the typed text is not included.
        if (!string.IsNullOrWhiteSpace(NewTagText) && !ShowUnaddedTagWarning)
        {
            ShowUnaddedTagWarning = true;
            return;
        }

        CommitSave();
    }

    [RelayCommand]
    private void AddPendingTagAndSave()
    {
        // If the pending text duplicates a selected tag, AddTag skips it and the save still goes
        // ahead. When AddTag does add it, clearing NewTagText already hides the warning through
        // OnNewTagTextChanged.
        AddTag();
        ShowUnaddedTagWarning = false;
        CommitSave();
    }

    [RelayCommand]
    private void SaveWithoutPendingTag()
    {
        NewTagText = string.Empty;
        ShowUnaddedTagWarning = false;
        CommitSave();
    }

    private void CommitSave()
    {
        // Names are passed in SelectedTags order as a new list.
        var tags = SelectedTags.Select(t => t.Name).ToList();
        _onSave?.Invoke(tags);
        IsVisible = false;
    }

    [RelayCommand]
    private void Cancel()
    {
        // Edits are not rolled back. The collections keep them until the next Open resets them.
        IsVisible = false;
        _onCancel?.Invoke();
    }

    /// <summary>
    /// Formats tags for display in the grid (colon-separated).
    /// </summary>
    public static string FormatTags(IEnumerable<string> tags)
    {
        // Names are not escaped. A tag that contains ':' comes back as several tags from
        // ParseTags; for example, ["a","b:c"] becomes "a:b:c", which parses as three tags.
        return string.Join(":", tags);
    }

    /// <summary>
    /// Parses colon-separated tags into a list.
    /// </summary>
    public static List<string> ParseTags(string? tagsText)
    {
        if (string.IsNullOrWhiteSpace(tagsText))
            return new List<string>();
        
        // Entries are trimmed and empty entries are dropped, so " a ::b" gives ["a","b"].
        return tagsText
            .Split(':', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();
    }

    /// <summary>
    /// Any edit hides the warning, so the next Save checks the new text again.
    /// </summary>
    partial void OnNewTagTextChanged(string value)
    {
        if (ShowUnaddedTagWarning)
        {
            ShowUnaddedTagWarning = false;
        }
    }

    /// <summary>
    /// Uses the current text, trimmed, when the binding reads it.
    /// </summary>
    public string UnaddedTagMessage => $"You typed \"{NewTagText.Trim()}\" but haven't added it yet.";
}

/// <summary>
/// ViewModel for a single tag item.
/// </summary>
public partial class TagItemViewModel : ObservableObject
{
    /// <summary>
    /// Back-reference to the editor that owns the collections this item belongs to.
    /// </summary>
    private readonly TagsEditorViewModel _parent;

    public string Name { get; }

    public TagItemViewModel(string name, TagsEditorViewModel parent)
    {
        Name = name;
        _parent = parent;
    }

    /// <summary>
    /// Delegates to the parent so that AvailableTags and the quick-tag state are updated along with
    /// SelectedTags.
    /// </summary>
    [RelayCommand]
    private void Remove()
    {
        _parent.RemoveTag(this);
    }
}

/// <summary>
/// ViewModel for a quick tag item with toggle state.
/// </summary>
public partial class QuickTagViewModel : ObservableObject
{
    /// <summary>
    /// Back-reference used to route toggles to the editor.
    /// </summary>
    private readonly TagsEditorViewModel _parent;

    public string Name { get; }

    [ObservableProperty]
    private bool _isSelected;

    public QuickTagViewModel(string name, TagsEditorViewModel parent)
    {
        Name = name;
        _parent = parent;
    }

    /// <summary>
    /// The parent changes IsSelected, so this item never changes its own state directly.
    /// </summary>
    [RelayCommand]
    private void Toggle()
    {
        _parent.ToggleQuickTag(this);
    }
}
