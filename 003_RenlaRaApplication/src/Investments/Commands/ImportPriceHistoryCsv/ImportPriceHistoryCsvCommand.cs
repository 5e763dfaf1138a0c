using MediatR;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.ImportPriceHistoryCsv;

/// <summary>
/// Command to import historical price data from CSV content
/// </summary>
public record ImportPriceHistoryCsvCommand : IRequest<ImportPriceHistoryCsvResult>
{
    /// <summary>
    /// The security ID to import price history for
    /// </summary>
    public required SecurityId SecurityId { get; init; }

    /// <summary>
    /// The raw CSV file content as a string
    /// </summary>
    public required string CsvContent { get; init; }
}
