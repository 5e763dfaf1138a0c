using System;
using RenlaRa.Domain.Exceptions;
using RenlaRa.Domain.Transactions;
namespace RenlaRa.Domain.Categorization.Exceptions;

/// <summary>
/// Exception thrown when a payee is not found.
/// </summary>
public class PayeeNotFoundException : EntityNotFoundException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PayeeNotFoundException"/> class.
    /// </summary>
    /// <param name="payeeId">The payee ID that was not found.</param>
    public PayeeNotFoundException(PayeeId payeeId)
        : base("PayeeMaster", payeeId)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PayeeNotFoundException"/> class.
    /// </summary>
    /// <param name="name">The payee name that was not found.</param>
    public PayeeNotFoundException(string name)
        : base("PayeeMaster", name)
    {
    }
}
