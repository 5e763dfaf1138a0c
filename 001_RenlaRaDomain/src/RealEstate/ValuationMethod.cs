/*
 * Sources of a property value estimate: AI estimate, manual estimate, appraisal or tax assessment.
 */
namespace RenlaRa.Domain.RealEstate;

public enum ValuationMethod
{
    AIEstimate = 0,
    ManualEstimate = 1,
    Appraisal = 2,
    TaxAssessment = 3
}
