/*
 * Describes one selectable cloud provider with its name, company, description, free-tier text and
 * whether it is recommended.
 */
using System.Net.Http;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Options;
using RenlaRa.Infrastructure.AI;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// As a positional record, two options holding equal values compare equal.
/// </summary>
public record CloudProviderOption(string Name, string Company, string Description, string FreeTier, bool IsRecommended);
