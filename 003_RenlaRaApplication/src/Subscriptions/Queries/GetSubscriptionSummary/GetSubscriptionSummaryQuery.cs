/*
 * Parameterless query record asking for a subscription summary, answered with a
 * SubscriptionSummaryDto.
 */
namespace RenlaRa.Application.Subscriptions.Queries.GetSubscriptionSummary;

using RenlaRa.Application.Common;
using RenlaRa.Application.Subscriptions.DTOs;

public record GetSubscriptionSummaryQuery() : IQuery<SubscriptionSummaryDto>;
