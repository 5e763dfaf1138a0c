namespace RenlaRa.Application.Payees.DTOs;

/// <summary>
/// Match algorithms supported by the alias generation service.
/// </summary>
public enum MatchAlgorithm
{
    /// <summary>
    /// Explicit values starting at 1 leave zero as no algorithm chosen.
    /// </summary>
    NormalizedName = 1,
    FuzzyMatch = 2,
    CommonPrefix = 3,
    AIConsensus = 4
}
