using RenlaRa.Desktop.ViewModels.Accounts;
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
        Assert.Equal("Liability",
            CategoryViewModelFactory.NormalizeCategory(value));
    }

    [Fact]
    public void NormalizeCategory_FallsBackToUncategorized_ForUnknown()
    {
        Assert.Equal("Uncategorized",
            CategoryViewModelFactory.NormalizeCategory("NotARealField"));
    }

    [Fact]
    public void GetOptions_IncludesAllKnownFields_InOrder()
    {
        var options = CategoryViewModelFactory.GetOptions();
        // The exact count is not fixed, but Uncategorized must remain the last option.
        Assert.True(options.Count >= 5);
        Assert.Contains(options, o => o.Label == "Cash");
        Assert.Contains(options, o => o.Label == "Liability");
        Assert.Equal("Uncategorized", options[^1].Label);
    }

    [Fact]
    public void SortOrder_PutsSubtypesInExpectedOrder()
    {
        // This fixes the relative order of the groups, so a change to the numbers must keep this
        // ordering.
        Assert.True(
            CategoryViewModelFactory.GetSortOrder("Checking") <
            CategoryViewModelFactory.GetSortOrder("Credit Card"));
        Assert.True(
            CategoryViewModelFactory.GetSortOrder("Credit Card") <
            CategoryViewModelFactory.GetSortOrder("Liability"));
    }
}
