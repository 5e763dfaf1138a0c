namespace RenlaRa.Domain.Exceptions;

/// <summary>
/// Base exception for domain-specific errors.
/// All business rule violations should derive from this exception.
/// </summary>
public class DomainException : Exception
{
    /// <summary>
    /// Gets an error code identifying the specific domain error.
    /// </summary>
    public string? ErrorCode { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DomainException"/> class.
    /// </summary>
    public DomainException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DomainException"/> class with a message.
    /// </summary>
    /// <param name="message">The error message.</param>
    public DomainException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DomainException"/> class with a message and error code.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="errorCode">The error code identifying the specific domain error.</param>
    public DomainException(string message, string errorCode) : base(message)
    {
        // ErrorCode stays null for the constructors that take no code; derived types pass a fixed
        // code per kind.
        ErrorCode = errorCode;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DomainException"/> class with a message and inner exception.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="innerException">The inner exception.</param>
    public DomainException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DomainException"/> class with a message, error code, and inner exception.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="errorCode">The error code identifying the specific domain error.</param>
    /// <param name="innerException">The inner exception.</param>
    public DomainException(string message, string errorCode, Exception innerException)
        : base(message, innerException)
    {
        ErrorCode = errorCode;
    }
}

/// <summary>
/// Exception thrown when an entity cannot be found by its identifier.
/// </summary>
public class EntityNotFoundException : DomainException
{
    /// <summary>
    /// Gets the type of entity that was not found.
    /// </summary>
    public string EntityType { get; }

    /// <summary>
    /// Gets the identifier that was used to search.
    /// </summary>
    public object? EntityId { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityNotFoundException"/> class.
    /// </summary>
    /// <param name="entityType">The type of entity that was not found.</param>
    /// <param name="entityId">The identifier that was used to search.</param>
    public EntityNotFoundException(string entityType, object entityId)
        : base($"{entityType} with ID '{entityId}' was not found.", "ENTITY_NOT_FOUND")
    {
        // EntityId is declared nullable, but this constructor takes a non-null object, and For
        // suppresses the null check with '!'.
        EntityType = entityType;
        EntityId = entityId;
    }

    /// <summary>
    /// Creates an exception for a specific entity type and ID.
    /// </summary>
    public static EntityNotFoundException For<TEntity, TId>(TId id)
        => new(typeof(TEntity).Name, id!);
}

/// <summary>
/// Exception thrown when a business rule is violated.
/// </summary>
public class BusinessRuleViolationException : DomainException
{
    /// <summary>
    /// Gets the name of the violated rule.
    /// </summary>
    public string RuleName { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BusinessRuleViolationException"/> class.
    /// </summary>
    /// <param name="ruleName">The name of the violated rule.</param>
    /// <param name="message">The violation message.</param>
    public BusinessRuleViolationException(string ruleName, string message)
        : base(message, "BUSINESS_RULE_VIOLATION")
    {
        // The rule name is stored apart from the message so callers can tell violations apart
        // without parsing text.
        RuleName = ruleName;
    }
}

/// <summary>
/// Exception thrown when an operation is not allowed in the current state.
/// </summary>
public class InvalidDomainOperationException : DomainException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidDomainOperationException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    public InvalidDomainOperationException(string message)
        : base(message, "INVALID_OPERATION")
    {
    }
}

/// <summary>
/// Exception thrown when a concurrency conflict is detected.
/// </summary>
public class ConcurrencyException : DomainException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConcurrencyException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    public ConcurrencyException(string message)
        : base(message, "CONCURRENCY_CONFLICT")
    {
    }

    /// <summary>
    /// Creates an exception for a specific entity.
    /// </summary>
    public static ConcurrencyException For<TEntity, TId>(TId id)
        => new($"{typeof(TEntity).Name} with ID '{id}' was modified by another process.");
}

/// <summary>
/// Exception thrown when a currency mismatch occurs.
/// </summary>
public class CurrencyMismatchException : DomainException
{
    /// <summary>
    /// Gets the first currency.
    /// </summary>
    public string Currency1 { get; }

    /// <summary>
    /// Gets the second currency.
    /// </summary>
    public string Currency2 { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="CurrencyMismatchException"/> class.
    /// </summary>
    /// <param name="currency1">The first currency.</param>
    /// <param name="currency2">The second currency.</param>
    public CurrencyMismatchException(string currency1, string currency2)
        : base($"Cannot perform operation on different currencies: {currency1} and {currency2}.", "CURRENCY_MISMATCH")
    {
        // The two currencies keep the order they were passed in, which the message repeats.
        Currency1 = currency1;
        Currency2 = currency2;
    }
}
