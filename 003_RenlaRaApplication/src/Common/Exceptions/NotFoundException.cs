/*
 * Reports a missing resource, and every constructor fills EntityType and Key, falling back to
 * "Entity" and "Unknown" when none are given.
 */
using System;

namespace RenlaRa.Application.Common.Exceptions
{
    public class NotFoundException : ApplicationException
    {
        public string EntityType { get; }
        /// <summary>
        /// Typed as object so that keys of any kind can be reported; the message shows the key
        /// through its ToString.
        /// </summary>
        public object Key { get; }

        public NotFoundException()
            : base("The requested resource was not found.")
        {
            EntityType = "Entity";
            Key = "Unknown";
        }

        public NotFoundException(string message)
            : base(message)
        {
            EntityType = "Entity";
            Key = "Unknown";
        }

        public NotFoundException(string entityType, object key)
            : base($"{entityType} with key '{key}' was not found.")
        {
            EntityType = entityType;
            Key = key;
        }

        public NotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
            EntityType = "Entity";
            Key = "Unknown";
        }

        /// <summary>
        /// Uses the type's short name, so For&lt;Account&gt;(7) yields "Account with key '7' was
        /// not found."
        /// </summary>
        public static NotFoundException For<TEntity>(object key)
        {
            return new NotFoundException(typeof(TEntity).Name, key);
        }
    }
}
