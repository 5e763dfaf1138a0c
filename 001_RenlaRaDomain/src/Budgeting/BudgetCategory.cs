using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Budgeting;

/// <summary>
/// Entity representing a budget category with monthly allocation limits.
/// </summary>
public class BudgetCategory : Entity<BudgetCategoryId>
{
    /// <summary>
    /// Null and empty both mean "no per-month overrides"; months missing from the map use Amount.
    /// </summary>
    private Dictionary<int, decimal>? _monthlyAmounts;

    /// <summary>
    /// Gets the budget this category belongs to.
    /// </summary>
    public BudgetId BudgetId { get; private set; } = null!;

    /// <summary>
    /// Gets the category ID this budget references.
    /// </summary>
    public Guid CategoryId { get; private set; }

    /// <summary>
    /// Gets the default monthly allocated amount for this category.
    /// </summary>
    public decimal Amount { get; private set; }

    /// <summary>
    /// Gets whether this category rolls over unused budget to the next month.
    /// </summary>
    public bool AllowRollover { get; private set; }

    /// <summary>
    /// Gets the amount that has rolled over from previous months.
    /// </summary>
    public decimal RolloverAmount { get; private set; }

    /// <summary>
    /// Gets the alert threshold percentage (0-1, e.g., 0.8 for 80%).
    /// </summary>
    public decimal? AlertThreshold { get; private set; }

    /// <summary>
    /// Gets whether alerts should trigger when budget is exceeded.
    /// </summary>
    public bool AlertOnExceed { get; private set; }

    /// <summary>
    /// Gets the amounts set for individual months, if any.
    /// </summary>
    public IReadOnlyDictionary<int, decimal>? MonthlyAmounts => _monthlyAmounts?.AsReadOnly();

    /// <summary>
    /// Gets whether any month has its own amount.
    /// </summary>
    public bool HasVariableMonthlyAmounts => _monthlyAmounts is not null && _monthlyAmounts.Count > 0;

    /// <summary>
    /// Gets the category name (denormalized for performance).
    /// </summary>
    public string CategoryName { get; private set; } = string.Empty;

    /// <summary>
    /// Gets the currency code for this budget item.
    /// </summary>
    public string CurrencyCode { get; private set; } = "USD";

    private BudgetCategory() { }

    private BudgetCategory(
        BudgetCategoryId id,
        BudgetId budgetId,
        Guid categoryId,
        string categoryName,
        decimal amount,
        string currencyCode) : base(id)
    {
        Guard.NotNull(budgetId);
        Guard.NotNullOrWhiteSpace(categoryName);
        Guard.Require(amount >= 0, "Budget amount cannot be negative.");

        BudgetId = budgetId;
        CategoryId = categoryId;
        CategoryName = categoryName;
        Amount = amount;
        CurrencyCode = currencyCode;
    }

    /// <summary>
    /// Creates a new budget category.
    /// </summary>
    public static BudgetCategory Create(
        BudgetId budgetId,
        Guid categoryId,
        string categoryName,
        decimal amount,
        string currencyCode = "USD")
    {
        return new BudgetCategory(
            BudgetCategoryId.New(),
            budgetId,
            categoryId,
            categoryName,
            amount,
            currencyCode);
    }

