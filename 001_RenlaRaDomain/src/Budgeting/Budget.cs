using RenlaRa.Domain.Budgeting.Events;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Budgeting;

/// <summary>
/// Budget aggregate root representing a financial budget with category allocations.
/// </summary>
public class Budget : AggregateRoot<BudgetId>
{
    /// <summary>
    /// Gets the name of the budget.
    /// </summary>
    public string Name { get; private set; } = null!;

    /// <summary>
    /// Gets the year this budget applies to.
    /// </summary>
    public int Year { get; private set; }

    /// <summary>
    /// Gets the budget description.
    /// </summary>
    public string? Description { get; private set; }

    /// <summary>
    /// Gets whether the budget is currently active.
    /// </summary>
    public bool IsActive { get; private set; } = true;

    /// <summary>
    /// Gets the currency code for this budget.
    /// </summary>
    public string CurrencyCode { get; private set; } = "USD";

    private readonly List<BudgetCategory> _categories = [];

    /// <summary>
    /// Gets the budget categories.
    /// </summary>
    public IReadOnlyList<BudgetCategory> Categories => _categories.AsReadOnly();

    /// <summary>
    /// Gets the number of budget categories.
    /// </summary>
    public int CategoryCount => _categories.Count;

    private Budget() { }

    private Budget(
        BudgetId id,
        string name,
        int year,
        string currencyCode) : base(id)
    {
        Guard.NotNullOrWhiteSpace(name);
        // Both bounds are inclusive.
        Guard.Require(year >= 1900 && year <= 2100, "Year must be between 1900 and 2100.");

        Name = name;
        Year = year;
        CurrencyCode = currencyCode;

        // The event is raised only here, so the private parameterless constructor used for
        // rehydration never emits it.
        AddDomainEvent(new BudgetCreatedEvent(Id, Name, Year));
    }

    /// <summary>
    /// Creates a new budget.
    /// </summary>
    public static Budget Create(string name, int year, string currencyCode = "USD")
    {
        return new Budget(BudgetId.New(), name, year, currencyCode);
    }

    /// <summary>
    /// Creates a budget for the current year.
    /// </summary>
    public static Budget CreateForCurrentYear(string name, string currencyCode = "USD")
    {
        return Create(name, DateTime.Today.Year, currencyCode);
    }

    /// <summary>
    /// Renames the budget.
    /// </summary>
    public void Rename(string name)
    {
        Guard.NotNullOrWhiteSpace(name);

        // An unchanged name returns before the version bump, so no BudgetRenamedEvent is raised.
        if (Name == name)
            return;

        var previousName = Name;
        Name = name;
        IncrementVersion();

        AddDomainEvent(new BudgetRenamedEvent(Id, previousName, name));
    }

    /// <summary>
    /// Updates the budget description.
    /// </summary>
    public void SetDescription(string? description)
    {
        if (Description == description)
            return;

        Description = description;
        IncrementVersion();
    }

    /// <summary>
    /// Activates the budget.
    /// </summary>
    public void Activate()
    {
        if (IsActive)
            return;

        IsActive = true;
        IncrementVersion();

        AddDomainEvent(new BudgetActivatedEvent(Id));
    }

    /// <summary>
    /// Deactivates the budget.
    /// </summary>
    public void Deactivate()
    {
        if (!IsActive)
            return;

        IsActive = false;
        IncrementVersion();

        AddDomainEvent(new BudgetDeactivatedEvent(Id));
    }

    /// <summary>
    /// Adds a category to the budget.
    /// </summary>
    public BudgetCategory AddCategory(Guid categoryId, string categoryName, decimal amount)
    {
        // The same referenced category can appear only once, because lookups by category ID return
        // the first match.
        Guard.Require(!HasCategory(categoryId), $"Category {categoryName} is already in this budget.");

        var budgetCategory = BudgetCategory.Create(Id, categoryId, categoryName, amount, CurrencyCode);
        _categories.Add(budgetCategory);
        IncrementVersion();

        AddDomainEvent(new BudgetCategoryAddedEvent(Id, budgetCategory.Id, categoryId, categoryName, amount));

        return budgetCategory;
    }

    /// <summary>
    /// Removes a category from the budget.
    /// </summary>
    public bool RemoveCategory(Guid categoryId)
    {
        var category = _categories.FirstOrDefault(c => c.CategoryId == categoryId);
        if (category is null)
            return false;

        _categories.Remove(category);
        IncrementVersion();

        AddDomainEvent(new BudgetCategoryRemovedEvent(Id, category.Id, categoryId));

        return true;
    }

    /// <summary>
    /// Gets a category by its category ID.
    /// </summary>
    public BudgetCategory? GetCategory(Guid categoryId)
    {
        return _categories.FirstOrDefault(c => c.CategoryId == categoryId);
    }

