/*
 * Each check either throws or returns normally. NotNull, NotNullOrWhiteSpace, NotNullOrEmpty,
 * NotEmpty and InRange hand back the value they checked, so a caller can check and assign in one
 * expression. Where the caller leaves paramName unset, CallerArgumentExpression fills it with the
 * caller's argument text.
 */
using System.Runtime.CompilerServices;

namespace RenlaRa.Domain.Common;

/// <summary>
/// Precondition checks for domain methods. A broken business rule (Require, Against) throws
/// InvalidOperationException; a bad argument throws the matching ArgumentException.
/// </summary>
public static class Guard
{
    /// <summary>
    /// Require throws when the condition is false, and Against when it is true. For example,
    /// Require(fileSizeBytes &gt;= 0, ...) with -1 throws.
    /// </summary>
    public static void Require(bool condition, string message)
    {
        if (!condition)
            throw new InvalidOperationException(message);
    }

    public static void Against(bool condition, string message)
    {
        if (condition)
            throw new InvalidOperationException(message);
    }

    /// <summary>
    /// The NotNull attribute tells nullable analysis that the argument is non-null after a normal
    /// return. Guard.NotNull(order) reports "order" as the parameter.
    /// </summary>
    public static T NotNull<T>([System.Diagnostics.CodeAnalysis.NotNull] T? value,
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        if (value is null)
            throw new ArgumentNullException(paramName);
        return value;
    }

    /// <summary>
    /// A blank string such as "  " is refused here but passes NotNullOrEmpty; either way the value
    /// comes back untrimmed.
    /// </summary>
    public static string NotNullOrWhiteSpace([System.Diagnostics.CodeAnalysis.NotNull] string? value,
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentException("Value cannot be null, empty or whitespace.", paramName);
        return value;
    }

    public static string NotNullOrEmpty([System.Diagnostics.CodeAnalysis.NotNull] string? value,
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        if (string.IsNullOrEmpty(value))
            throw new ArgumentException("Value cannot be null or empty.", paramName);
        return value;
    }

    public static Guid NotEmpty(Guid value,
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        if (value == Guid.Empty)
            throw new ArgumentException("Value cannot be an empty Guid.", paramName);
        return value;
    }

    /// <summary>A null string passes; only a longer one is refused.</summary>
    public static void MaxLength(string? value, int maxLength,
        [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        if (value is not null && value.Length > maxLength)
            throw new ArgumentException($"Value cannot be longer than {maxLength} characters.", paramName);
    }

    /// <summary>
    /// Both bounds are inclusive: InRange(5, 0, 5) returns 5, while InRange(6, 0, 5) throws with 6
    /// as the actual value.
    /// </summary>
    public static T InRange<T>(T value, T min, T max,
        [CallerArgumentExpression(nameof(value))] string? paramName = null) where T : IComparable<T>
    {
        if (value.CompareTo(min) < 0 || value.CompareTo(max) > 0)
            throw new ArgumentOutOfRangeException(paramName, value, $"Value must be between {min} and {max}.");
        return value;
    }
}
