/*
 * Query record asking for a payoff projection of one loan with an extra amount added to each
 * payment.
 */
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Queries.GetLoanPayoffProjection;

public record GetLoanPayoffProjectionQuery(Guid AccountId, decimal ExtraMonthlyPayment) : IQuery<LoanPayoffProjectionDto>;
