/*
 * Query record asking for the amortization schedule of one loan account, identified by Guid.
 */
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Queries.GetLoanAmortizationSchedule;

public record GetLoanAmortizationScheduleQuery(Guid AccountId) : IQuery<LoanAmortizationScheduleDto>;
