/*
 * Asks for one bill reminder by its raw Guid and returns a DTO or null.
 */
using MediatR;
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Billing.Queries.GetBillReminderById;

public record GetBillReminderByIdQuery(Guid Id) : IQuery<BillReminderDto?>;
