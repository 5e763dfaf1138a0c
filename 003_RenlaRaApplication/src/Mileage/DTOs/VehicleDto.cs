/*
 * Immutable record describing one vehicle, compared by value; the null! defaults only silence
 * nullable warnings, so initializers must set those strings.
 */
using System;

namespace RenlaRa.Application.Mileage.DTOs;

public record VehicleDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = null!;
    public string Make { get; init; } = null!;
    public string Model { get; init; } = null!;
    /// <summary>
    /// Optional; stays null when no year is given.
    /// </summary>
    public int? Year { get; init; }
    public bool IsActive { get; init; }
    public bool IsDefault { get; init; }
    public string? Notes { get; init; }
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
}
