namespace RenlaRa.Domain.RealEstate;

/// <summary>
/// Source of a valuation; explicit values are stored, so keep them fixed.
/// </summary>
public enum ValuationMethod
{
    AI = 0,
    Manual = 1,
    Appraisal = 2,
    TaxAssessment = 3
}
