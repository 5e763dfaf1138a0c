using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// Import format information
/// </summary>
/// <param name="Name">Format name (e.g., QIF, CSV)</param>
/// <param name="Extensions">Supported file extensions</param>
/// <param name="Description">Human-readable description</param>
public record ImportFormatDto(string Name, string[] Extensions, string Description);
