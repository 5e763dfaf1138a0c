// Part of the local AI stand-in: answers the one web search call RenlaRa makes for payee research
// (DuckDuckGoService: GET {WebResearch:DuckDuckGoBaseUrl}?q=...&format=json&no_html=1&skip_disambig=1).
// It is no search engine: the answer comes from the short descriptions in businesses.json, in the
// fields of DuckDuckGo's instant answer that the caller reads (Heading, Abstract, AbstractURL,
// RelatedTopics[].Text, Infobox). A business matches when every word of its name, or of one of
// its other names, is among the query's words; the business with the longest matching name is the
// abstract, the others matched are the related topics. When nothing matches, the empty answer.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

partial class Program
{
    private sealed record Business(string Name, string[] OtherNames, string Type, string Description, string Url);

    private static readonly Lazy<List<Business>> Businesses = new(() =>
        JsonSerializer.Deserialize<List<Business>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "businesses.json")),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? []);

    internal static JsonObject InstantAnswer(string query)
    {
        var queryWords = SearchWords(query);
        var matches = Businesses.Value
            .Select(b => (Business: b, Words: new[] { b.Name }.Concat(b.OtherNames).Select(SearchWords)
                .Where(w => w.Count > 0 && w.IsSubsetOf(queryWords)).Select(w => w.Count).DefaultIfEmpty(0).Max()))
            .Where(m => m.Words > 0)
            .OrderByDescending(m => m.Words)
            .Select(m => m.Business)
            .ToList();

        var answer = new JsonObject
        {
            ["Heading"] = "", ["Entity"] = "", ["Type"] = "",
            ["Abstract"] = "", ["AbstractText"] = "", ["AbstractSource"] = "", ["AbstractURL"] = "",
            ["Infobox"] = "", ["RelatedTopics"] = new JsonArray(), ["Results"] = new JsonArray()
        };
        if (matches.Count == 0)
            return answer;

        var best = matches[0];
        answer["Heading"] = best.Name;
        answer["Entity"] = "company";
        answer["Type"] = "A";
        answer["Abstract"] = best.Description;
        answer["AbstractText"] = best.Description;
        answer["AbstractSource"] = "businesses.json";
        answer["AbstractURL"] = best.Url;
        answer["Infobox"] = new JsonObject
        {
            ["content"] = new JsonArray(
                new JsonObject { ["label"] = "Type", ["value"] = best.Type },
                new JsonObject { ["label"] = "Website", ["value"] = best.Url })
        };
        answer["RelatedTopics"] = new JsonArray(matches.Skip(1)
            .Select(b => (JsonNode)new JsonObject { ["Text"] = $"{b.Name} - {b.Description}", ["FirstURL"] = b.Url })
            .ToArray());
        return answer;
    }

    // Lower-case words of a name or query; an apostrophe joins ("Joe's" is "joes").
    private static HashSet<string> SearchWords(string text) =>
        Regex.Matches(text.ToLowerInvariant().Replace("'", ""), "[a-z0-9]+").Select(m => m.Value).ToHashSet();
}
