/*
 * Collects validation failures into a map from property name to error messages, built from
 * FluentValidation failures, a ready map, or a single property and message, and appends that map
 * as JSON in ToString.
 */
using FluentValidation.Results;
using System.Text.Json;

namespace RenlaRa.Application.Common.Exceptions
{
    public class ValidationException : ApplicationException
    {
        public IDictionary<string, string[]> Errors { get; }

        public ValidationException()
            : base("One or more validation failures have occurred.")
        {
            Errors = new Dictionary<string, string[]>();
        }

        public ValidationException(IEnumerable<ValidationFailure> failures)
            : this()
        {
            // Failures are grouped by property, so two messages on Amount become one Amount entry
            // that holds both, in input order.
            Errors = failures
                .GroupBy(e => e.PropertyName, e => e.ErrorMessage)
                .ToDictionary(g => g.Key, g => g.ToArray());
        }
        public override string ToString()
        {
            // Base.ToString() gives: "RenlaRa.Application.Common.Exceptions.ValidationException: One or more validation failures have occurred."
            return base.ToString() + $", Errors: {JsonSerializer.Serialize(Errors)}";

        }

        public ValidationException(IDictionary<string, string[]> errors)
            : this()
        {
            // The dictionary passed in is stored by reference rather than copied.
            Errors = errors;
        }

        public ValidationException(string propertyName, string errorMessage)
            : this()
        {
            Errors = new Dictionary<string, string[]>
            {
                { propertyName, new[] { errorMessage } }
            };
        }
    }

}
