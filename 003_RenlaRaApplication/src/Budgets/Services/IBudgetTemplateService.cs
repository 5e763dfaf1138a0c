// RenlaRa.Application/Budgets/Services/IBudgetTemplateService.cs
using RenlaRa.Application.Budgets.DTOs;

namespace RenlaRa.Application.Budgets.Services;

/// <summary>
/// Service for managing budget templates and applying them as starting points
/// </summary>
public interface IBudgetTemplateService
{
    /// <summary>
    /// Get all available budget templates
    /// </summary>
    IReadOnlyList<BudgetTemplateDto> GetTemplates();

    /// <summary>
    /// Get a specific template by ID
    /// </summary>
    BudgetTemplateDto? GetTemplate(string templateId);

    /// <summary>
    /// Apply a template to create monthly budget allocations
    /// </summary>
    Task<TemplateApplicationResultDto> ApplyTemplateAsync(
        string templateId,
        decimal monthlyIncome,
        CancellationToken cancellationToken = default);
}
