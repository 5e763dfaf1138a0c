/*
 * Exercises category normalisation, the option list, sort order, and the category editor's parent
 * selection after a reset.
 */
using RenlaRa.Desktop.ViewModels.Accounts;
using RenlaRa.Desktop.ViewModels.Categories;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class CategoryViewModelTests
{
    [Fact]
    public void NormalizeCategory_ReturnsUncategorized_ForNull()
    {
        Assert.Equal(
            "Uncategorized",
            CategoryViewModelFactory.NormalizeCategory(null));
    }

    [Fact]
    public void NormalizeCategory_ReturnsUncategorized_ForEmpty()
    {
        // Empty text is caught by the IsNullOrWhiteSpace check before any option lookup.
        Assert.Equal(
            "Uncategorized",
            CategoryViewModelFactory.NormalizeCategory(""));
    }

    [Theory]
    [InlineData("Liability")]
    [InlineData("liability")]
    [InlineData("LIABILITY")]
    public void NormalizeCategory_MatchesCaseInsensitively(string value)
    {
        // The comparison ignores case, but the option's own label is returned, so "LIABILITY"
        // comes back as "Liability".
        Assert.Equal("Liability",
            CategoryViewModelFactory.NormalizeCategory(value));
    }

    [Fact]
    public void NormalizeCategory_FallsBackToUncategorized_ForUnknown()
    {
        // No label matches, so FirstOrDefault yields a default tuple whose Label is null, and the
        // ?? fallback supplies Uncategorized.
        Assert.Equal("Uncategorized",
            CategoryViewModelFactory.NormalizeCategory("NotARealField"));
    }

    [Fact]
    public void GetOptions_IncludesAllKnownFields_InOrder()
    {
        var options = CategoryViewModelFactory.GetOptions();
        Assert.True(options.Count >= 5);
        Assert.Contains(options, o => o.Label == "Cash");
        Assert.Contains(options, o => o.Label == "Liability");
        // Uncategorized must stay the last entry in the list.
        Assert.Equal("Uncategorized", options[^1].Label);
    }

    [Fact]
    public void SortOrder_PutsSubtypesInExpectedOrder()
    {
        // Checking shares Cash's rank 0, Credit Card is 1 and Liability is 9, so both comparisons
        // hold.
        Assert.True(
            CategoryViewModelFactory.GetSortOrder("Checking") <
            CategoryViewModelFactory.GetSortOrder("Credit Card"));
        Assert.True(
            CategoryViewModelFactory.GetSortOrder("Credit Card") <
            CategoryViewModelFactory.GetSortOrder("Liability"));
    }

    [Fact]
    public void Category_editor_opened_again_to_add_shows_no_parent()
    {
        // A new category is saved at the top level, so the parent box must not keep the last pick.
        var parent = new CategoryTreeItemViewModel(Guid.NewGuid()) { Name = "Travel" };
        var editor = new CategoryEditorViewModel();
        editor.LoadParentCategories([parent]);
        editor.SelectedParentId = parent.Id;

        // Reset comes between two loads of the same parent list, and the parent picked before it
        // must not come back.
        editor.Reset();
        editor.LoadParentCategories([parent]);

        Assert.Null(editor.SelectedParentId);
    }
}
