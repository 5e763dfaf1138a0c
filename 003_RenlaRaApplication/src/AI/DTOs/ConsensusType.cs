namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// How a consensus category was reached from provider votes.
/// </summary>
public enum ConsensusType
{
    /// <summary>
    /// Values are numbered explicitly so that stored or serialized values keep their meaning.
    /// </summary>
    Unanimous = 0,
    Majority = 1,
    WeightedWin = 2,
    NoConsensus = 3,
    SessionInherited = 4
}
