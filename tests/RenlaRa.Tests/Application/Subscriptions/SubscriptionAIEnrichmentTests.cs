/*
 * Builds the subscription enrichment service with an empty list of AI providers and checks that
 * enriching a recurring payee gives null, so the rule-based proposal is left as it is.
 */
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application.Subscriptions.AI;
using Xunit;

namespace RenlaRa.Tests.Application.Subscriptions;

public class SubscriptionAIEnrichmentTests
{
    [Fact]
    public async Task With_no_AI_provider_there_is_no_answer_so_the_rule_based_proposal_stays()
    {
        var service = new SubscriptionAIEnrichmentService([], NullLogger<SubscriptionAIEnrichmentService>.Instance);

        var result = await service.EnrichAsync(new SubscriptionAIContext(
            RawPayee: "NETFLIX.COM 866-579-7172", NormalizedPayee: "Netflix", Amount: 15.49m,
            CurrencyCode: "USD", OccurrenceCount: 6, AverageIntervalDays: 30));

        Assert.Null(result);
    }
}