    /// <summary>
    /// Updates the allocated amount.
    /// </summary>
    public void SetAmount(decimal amount)
    {
        Guard.Require(amount >= 0, "Budget amount cannot be negative.");

        if (Amount == amount)
            return;

        Amount = amount;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets a different amount for a specific month.
    /// </summary>
    public void SetMonthlyAmount(int month, decimal amount)
    {
        Guard.Require(month >= 1 && month <= 12, "Month must be between 1 and 12.");
        Guard.Require(amount >= 0, "Budget amount cannot be negative.");

        _monthlyAmounts ??= [];
        _monthlyAmounts[month] = amount;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets all monthly amounts at once.
    /// </summary>
    public void SetMonthlyAmounts(Dictionary<int, decimal>? monthlyAmounts)
    {
        // Null or empty clears the overrides and always touches the timestamp, even when they were
        // already clear.
        if (monthlyAmounts is null || monthlyAmounts.Count == 0)
        {
            _monthlyAmounts = null;
            UpdateModifiedTimestamp();
            return;
        }

        // Every entry is checked before anything is stored, so a failing entry leaves the previous
        // map unchanged.
        foreach (var (month, amount) in monthlyAmounts)
        {
            Guard.Require(month >= 1 && month <= 12, $"Month {month} must be between 1 and 12.");
            Guard.Require(amount >= 0, "Budget amount cannot be negative.");
        }

        // This copy keeps later changes in the caller's dictionary from reaching this category.
        _monthlyAmounts = new Dictionary<int, decimal>(monthlyAmounts);
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Clears monthly amounts (use same amount for all months).
    /// </summary>
    public void ClearMonthlyAmounts()
    {
        if (_monthlyAmounts is null)
            return;

        _monthlyAmounts = null;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Gets the budgeted amount for a specific month.
    /// </summary>
    public decimal GetAmountForMonth(int month)
    {
        Guard.Require(month >= 1 && month <= 12, "Month must be between 1 and 12.");

        if (_monthlyAmounts is not null && _monthlyAmounts.TryGetValue(month, out var amount))
            return amount;

        return Amount;
    }

    /// <summary>
    /// Gets the effective budget for a specific month (amount + rollover).
    /// </summary>
    public decimal GetEffectiveBudget(int month)
    {
        var monthly = GetAmountForMonth(month);
        // A balance kept while rollover is disabled is left out here.
        return AllowRollover ? monthly + RolloverAmount : monthly;
    }

    /// <summary>
    /// Gets the annual total (sum of all monthly amounts).
    /// </summary>
    public decimal GetAnnualTotal()
    {
        // Without overrides, the total is simply Amount times twelve, for example 500 × 12 = 6000.
        if (_monthlyAmounts is null || _monthlyAmounts.Count == 0)
            return Amount * 12;

        decimal total = 0;
        // Overrides can cover only some months. For example, a default of 500 with month 12 set to
        // 800 gives 11 × 500 + 800 = 6300.
        for (int month = 1; month <= 12; month++)
        {
            total += GetAmountForMonth(month);
        }
        return total;
    }

    /// <summary>
    /// Enables rollover for this category.
    /// </summary>
    public void EnableRollover()
    {
        if (AllowRollover)
            return;

        AllowRollover = true;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Disables rollover for this category.
    /// </summary>
    public void DisableRollover(bool clearBalance = false)
    {
        if (!AllowRollover)
            return;

        AllowRollover = false;

        if (clearBalance)
        {
            RolloverAmount = 0;
        }

        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets the rollover amount directly.
    /// </summary>
    public void SetRolloverAmount(decimal amount)
    {
        Guard.Require(amount >= 0, "Rollover amount cannot be negative.");

        if (RolloverAmount == amount)
            return;

        RolloverAmount = amount;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Adds to the rollover balance (positive for surplus, negative for deficit).
    /// </summary>
    public void AddToRollover(decimal amount)
    {
        // While rollover is disabled, this is a no-op.
        if (!AllowRollover)
            return;

        var newAmount = RolloverAmount + amount;
        // A deficit can drain the balance to zero but never below it. For example, 50 + (−80)
        // gives 0.
        RolloverAmount = Math.Max(0, newAmount); // Don't allow negative rollover
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets the alert threshold.
    /// </summary>
    public void SetAlertThreshold(decimal? threshold)
    {
        if (threshold.HasValue)
        {
            // The threshold is a fraction of the effective budget, and values above 1 allow alerts
            // past 100%, up to 200%.
            Guard.Require(threshold.Value >= 0 && threshold.Value <= 2,
                "Alert threshold must be between 0 and 2 (0% to 200%).");
        }

        if (AlertThreshold == threshold)
            return;

        AlertThreshold = threshold;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets whether to alert when budget is exceeded.
    /// </summary>
    public void SetAlertOnExceed(bool alertOnExceed)
    {
        if (AlertOnExceed == alertOnExceed)
            return;

        AlertOnExceed = alertOnExceed;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Checks if current spent amount exceeds alert threshold.
    /// </summary>
    public bool IsAlertThresholdReached(decimal spent, int month)
    {
        if (!AlertThreshold.HasValue)
            return false;

        var budget = GetEffectiveBudget(month);
        // A zero budget would divide by zero, so it never alerts on the threshold.
        // IsBudgetExceeded still reports any positive spending.
        if (budget <= 0)
            return false;

        // For example, 400 spent against a 500 effective budget gives 0.8, which reaches an 80%
        // threshold exactly.
        var percentage = spent / budget;
        return percentage >= AlertThreshold.Value;
    }

    /// <summary>
    /// Checks if budget is exceeded.
    /// </summary>
    public bool IsBudgetExceeded(decimal spent, int month)
    {
        var budget = GetEffectiveBudget(month);
        // Spending that exactly equals the budget is not counted as exceeding it.
        return spent > budget;
    }

    internal void UpdateCategoryName(string categoryName)
    {
        if (CategoryName == categoryName)
            return;

        CategoryName = categoryName;
        UpdateModifiedTimestamp();
    }
}
