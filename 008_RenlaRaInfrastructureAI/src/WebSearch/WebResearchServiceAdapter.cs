using Microsoft.Extensions.Options;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Common.Settings;
using RenlaRa.Infrastructure.AI.WebResearch;

namespace RenlaRa.Infrastructure.AI.WebSearch;

/// <summary>
/// The Banking part's web research, answered by Google Custom Search and DuckDuckGo: the one the
/// AI settings prefer is asked first, the other when the first finds nothing (Google only when
/// its fallback is enabled and it is configured).
/// </summary>
public class WebResearchServiceAdapter : IWebResearchService
{
    private readonly IDuckDuckGoService _duckDuckGo;
    private readonly IGoogleSearchService _google;
    private readonly AISettings _settings;

    public WebResearchServiceAdapter(
        IDuckDuckGoService duckDuckGo,
        IGoogleSearchService google,
        IOptions<AISettings> settings)
    {
        _duckDuckGo = duckDuckGo;
        _google = google;
        _settings = settings.Value;
    }

    private bool UseGoogle => _settings.EnableGoogleSearchFallback && _google.IsAvailable;

    public bool IsAvailable => _settings.EnableWebSearchEnrichment && (_duckDuckGo.IsAvailable || UseGoogle);

    public async Task<WebResearchResult> ResearchPayeeAsync(string payeeName, CancellationToken ct = default)
    {
        if (!IsAvailable)
            return WebResearchResult.Empty(payeeName);

        var searches = new List<Func<Task<PayeeResearchResult>>>();
        if (_duckDuckGo.IsAvailable)
            searches.Add(() => _duckDuckGo.ResearchPayeeAsync(payeeName, ct));
        if (UseGoogle)
        {
            Func<Task<PayeeResearchResult>> google = () => _google.ResearchPayeeAsync(payeeName, ct);
            if (_settings.PreferGoogleOverDuckDuckGo)
                searches.Insert(0, google);
            else
                searches.Add(google);
        }

        PayeeResearchResult? last = null;
        foreach (var search in searches)
        {
            last = await search();
            if (last.Success)
                break;
        }

        return last is null
            ? WebResearchResult.Empty(payeeName)
            : new WebResearchResult
            {
                PayeeName = payeeName,
                Success = last.Success,
                BusinessDescription = last.BusinessDescription,
                BusinessType = last.BusinessType,
                Industry = last.Industry,
                ErrorMessage = last.ErrorMessage
            };
    }
}
