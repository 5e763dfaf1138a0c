/*
 * Reports a refused access attempt, optionally naming the resource and action, which the
 * two-argument constructor also builds into the message.
 */
using System;


namespace RenlaRa.Application.Common.Exceptions
{
    public class ForbiddenAccessException : ApplicationException
    {
        public string Resource { get; }
        public string Action { get; }

        public ForbiddenAccessException()
            : base("Access to this resource is forbidden.")
        {
        }

        public ForbiddenAccessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// For resource "report" and action "delete", the message reads "Access denied: Cannot
        /// delete report."; the other constructors leave Resource and Action null.
        /// </summary>
        public ForbiddenAccessException(string resource, string action)
            : base($"Access denied: Cannot {action} {resource}.")
        {
            Resource = resource;
            Action = action;
        }

        public ForbiddenAccessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
