namespace RenlaRa.Domain.Customers;

/// <summary>
/// Repository interface for Customer aggregate.
/// Handles persistence and retrieval of customer data.
/// </summary>
public interface ICustomerRepository
{
    /// <summary>
    /// Gets a customer by its unique identifier.
    /// </summary>
    Task<Customer?> GetByIdAsync(CustomerId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all customers.
    /// </summary>
    Task<IReadOnlyList<Customer>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all active customers.
    /// </summary>
    Task<IReadOnlyList<Customer>> GetActiveAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets inactive customers.
    /// </summary>
    Task<IReadOnlyList<Customer>> GetInactiveAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches customers by name, company, or email.
    /// </summary>
    Task<IReadOnlyList<Customer>> SearchAsync(string searchTerm, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets customers by IDs.
    /// </summary>
    Task<IReadOnlyList<Customer>> GetByIdsAsync(IEnumerable<CustomerId> ids, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a customer exists with the given name.
    /// </summary>
    Task<bool> ExistsByNameAsync(string name, CustomerId? excludeId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a customer exists with the given email.
    /// </summary>
    Task<bool> ExistsByEmailAsync(string email, CustomerId? excludeId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a new customer.
    /// </summary>
    Task AddAsync(Customer customer, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing customer.
    /// </summary>
    Task UpdateAsync(Customer customer, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a customer (hard delete - use with caution).
    /// </summary>
    Task DeleteAsync(Customer customer, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a customer exists with the given ID.
    /// </summary>
    Task<bool> ExistsAsync(CustomerId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the count of active customers.
    /// </summary>
    Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the count of all customers.
    /// </summary>
    Task<int> GetTotalCountAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets customers as ID/Name pairs for dropdowns/lookups.
    /// </summary>
    Task<IReadOnlyList<(CustomerId Id, string Name)>> GetLookupAsync(bool activeOnly = true, CancellationToken cancellationToken = default);
}