    /// <summary>
    /// Gets a budget category by its ID.
    /// </summary>
    public BudgetCategory? GetCategoryById(BudgetCategoryId budgetCategoryId)
    {
        return _categories.FirstOrDefault(c => c.Id == budgetCategoryId);
    }

    /// <summary>
    /// Checks if a category exists in the budget.
    /// </summary>
    public bool HasCategory(Guid categoryId)
    {
        return _categories.Any(c => c.CategoryId == categoryId);
    }

    /// <summary>
    /// Updates the allocated amount for a category.
    /// </summary>
    public bool UpdateCategoryAmount(Guid categoryId, decimal amount)
    {
        var category = GetCategory(categoryId);
        if (category is null)
            return false;

        var previousAmount = category.Amount;
        // SetAmount rejects negative values before anything changes, so no version bump or event
        // follows a failed call.
        category.SetAmount(amount);

        // If the amount is unchanged, the method still returns true but records nothing.
        if (previousAmount != amount)
        {
            IncrementVersion();
            AddDomainEvent(new BudgetCategoryAmountChangedEvent(
                Id, category.Id, categoryId, previousAmount, amount));
        }

        return true;
    }

    /// <summary>
    /// Sets a monthly amount for a category.
    /// </summary>
    public bool SetCategoryMonthlyAmount(Guid categoryId, int month, decimal amount)
    {
        var category = GetCategory(categoryId);
        if (category is null)
            return false;

        // Month and amount are checked inside the category; the version is bumped even when the
        // stored value was already the same.
        category.SetMonthlyAmount(month, amount);
        IncrementVersion();

        return true;
    }

    /// <summary>
    /// Sets all monthly amounts for a category.
    /// </summary>
    public bool SetCategoryMonthlyAmounts(Guid categoryId, Dictionary<int, decimal> monthlyAmounts)
    {
        var category = GetCategory(categoryId);
        if (category is null)
            return false;

        // A null or empty map clears the per-month amounts, so every month falls back to the
        // default Amount.
        category.SetMonthlyAmounts(monthlyAmounts);
        IncrementVersion();

        return true;
    }

    /// <summary>
    /// Clears variable monthly amounts for a category.
    /// </summary>
    public bool ClearCategoryMonthlyAmounts(Guid categoryId)
    {
        var category = GetCategory(categoryId);
        if (category is null)
            return false;

        category.ClearMonthlyAmounts();
        IncrementVersion();

        return true;
    }

    /// <summary>
    /// Enables rollover for a category.
    /// </summary>
    public bool EnableCategoryRollover(Guid categoryId)
    {
        var category = GetCategory(categoryId);
        if (category is null)
            return false;

        // Calling this on an already enabled category returns true without an event or a version
        // bump.
        if (!category.AllowRollover)
        {
            category.EnableRollover();
            IncrementVersion();

            AddDomainEvent(new BudgetCategoryRolloverChangedEvent(
                Id, category.Id, categoryId, true));
        }

        return true;
    }

    /// <summary>
    /// Disables rollover for a category.
    /// </summary>
    public bool DisableCategoryRollover(Guid categoryId, bool clearBalance = false)
    {
        var category = GetCategory(categoryId);
        if (category is null)
            return false;

        if (category.AllowRollover)
        {
            // When clearBalance is false the accumulated balance is kept, although
            // GetEffectiveBudget ignores it while rollover is off.
            category.DisableRollover(clearBalance);
            IncrementVersion();

            AddDomainEvent(new BudgetCategoryRolloverChangedEvent(
                Id, category.Id, categoryId, false));
        }

        return true;
    }

    /// <summary>
    /// Sets the rollover amount for a category.
    /// </summary>
    public bool AdjustCategoryRollover(Guid categoryId, decimal amount)
    {
        var category = GetCategory(categoryId);
        if (category is null)
            return false;

        var previousRollover = category.RolloverAmount;
        // The value is checked to be non-negative before any change. It can be set even when
        // rollover is disabled, but it then adds nothing to the effective budget.
        category.SetRolloverAmount(amount);

        if (previousRollover != amount)
        {
            IncrementVersion();
            AddDomainEvent(new BudgetCategoryRolloverAdjustedEvent(
                Id, category.Id, categoryId, previousRollover, amount));
        }

        return true;
    }

