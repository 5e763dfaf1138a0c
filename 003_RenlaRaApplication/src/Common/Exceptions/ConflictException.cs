/*
 * Reports a conflict either from a plain message or from an entity type and a description that are
 * folded into the message, and DuplicateEntity builds the second form from a type's name.
 */
using FluentValidation.Results;
using System.Diagnostics.CodeAnalysis;

namespace RenlaRa.Application.Common.Exceptions
{
    public class ConflictException : ApplicationException
    {
        /// <summary>
        /// Only the entity-type constructor sets EntityType and ConflictDescription; the other
        /// constructors leave both null.
        /// </summary>
        public string EntityType { get; }
        public string ConflictDescription { get; }

        public ConflictException()
            : base("The operation could not be completed due to a conflict.")
        {
        }

        public ConflictException(string message)
            : base(message)
        {
        }

        public ConflictException(string entityType, string conflictDescription)
            : base($"Conflict in {entityType}: {conflictDescription}")
        {
            EntityType = entityType;
            ConflictDescription = conflictDescription;
        }

        public ConflictException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// With a TEntity named Payee and the identifier "42", the message reads "Conflict in
        /// Payee: An entity with identifier '42' already exists."
        /// </summary>
        public static ConflictException DuplicateEntity<TEntity>(string identifier)
        {
            return new ConflictException(
                typeof(TEntity).Name,
                $"An entity with identifier '{identifier}' already exists.");
        }
    }
}
