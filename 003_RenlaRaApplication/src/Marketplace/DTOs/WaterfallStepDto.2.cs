/*
 * One waterfall row; RunningTotal and PercentOfGross come from the caller.
 */
namespace RenlaRa.Application.Marketplace.DTOs
{
    public record WaterfallStepDto(string Label, decimal Amount, decimal RunningTotal, decimal PercentOfGross);
}