    /// <summary>
    /// Processes end of month - updates rollover amounts for categories with rollover enabled.
    /// </summary>
    public void ProcessEndOfMonthRollover(int month, Func<Guid, decimal> getSpentAmount)
    {
        // Only categories with rollover enabled are visited; the others never accumulate a
        // balance.
        foreach (var category in _categories.Where(c => c.AllowRollover))
        {
            // Budgeted uses the month's own amount when one is set, otherwise the default Amount.
            // For example, a default of 500 with month 3 set to 650 gives 650 for month 3.
            var budgeted = category.GetAmountForMonth(month);
            // The callback is called once per rollover category, keyed by the referenced category
            // ID rather than the BudgetCategoryId.
            var spent = getSpentAmount(category.CategoryId);
            // The current rollover balance is left out, so only this month's allocation counts.
            // For example, 500 budgeted and 420 spent adds 80, whatever had already rolled over.
            var unspent = budgeted - spent;

            // Overspending never reduces the balance here; a zero or negative result is ignored.
            if (unspent > 0)
            {
                category.AddToRollover(unspent);
            }
        }

        // The version is bumped even when no category changed, so every call counts as a
        // modification. No domain event is raised for these rollover additions.
        IncrementVersion();
    }

    /// <summary>
    /// Sets alert threshold for a category.
    /// </summary>
    public bool SetCategoryAlertThreshold(Guid categoryId, decimal? threshold)
    {
        var category = GetCategory(categoryId);
        if (category is null)
            return false;

        category.SetAlertThreshold(threshold);
        IncrementVersion();

        return true;
    }

    /// <summary>
    /// Sets alert on exceed for a category.
    /// </summary>
    public bool SetCategoryAlertOnExceed(Guid categoryId, bool alertOnExceed)
    {
        var category = GetCategory(categoryId);
        if (category is null)
            return false;

        category.SetAlertOnExceed(alertOnExceed);
        IncrementVersion();

        return true;
    }

    /// <summary>
    /// Gets total budget amount for a specific month.
    /// </summary>
    public decimal GetTotalBudgetForMonth(int month)
    {
        return _categories.Sum(c => c.GetAmountForMonth(month));
    }

    /// <summary>
    /// Gets total effective budget for a specific month (including rollover).
    /// </summary>
    public decimal GetTotalEffectiveBudgetForMonth(int month)
    {
        // Rollover balances count only for categories that have rollover enabled.
        return _categories.Sum(c => c.GetEffectiveBudget(month));
    }

    /// <summary>
    /// Gets total annual budget.
    /// </summary>
    public decimal GetTotalAnnualBudget()
    {
        return _categories.Sum(c => c.GetAnnualTotal());
    }

    /// <summary>
    /// Gets categories with alert configurations.
    /// </summary>
    public IReadOnlyList<BudgetCategory> GetCategoriesWithAlerts()
    {
        return _categories.Where(c => c.AlertThreshold.HasValue || c.AlertOnExceed).ToList();
    }

    /// <summary>
    /// Gets categories with rollover enabled.
    /// </summary>
    public IReadOnlyList<BudgetCategory> GetCategoriesWithRollover()
    {
        return _categories.Where(c => c.AllowRollover).ToList();
    }

    /// <summary>
    /// Creates a copy of this budget for a different year.
    /// </summary>
    public Budget CopyToYear(int targetYear, bool copyRollover = false)
    {
        // Create validates the target year and records a BudgetCreatedEvent on the copy. For
        // example, "Household" copied to 2026 becomes "Household (2026)".
        var newBudget = Create(
            $"{Name} ({targetYear})",
            targetYear,
            CurrencyCode);

        // The description is assigned directly so the copy's version and events are not touched by
        // it.
        newBudget.Description = Description;

        foreach (var category in _categories)
        {
            // AddCategory raises a BudgetCategoryAddedEvent on the new budget for each category
            // copied.
            var newCategory = newBudget.AddCategory(
                category.CategoryId,
                category.CategoryName,
                category.Amount);

            // Copy monthly amounts
            if (category.HasVariableMonthlyAmounts && category.MonthlyAmounts != null)
            {
                // A fresh dictionary is passed so the two budgets never share monthly data;
                // SetMonthlyAmounts copies again and checks each month.
                newCategory.SetMonthlyAmounts(new Dictionary<int, decimal>(category.MonthlyAmounts));
            }

            // Copy rollover settings
            if (category.AllowRollover)
            {
                // Later settings are applied to the category directly, so they raise no rollover,
                // amount or alert events on the new budget.
                newCategory.EnableRollover();
                // Without copyRollover the new category keeps rollover enabled but starts from a
                // zero balance.
                if (copyRollover)
                {
                    newCategory.SetRolloverAmount(category.RolloverAmount);
                }
            }

            // Copy alert settings
            if (category.AlertThreshold.HasValue)
            {
                newCategory.SetAlertThreshold(category.AlertThreshold);
            }
            // This is always copied, because a false value is also a setting.
            newCategory.SetAlertOnExceed(category.AlertOnExceed);
        }

        return newBudget;
    }
}
