/*
 * Defines an abstract base that the exception types below derive from, so each can carry an
 * optional error code beside its message and inner exception.
 */
using FluentValidation.Results;
using System.Diagnostics.CodeAnalysis;

namespace RenlaRa.Application.Common.Exceptions
{
    public abstract class ApplicationException : Exception
    {
        /// <summary>
        /// Only the two constructors that take an error code set this; every other constructor
        /// leaves it null.
        /// </summary>
        public string? ErrorCode { get; }

        protected ApplicationException()
        {
        }

        protected ApplicationException(string message)
            : base(message)
        {
        }

        protected ApplicationException(string message, string errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        protected ApplicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ApplicationException(string message, string errorCode, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
