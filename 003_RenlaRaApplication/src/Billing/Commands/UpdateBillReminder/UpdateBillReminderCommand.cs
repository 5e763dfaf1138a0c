/*
 * Pairs a bill reminder id with the request holding its new values.
 */
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Billing.Commands.UpdateBillReminder;

public record UpdateBillReminderCommand(
    Guid Id,
    UpdateBillReminderRequest Request) : ICommand;
