/*
 * Ranks existing categories by how closely the last segment of their " > " path matches a
 * suggested name, preselects a strong match and a likely top-level parent, and lets the user
 * either accept a match or create a new category through the mediator. Choosing a match and
 * switching to create-new clear each other, so only one choice is active at a time. Accept fills
 * ResultCategoryId, ResultCategoryPath and IsAccepted before raising CloseRequested; Cancel raises
 * it with those left unset. Scoring steps down from exact and whole-word matches through substring
 * and token overlap to a Jaro-Winkler fallback.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categories.Queries.GetCategoryLookup;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for the Desktop Category Resolve dialog.
/// Shows closest filtered existing matches and allows creating a new category.
/// </summary>
public partial class CategoryResolveDialogViewModel : ObservableObject
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Category names are full paths joined by " &gt; "; an entry whose name has no separator is
    /// treated as top level.
    /// </summary>
    private readonly IReadOnlyList<CategoryLookupDto> _allCategories;

    /// <summary>
    /// The original suggested category name (used for instant search/filter).
    /// </summary>
    public string SuggestedName { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAccept))]
    private CategoryMatchItem? _selectedMatch;

    public ObservableCollection<CategoryMatchItem> ClosestMatches { get; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAccept))]
    [NotifyPropertyChangedFor(nameof(ShowParentPicker))]
    private bool _isCreatingNew;

    [ObservableProperty]
    private string _newCategoryName = string.Empty;

    [ObservableProperty]
    private string? _errorMessage;

    public ObservableCollection<CategoryLookupDto> ParentCategories { get; } = new();

    [ObservableProperty]
    private CategoryLookupDto? _selectedParentCategory;

    /// <summary>
    /// Gets the resulting category ID.
    /// </summary>
    public Guid? ResultCategoryId { get; private set; }

    /// <summary>
    /// Gets the resulting full category path.
    /// </summary>
    public string? ResultCategoryPath { get; private set; }

    /// <summary>
    /// Gets whether the dialog was accepted.
    /// </summary>
    public bool IsAccepted { get; private set; }

    /// <summary>
    /// Event raised when the dialog requests to close.
    /// </summary>
    public event EventHandler? CloseRequested;

    /// <summary>
    /// Gets whether Accept can be executed (either a valid match is selected or new name entered).
    /// </summary>
    public bool CanAccept => IsCreatingNew || SelectedMatch != null;

    /// <summary>
    /// Gets whether to show the parent category picker for the new category.
    /// </summary>
    public bool ShowParentPicker => IsCreatingNew;

    /// <summary>
    /// Initializes a new instance of the <see cref="CategoryResolveDialogViewModel"/> class.
    /// </summary>
    public CategoryResolveDialogViewModel(
        IMediator mediator,
        string suggestedName,
        IReadOnlyList<CategoryLookupDto> allCategories)
    {
        _mediator = mediator;
        _allCategories = allCategories;
        SuggestedName = suggestedName;
        NewCategoryName = suggestedName;

        // Matches are filled before parents; selecting the best match here fires
        // OnSelectedMatchChanged, which leaves IsCreatingNew false.
        PopulateClosestMatches();
        PopulateParentCategories();
    }

    /// <summary>
    /// Paired with OnIsCreatingNewChanged; each handler acts only on a non-null or true value, so
    /// clearing the other side does not bounce back.
    /// </summary>
    partial void OnSelectedMatchChanged(CategoryMatchItem? value)
    {
        if (value != null)
        {
            IsCreatingNew = false;
        }
    }

    partial void OnIsCreatingNewChanged(bool value)
    {
        if (value)
        {
            SelectedMatch = null;
        }
    }

    private void PopulateClosestMatches()
    {
        // Only the leaf is scored, and only scores above 0.6 are kept, best first, at most seven.
        // For example, "Food > Groceries" against "groceries" compares "groceries" to itself,
        // scores 1.0 and shows as 100%.
        var matches = _allCategories
            .Select(c =>
            {
                // Compare against leaf segment only, not the full composite path
                var leafSegment = c.Name.Contains(" > ") ? c.Name.Split(" > ").Last() : c.Name;
                var score = ComputeCategoryScore(leafSegment, SuggestedName);
                return new { Category = c, Score = score };
            })
            .Where(x => x.Score > 0.6)
            .OrderByDescending(x => x.Score)
            .Take(7)
            .ToList();

        foreach (var m in matches)
        {
            var shortName = m.Category.Name.Contains(" > ")
                ? m.Category.Name.Split(" > ").Last()
                : m.Category.Name;

            ClosestMatches.Add(new CategoryMatchItem(
                m.Category.Id,
                shortName,
                m.Category.Name,
                (int)Math.Round(m.Score * 100)));
        }

        // Matches between 60% and 69% are listed but not preselected, so the user must pick them.
        if (ClosestMatches.Count > 0 && ClosestMatches[0].MatchPercent >= 70)
        {
            SelectedMatch = ClosestMatches[0];
        }
    }

    private void PopulateParentCategories()
    {
        var topLevels = _allCategories
            .Where(c => !c.Name.Contains(" > "))
            .OrderBy(c => c.Name)
            .ToList();

        foreach (var c in topLevels)
        {
            ParentCategories.Add(c);
        }

        if (ParentCategories.Count > 0)
        {
            // Top-level names have no separator, so the whole name is scored; if no parent scores
            // above 0.6 none is preselected and a new category is created without a parent.
            var bestTopLevel = ParentCategories
                .Select(p => new { Parent = p, Score = ComputeCategoryScore(p.Name, SuggestedName) })
                .OrderByDescending(x => x.Score)
                .FirstOrDefault();

            if (bestTopLevel != null && bestTopLevel.Score > 0.6)
            {
                SelectedParentCategory = bestTopLevel.Parent;
            }
        }
    }

    [RelayCommand]
    private void SelectMatch(CategoryMatchItem? item)
    {
        if (item != null)
        {
            SelectedMatch = item;
        }
    }

    [RelayCommand]
    private async Task AcceptAsync()
    {
        try
        {
            if (IsCreatingNew)
            {
                // A blank entry falls back to SuggestedName; new categories are always created as
                // Expense with UsageType Either.
                var name = string.IsNullOrWhiteSpace(NewCategoryName) ? SuggestedName : NewCategoryName.Trim();
                
                var createCmd = new CreateCategoryCommand(new CreateCategoryRequest
                {
                    Name = name,
                    ParentId = SelectedParentCategory?.Id,
                    Type = CategoryType.Expense,
                    UsageType = CategoryUsageType.Either
                });

                // Directly create category using IMediator
                var newId = await _mediator.Send(createCmd);
                // The value returned by Send is taken as the new category's id.
                ResultCategoryId = newId;

                // The path is built locally in the same "Parent > Child" form used by the lookup
                // names.
                ResultCategoryPath = SelectedParentCategory != null
                    ? $"{SelectedParentCategory.Name} > {name}"
                    : name;
            }
            else if (SelectedMatch != null)
            {
                ResultCategoryId = SelectedMatch.CategoryId;
                ResultCategoryPath = SelectedMatch.FullPath;
            }
            else
            {
                // Nothing chosen: the dialog stays open and IsAccepted stays false.
                return;
            }

            IsAccepted = true;
            // IsAccepted and the results are set before the event so a close handler can read
            // them.
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            // Keep the dialog open with the entry intact and expose the error for display
            ErrorMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Closes without touching IsAccepted or the results, so they stay false and null.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Computes a category match score (0.0 - 1.0) combining multiple strongly 
    /// substring-aware and token-aware algorithms to ensure perfect/related 
    /// matches floats to the top of the dropdown.
    /// </summary>
    public static double ComputeCategoryScore(string? categoryName, string? searchTerm)
    {
        // Tiers are checked in order and the first that applies returns, which keeps their score
        // ranges ordered: 1.0, 0.95, 0.90, at least 0.8, at least 0.75, 0.70–0.95 for token
        // overlap, then at most 0.9 from the fuzzy fallback.
        if (string.IsNullOrEmpty(categoryName) || string.IsNullOrEmpty(searchTerm)) return 0.0;

        var nameLower = categoryName.ToLowerInvariant().Trim();
        var searchLower = searchTerm.ToLowerInvariant().Trim();

        if (nameLower == searchLower) return 1.0;

        // For example, name "coffee shop" with search "coffee" gives 0.95; the reverse pair gives
        // 0.90 on the next line.
        if (ContainsWholeWord(nameLower, searchLower)) return 0.95;
        if (ContainsWholeWord(searchLower, nameLower)) return 0.90;

        // A substring that is not a whole word: "supermarkets" against "market" gives 6/12 × 0.95
        // = 0.475, so the 0.8 floor applies.
        if (nameLower.Contains(searchLower))
        {
            var ratio = (double)searchLower.Length / nameLower.Length;
            return Math.Max(0.8, ratio * 0.95);
        }

        if (searchLower.Contains(nameLower))
        {
            var ratio = (double)nameLower.Length / searchLower.Length;
            return Math.Max(0.75, ratio * 0.90);
        }

        // Tokens come from splitting on spaces and " > & : - / +" and dropping one-letter pieces.
        // "home & garden" against "garden tools" shares one of two tokens, giving 0.70 + 0.5 ×
        // 0.25 = 0.825.
        var nameTokens = TokenizeForMatching(nameLower);
        var searchTokens = TokenizeForMatching(searchLower);

        if (nameTokens.Count > 0 && searchTokens.Count > 0)
        {
            var overlappingTokens = nameTokens.Intersect(searchTokens, StringComparer.OrdinalIgnoreCase).Count();
            if (overlappingTokens > 0)
            {
                var ratio = (double)overlappingTokens / Math.Max(nameTokens.Count, searchTokens.Count);
                return 0.70 + (ratio * 0.25);
            }
        }

        // For "groceries" against "grocery", six characters match with no transpositions, Jaro ≈
        // 0.841, the four-letter prefix lifts it to ≈ 0.905, and the result is ≈ 0.814.
        var fzScore = ComputeJaroWinklerSimilarity(nameLower, searchLower);
        return fzScore >= 0.88 ? fzScore * 0.90 : 0.0;
    }

    private static bool ContainsWholeWord(string text, string word)
    {
        // The term is escaped so characters like "+" or "." are matched literally rather than as
        // regex syntax.
        var pattern = $@"\b{Regex.Escape(word)}\b";
        return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase);
    }

    private static List<string> TokenizeForMatching(string text)
    {
        var parts = Regex.Split(text, @"[\s>&:\-/+]+");
        return parts.Where(t => !string.IsNullOrWhiteSpace(t) && t.Length > 1).ToList();
    }

    public static double ComputeJaroWinklerSimilarity(string? s1, string? s2)
    {
        if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2)) return 0.0;
        // Lowercased and trimmed again here because this method is public and may be called
        // without ComputeCategoryScore.
        s1 = s1.ToLowerInvariant().Trim();
        s2 = s2.ToLowerInvariant().Trim();
        if (s1 == s2) return 1.0;

        double jaro = ComputeJaro(s1, s2);
        int prefixLen = 0;
        int maxPrefix = Math.Min(4, Math.Min(s1.Length, s2.Length));
        // The shared prefix counts at most four characters, each adding 10% of the gap between the
        // Jaro score and 1.
        for (int i = 0; i < maxPrefix; i++) { if (s1[i] == s2[i]) prefixLen++; else break; }
        return jaro + (prefixLen * 0.1 * (1.0 - jaro));
    }

    private static double ComputeJaro(string s1, string s2)
    {
        if (s1.Length == 0 && s2.Length == 0) return 1.0;
        // Characters match only within half the longer length minus one of each other; for lengths
        // 9 and 7 that window is 3.
        int matchDistance = Math.Max(s1.Length, s2.Length) / 2 - 1;
        if (matchDistance < 0) matchDistance = 0;

        bool[] s1Matched = new bool[s1.Length], s2Matched = new bool[s2.Length];
        int matches = 0, transpositions = 0;

        for (int i = 0; i < s1.Length; i++)
        {
            int start = Math.Max(0, i - matchDistance);
            int end = Math.Min(i + matchDistance + 1, s2.Length);
            // Each character of s2 is matched at most once, to the first unmatched equal character
            // in the window.
            for (int j = start; j < end; j++) { if (!s2Matched[j] && s1[i] == s2[j]) { s1Matched[i] = true; s2Matched[j] = true; matches++; break; } }
        }

        // Returning here also keeps the last term from dividing by zero.
        if (matches == 0) return 0.0;
        int k = 0;
        // Matched characters of both strings are walked in order; both arrays hold the same number
        // of matches, so k stays in range, and each mismatched pair counts once and is halved
        // below.
        for (int i = 0; i < s1.Length; i++) { if (!s1Matched[i]) continue; while (!s2Matched[k]) k++; if (s1[i] != s2[k]) transpositions++; k++; }
        double d = matches;
        // Average of the share of s1 matched, the share of s2 matched, and the share of matches in
        // the same order.
        return (d / s1.Length + d / s2.Length + (d - transpositions / 2.0) / d) / 3.0;
    }
}
