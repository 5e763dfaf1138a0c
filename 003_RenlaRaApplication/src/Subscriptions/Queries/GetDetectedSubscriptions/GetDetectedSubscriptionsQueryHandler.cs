/*
 * Answers a detected-subscriptions query by loading a base set from one repository call, narrowing
 * it in memory, ordering and optionally capping it, and then mapping each entry to a DTO. The base
 * set is chosen in a fixed order: by account id if one is given, otherwise by a status that
 * parses, otherwise the active subscriptions. Account and category names are fetched from their
 * repositories while mapping and cached per request, so a name shared by several subscriptions is
 * looked up once when it is found.
 */
using MediatR;
using RenlaRa.Application.Subscriptions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Subscriptions;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Subscriptions.Queries.GetDetectedSubscriptions;

public class GetDetectedSubscriptionsQueryHandler : IRequestHandler<GetDetectedSubscriptionsQuery, IReadOnlyList<DetectedSubscriptionDto>>
{
    private readonly IDetectedSubscriptionRepository _subscriptionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetDetectedSubscriptionsQueryHandler(IDetectedSubscriptionRepository subscriptionRepository, IAccountRepository accountRepository, ICategoryRepository categoryRepository)
    {
        _subscriptionRepository = subscriptionRepository;
        _accountRepository = accountRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<DetectedSubscriptionDto>> Handle(GetDetectedSubscriptionsQuery query, CancellationToken cancellationToken)
    {
        IEnumerable<DetectedSubscription> subscriptions;
        
        // When an account id is given, the status string is not used to fetch; it is applied later
        // as an in-memory filter. A status that fails to parse, ignoring case, silently falls
        // through to the active set.
        if (query.AccountId.HasValue)
        {
            subscriptions = await _subscriptionRepository.GetByAccountAsync(new AccountId(query.AccountId.Value), cancellationToken);
        }
        else if (!string.IsNullOrEmpty(query.Status) && Enum.TryParse<SubscriptionStatus>(query.Status, true, out var status))
        {
            subscriptions = await _subscriptionRepository.GetByStatusAsync(status, cancellationToken);
        }
        else
        {
            subscriptions = await _subscriptionRepository.GetActiveAsync(cancellationToken);
        }

        // Apply filters
        if (query.StartDate.HasValue)
        {
            // Together with the end-date filter, this keeps subscriptions whose seen span from
            // first to last date overlaps the requested range. For example, a range starting on
            // day 10 drops a subscription last seen on day 5.
            subscriptions = subscriptions.Where(s => s.LastSeenDate >= query.StartDate.Value);
        }
        if (query.EndDate.HasValue)
        {
            subscriptions = subscriptions.Where(s => s.FirstSeenDate <= query.EndDate.Value);
        }
        
        // Applied on every call, with no presence check, so MinConfidence's value always takes
        // part in the filter.
        subscriptions = subscriptions.Where(s => s.ConfidenceScore >= query.MinConfidence);

        // Only needed when the base set came from the account lookup. Without an account id, a
        // valid status was already applied by GetByStatusAsync.
        if (query.AccountId.HasValue && !string.IsNullOrEmpty(query.Status) && Enum.TryParse<SubscriptionStatus>(query.Status, true, out var additionalStatusFilter))
        {
            subscriptions = subscriptions.Where(s => s.Status == additionalStatusFilter);
        }
        
        if (!string.IsNullOrEmpty(query.Frequency) && Enum.TryParse<ScheduleFrequency>(query.Frequency, true, out var freqFilter))
        {
            subscriptions = subscriptions.Where(s => s.Frequency == freqFilter);
        }

        if (query.IsBusiness.HasValue)
        {
            subscriptions = subscriptions.Where(s => s.IsBusiness == query.IsBusiness.Value);
        }

        // Sorting happens before the cap, so a MaxResults of 3 keeps the three soonest expected
        // subscriptions. Zero, negative or absent MaxResults returns everything.
        var subList = subscriptions.OrderBy(s => s.NextExpectedDate).ToList();

        if (query.MaxResults.HasValue && query.MaxResults.Value > 0)
        {
            subList = subList.Take(query.MaxResults.Value).ToList();
        }

        // Fetch account and category names to map
        var accountNames = new Dictionary<AccountId, string>();
        var categoryNames = new Dictionary<CategoryId, string>();

        var dtos = new List<DetectedSubscriptionDto>(subList.Count);
        foreach (var s in subList)
        {
            // A missing account is cached as "Unknown Account", so later subscriptions on the same
            // account skip the repository.
            if (!accountNames.TryGetValue(s.AccountId, out var accName))
            {
                var account = await _accountRepository.GetByIdAsync(s.AccountId, cancellationToken);
                accName = account?.Name ?? "Unknown Account";
                accountNames[s.AccountId] = accName;
            }

            string? catName = null;
            // When the id is already cached, TryGetValue fills catName and no lookup runs. A
            // category that is not found is not cached, so each subscription pointing at it
            // queries again and gets a null name.
            if (s.CategoryId != null && !categoryNames.TryGetValue(s.CategoryId, out catName))
            {
                var category = await _categoryRepository.GetByIdAsync(s.CategoryId, cancellationToken);
                catName = category?.Name;
                if (catName != null)
                {
                    categoryNames[s.CategoryId] = catName;
                }
            }

            // Formats the monthly figure in the subscription's own currency rather than any shared
            // currency.
            var monthlyMoney = Money.FromCode(s.MonthlyEquivalent, s.Amount.Currency.Code);

            // ConfidenceLevel buckets the score: 0.8 and above is High, 0.6 up to 0.8 is Medium,
            // and anything lower is Low, so 0.75 maps to Medium. StatusLabel spells out known
            // statuses and falls back to the enum name.
            dtos.Add(new DetectedSubscriptionDto
            {
                Id = s.Id.Value,
                PayeeName = s.PayeeName,
                RawPayeeName = s.RawPayeeName,
                IsPayeeUserEdited = s.IsPayeeUserEdited,
                AccountId = s.AccountId.Value,
                AccountName = accName,
                Amount = s.Amount.Amount,
                AmountFormatted = s.Amount.Format(),
                CurrencyCode = s.Amount.Currency.Code,
                IsVariableAmount = s.IsVariableAmount,
                AmountVariance = s.AmountVariance,
                Frequency = s.Frequency.ToString(),
                FrequencyLabel = s.Frequency.GetDisplayName(),
                AverageIntervalDays = s.AverageIntervalDays,
                FirstSeenDate = s.FirstSeenDate,
                LastSeenDate = s.LastSeenDate,
                NextExpectedDate = s.NextExpectedDate,
                OccurrenceCount = s.OccurrenceCount,
                ConfidenceScore = s.ConfidenceScore,
                Status = s.Status.ToString(),
                StatusLabel = s.Status switch
                {
                    SubscriptionStatus.Active => "Active",
                    SubscriptionStatus.Paused => "Paused",
                    SubscriptionStatus.Cancelled => "Cancelled",
                    SubscriptionStatus.Dismissed => "Dismissed",
                    SubscriptionStatus.PendingReview => "Pending Review",
                    SubscriptionStatus.Inactive => "Inactive",
                    _ => s.Status.ToString()
                },
                CategoryId = s.CategoryId?.Value,
                CategoryName = catName,
                IsBusiness = s.IsBusiness,
                MonthlyEquivalent = s.MonthlyEquivalent,
                MonthlyEquivalentFormatted = monthlyMoney.Format(),
                IsOverdue = s.IsOverdue,
                DaysUntilNext = s.DaysUntilNext,
                ConfidenceLevel = s.ConfidenceScore >= 0.8m ? "High" : (s.ConfidenceScore >= 0.6m ? "Medium" : "Low")
            });
        }

        return dtos;
    }
}
