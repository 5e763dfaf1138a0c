namespace RenlaRa.Domain.Budgeting;

/// <summary>
/// Repository interface for the Budget aggregate root.
/// Handles all data access for budgets including categories.
/// </summary>
public interface IBudgetRepository
{
    // ─────────────────────────────────────────────────────────────────
    // COMMAND OPERATIONS (Create, Update, Delete)
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    /// Gets a budget by its unique identifier.
    /// </summary>
    /// <param name="id">The budget identifier.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The budget if found; otherwise, null.</returns>
    Task<Budget?> GetByIdAsync(
        BudgetId id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a budget by ID with all categories loaded.
    /// </summary>
    /// <param name="id">The budget identifier.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The budget with categories if found; otherwise, null.</returns>
    Task<Budget?> GetByIdWithCategoriesAsync(
        BudgetId id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a new budget.
    /// </summary>
    /// <param name="budget">The budget to add.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task AddAsync(
        Budget budget,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing budget.
    /// </summary>
    /// <param name="budget">The budget to update.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task UpdateAsync(
        Budget budget,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a budget.
    /// </summary>
    /// <param name="budget">The budget to delete.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task DeleteAsync(
        Budget budget,
        CancellationToken cancellationToken = default);

    // ─────────────────────────────────────────────────────────────────
    // QUERY OPERATIONS (Read)
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    /// Gets all budgets, ordered by year descending, then by name.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of all budgets.</returns>
    Task<IReadOnlyList<Budget>> GetAllAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets budgets for a specific fiscal year.
    /// </summary>
    /// <param name="year">The fiscal year (e.g., 2026).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of budgets for that year.</returns>
    Task<IReadOnlyList<Budget>> GetByYearAsync(
        int year,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets only active budgets.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of active budgets, ordered by year descending.</returns>
    Task<IReadOnlyList<Budget>> GetActiveAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the budget for the current year (if exists).
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The current year's budget or null.</returns>
    Task<Budget?> GetActiveForCurrentYearAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all budgets with categories loaded (for summaries).
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of budgets with categories.</returns>
    Task<IReadOnlyList<Budget>> GetAllWithCategoriesAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all budget categories that are linked to a specific transaction category.
    /// Used when a category is deleted to check for budget dependencies.
    /// </summary>
    /// <param name="categoryId">The category ID to search for.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of budget categories linked to this category, or empty list.</returns>
    Task<IReadOnlyList<BudgetCategory>> GetBudgetCategoriesByCategoryIdAsync(
        Guid categoryId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a budget exists by ID.
    /// </summary>
    /// <param name="id">The budget identifier.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if a budget with this ID exists.</returns>
    Task<bool> ExistsAsync(
        BudgetId id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a budget exists for the specified year.
    /// </summary>
    /// <param name="year">The fiscal year.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if a budget exists for this year.</returns>
    Task<bool> ExistsForYearAsync(
        int year,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a budget exists with the given name and year.
    /// </summary>
    /// <param name="name">The budget name.</param>
    /// <param name="year">The fiscal year.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if duplicate exists.</returns>
    Task<bool> ExistsByNameAndYearAsync(
        string name,
        int year,
        CancellationToken cancellationToken = default);

    // ─────────────────────────────────────────────────────────────────
    // BUDGET STATUS & SUMMARY (Dashboard)
    // ─────────────────────────────────────────────────────────────────

    /// <summary>
    /// Gets a pre-calculated budget status summary for the dashboard.
    /// Computes over-budget, near-limit, non-discretionary naughty, and income shortfall flags.
    /// </summary>
    /// <param name="budgetId">The budget ID to evaluate</param>
    /// <param name="month">The month (1-12) to calculate status for</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Budget status summary, or null if budget or income not found</returns>
    Task<BudgetStatusSummary?> GetBudgetStatusAsync(
        BudgetId budgetId,
        int month,
        CancellationToken cancellationToken = default);
}
