using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Categories.Queries.GetPayeeConsistencyReport;

/// <summary>
/// Query to analyze payee-category consistency across transactions.
/// Identifies payees that appear with multiple categories.
/// </summary>
public record GetPayeeConsistencyReportQuery(
    int MinTransactionsPerPayee = 3) : IQuery<PayeeConsistencyReportDto>;
