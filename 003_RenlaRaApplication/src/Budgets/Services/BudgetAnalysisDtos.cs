/*
 * Init-only records: one carries spending insights with a success flag and optional error text,
 * the other describes a single savings opportunity with amounts and a difficulty label.
 */
using System.Collections.Generic;

namespace RenlaRa.Application.Budgets.Services
{
    public record SpendingInsightsDto
    {
        public bool Success { get; init; }
        public string? ErrorMessage { get; init; }
        public string OverallAssessment { get; init; } = string.Empty;
        /// <summary>
        /// These lists start empty rather than null, so callers can enumerate them even on a failed
        /// result.
        /// </summary>
        public List<string> Patterns { get; init; } = new();
        public List<string> TopCategories { get; init; } = new();
        public List<string> Recommendations { get; init; } = new();
        /// <summary>
        /// No range is enforced here, and the value stays 0 unless an initializer sets it.
        /// </summary>
        public int HealthScore { get; init; }
    }

    public record SavingsOpportunityDto
    {
        public string Area { get; init; } = string.Empty;
        public decimal CurrentSpending { get; init; }
        public decimal PotentialSavings { get; init; }
        public string Recommendation { get; init; } = string.Empty;
        /// <summary>
        /// This holds "Moderate" unless an object initializer sets another value.
        /// </summary>
        public string Difficulty { get; init; } = "Moderate";
    }
}
