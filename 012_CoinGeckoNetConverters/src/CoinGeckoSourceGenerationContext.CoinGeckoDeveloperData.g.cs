using CoinGecko.Net.Objects.Models;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.13.11305")]
        private static JsonPropertyInfo[] CoinGeckoDeveloperDataPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[10];

            var info0 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).Forks,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).Forks = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Forks",
                JsonPropertyName = "forks",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData).GetProperty("Forks", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int?), [], null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).Stars,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).Stars = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Stars",
                JsonPropertyName = "stars",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData).GetProperty("Stars", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int?), [], null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).Subscribers,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).Subscribers = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Subscribers",
                JsonPropertyName = "subscribers",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData).GetProperty("Subscribers", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int?), [], null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).TotalIssues,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).TotalIssues = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "TotalIssues",
                JsonPropertyName = "total_issues",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData).GetProperty("TotalIssues", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int?), [], null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).ClosedIssues,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).ClosedIssues = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ClosedIssues",
                JsonPropertyName = "closed_issues",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData).GetProperty("ClosedIssues", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int?), [], null)
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).PullRequestsMerged,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).PullRequestsMerged = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "PullRequestsMerged",
                JsonPropertyName = "pull_requests_merged",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData).GetProperty("PullRequestsMerged", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int?), [], null)
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            var info6 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).PullRequestContributors,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).PullRequestContributors = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "PullRequestContributors",
                JsonPropertyName = "pull_request_contributors",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData).GetProperty("PullRequestContributors", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int?), [], null)
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);

            var info7 = new JsonPropertyInfoValues<CoinGecko.Net.Objects.Models.CoinGeckoCodeAddDel>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).CodeAdditionsDeletions4Weeks,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).CodeAdditionsDeletions4Weeks = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CodeAdditionsDeletions4Weeks",
                JsonPropertyName = "code_additions_deletions_4_weeks",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData).GetProperty("CodeAdditionsDeletions4Weeks", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(CoinGecko.Net.Objects.Models.CoinGeckoCodeAddDel), [], null)
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);

            var info8 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).CommitCount4Weeks,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).CommitCount4Weeks = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CommitCount4Weeks",
                JsonPropertyName = "commit_count_4_weeks",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData).GetProperty("CommitCount4Weeks", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int?), [], null)
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);

            var info9 = new JsonPropertyInfoValues<global::System.Int32[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).Last4WeeksCommitActivitySeries,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)obj).Last4WeeksCommitActivitySeries = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Last4WeeksCommitActivitySeries",
                JsonPropertyName = "last_4_weeks_commit_activity_series",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData).GetProperty("Last4WeeksCommitActivitySeries", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int[]), [], null)
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);
            properties[9].IsGetNullable = false;
            properties[9].IsSetNullable = false;

            return properties;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.13.11305")]
        private void CoinGeckoDeveloperDataSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_forks);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Forks, NullableInt32);

            writer.WritePropertyName(PropName_stars);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Stars, NullableInt32);

            writer.WritePropertyName(PropName_subscribers);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Subscribers, NullableInt32);

            writer.WritePropertyName(PropName_total_issues);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.TotalIssues, NullableInt32);

            writer.WritePropertyName(PropName_closed_issues);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.ClosedIssues, NullableInt32);

            writer.WritePropertyName(PropName_pull_requests_merged);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.PullRequestsMerged, NullableInt32);

            writer.WritePropertyName(PropName_pull_request_contributors);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.PullRequestContributors, NullableInt32);

            writer.WritePropertyName(PropName_code_additions_deletions_4_weeks);
            this.CoinGeckoCodeAddDelSerializeHandler(writer, value.CodeAdditionsDeletions4Weeks);

            writer.WritePropertyName(PropName_commit_count_4_weeks);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.CommitCount4Weeks, NullableInt32);

            writer.WritePropertyName(PropName_last_4_weeks_commit_activity_series);
            Int32ArraySerializeHandler(writer, value.Last4WeeksCommitActivitySeries);

            writer.WriteEndObject();
        }
    }
}
