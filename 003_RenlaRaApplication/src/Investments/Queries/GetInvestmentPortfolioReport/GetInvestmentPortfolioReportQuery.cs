/*
 * Requests the investment portfolio report, optionally scoped to one account by its Guid, which
 * defaults to null.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Application.Investments.Queries.GetInvestmentPortfolioReport;

public record GetInvestmentPortfolioReportQuery(System.Guid? AccountId = null)
    : IQuery<InvestmentPortfolioReportDto>;
