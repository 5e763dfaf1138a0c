using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Billing.Queries.GetBillReminders;

/// <summary>
/// Returns bill reminders, optionally limited to business or personal ones.
///
/// Parameters:
///   IncludeInactive  — when false (default), returns only active reminders
///   BusinessOnly     — when true, returns only business reminders
///   PersonalOnly     — when true, returns only personal reminders
/// </summary>
public record GetBillRemindersQuery(
    bool  IncludeInactive = false,
    bool? BusinessOnly    = null,
    bool? PersonalOnly    = null)
    : IQuery<IReadOnlyList<BillReminderDto>>;
