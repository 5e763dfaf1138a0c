using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Common.Settings;
using RenlaRa.Infrastructure.AI.WebResearch;

namespace RenlaRa.Infrastructure.AI.WebSearch;

/// <summary>
/// Tells what business a doubtful payee is from DuckDuckGo's instant answer: the business is the
/// first sentence of the answer's abstract, its type and industry as DuckDuckGoService reads them.
/// </summary>
public class DuckDuckGoPayeeEnrichmentService : IPayeeEnrichmentService
{
    private readonly DuckDuckGoService _duckDuckGo;
    private readonly AISettings _settings;

    public DuckDuckGoPayeeEnrichmentService(
        HttpClient httpClient,
        ILogger<DuckDuckGoService> logger,
        IOptions<AISettings> aiSettings,
        IOptions<WebResearchSettings> webResearchSettings,
        ICategoryAuditLogger? auditLogger = null)
    {
        _duckDuckGo = new DuckDuckGoService(httpClient, logger, auditLogger, webResearchSettings);
        _settings = aiSettings.Value;
    }

    public bool IsAvailable => _settings.EnableWebSearchEnrichment && _duckDuckGo.IsAvailable;

    public async Task<PayeeEnrichmentResult> EnrichPayeeAsync(string payeeName, CancellationToken ct = default)
    {
        var research = await _duckDuckGo.ResearchPayeeAsync(payeeName, ct);
        if (!research.Success)
            return new PayeeEnrichmentResult(payeeName, null, null, null, 0m, "DuckDuckGo");

        var business = research.BusinessDescription;
        if (business is not null)
        {
            var end = business.IndexOf(". ", StringComparison.Ordinal);
            business = (end > 0 ? business[..end] : business).Trim();
            if (business.Length > 120)
                business = business[..120].TrimEnd() + "…";
        }

        return new PayeeEnrichmentResult(
            OriginalPayee: payeeName,
            IdentifiedBusiness: business,
            BusinessType: research.BusinessType,
            SuggestedCategory: research.Industry,
            Confidence: research.BusinessType is not null ? 0.8m : 0.6m,
            Source: "DuckDuckGo");
    }
}
