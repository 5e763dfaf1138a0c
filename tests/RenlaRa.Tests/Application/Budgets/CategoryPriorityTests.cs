/*
 * Checks CategoryPriorityService on names that start with "Home": only the exact name "Home" gets
 * priority 2, longer names take their own entries, and "Home Decor" is discretionary.
 */
using RenlaRa.Application.Budgets.Services;
using RenlaRa.Domain.Budgeting.ValueObjects;
using Xunit;

namespace RenlaRa.Tests.Application.Budgets;

public class CategoryPriorityTests
{
    [Fact]
    public void Only_a_category_named_Home_takes_the_housing_priority()
    {
        var service = new CategoryPriorityService();

        Assert.Equal(ExpensePriority.Essential(2, true), service.GetPriority("Home"));
        Assert.Equal(ExpensePriority.Essential(33, true), service.GetPriority("Home Insurance"));
        Assert.Equal(ExpensePriority.Essential(30, true), service.GetPriority("Pet Insurance"));
        Assert.Equal(ExpenseTier.Discretionary, service.GetTier("Home Decor"));
        Assert.Equal(ExpensePriority.Essential(13, true), service.GetPriority("Home Utilities"));
    }
}
