/*
 * Supplies local and UTC clock values as DateTime and DateOnly.
 */
namespace RenlaRa.Application.Common.Interfaces;

public interface IDateTime
{
    DateTime Now { get; }
    DateTime UtcNow { get; }
    DateOnly Today { get; }
    DateOnly UtcToday { get; }
}
