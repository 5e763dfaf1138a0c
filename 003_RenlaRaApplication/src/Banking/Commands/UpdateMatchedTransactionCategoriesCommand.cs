/*
 * A parameterless MediatR request whose handler answers with a result record built through its two
 * factories, one for success with a count and one for failure with a message.
 */
using MediatR;

namespace RenlaRa.Application.Banking.Commands;

public record UpdateMatchedTransactionCategoriesCommand : IRequest<UpdateMatchedTransactionCategoriesResult>;

public record UpdateMatchedTransactionCategoriesResult
{
    public bool Success { get; init; }
    public int UpdatedCount { get; init; }
    public string? ErrorMessage { get; init; }

    public static UpdateMatchedTransactionCategoriesResult Ok(int updatedCount) =>
        new() { Success = true, UpdatedCount = updatedCount };

    /// <summary>
    /// UpdatedCount stays at its default of zero here, while Ok leaves ErrorMessage null.
    /// </summary>
    public static UpdateMatchedTransactionCategoriesResult Failed(string error) =>
        new() { Success = false, ErrorMessage = error };
}
