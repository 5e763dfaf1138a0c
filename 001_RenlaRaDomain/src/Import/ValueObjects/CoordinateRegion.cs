/*
 * Describes a rectangle on one page of a document, with position and size given as fractions of
 * the page from 0 to 1. Create checks the page number and that the rectangle stays inside the
 * page. Right and Bottom are derived edges and are left out of JSON.
 */
using System.Text.Json.Serialization;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Import.ValueObjects;

public record CoordinateRegion : ValueObject
{
    public int Page { get; init; }
    public decimal X { get; init; }
    public decimal Y { get; init; }
    public decimal Width { get; init; }
    public decimal Height { get; init; }

    public static CoordinateRegion Create(int page, decimal x, decimal y, decimal width, decimal height)
    {
        Guard.Require(page >= 1, "Page must be 1 or greater.");
        Guard.Require(x >= 0 && x <= 1, "X must be between 0 and 1.");
        Guard.Require(y >= 0 && y <= 1, "Y must be between 0 and 1.");
        Guard.Require(width >= 0 && width <= 1, "Width must be between 0 and 1.");
        Guard.Require(height >= 0 && height <= 1, "Height must be between 0 and 1.");
        // Each value can be in range on its own while the rectangle still runs off the page. For
        // example, x 0.6 with width 0.5 passes both single-value checks but fails here, because
        // 0.6 + 0.5 exceeds 1.
        Guard.Require(x + width <= 1, "X + Width must not exceed 1.");
        Guard.Require(y + height <= 1, "Y + Height must not exceed 1.");

        return new CoordinateRegion
        {
            Page = page,
            X = x,
            Y = y,
            Width = width,
            Height = height
        };
    }

    /// <summary>
    /// Computed from X and Width, so X 0.2 and Width 0.3 give a Right of 0.5.
    /// </summary>
    [JsonIgnore]
    public decimal Right { get => X + Width; private set { } }
    [JsonIgnore]
    public decimal Bottom { get => Y + Height; private set { } }
}
