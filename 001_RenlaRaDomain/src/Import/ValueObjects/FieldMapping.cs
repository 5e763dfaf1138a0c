/*
 * Describes how to pull one named field out of a document by one of three extraction methods: a
 * keyword anchor with a direction, a fixed coordinate region, or a regex pattern. Each factory
 * checks the field name and its own input, then sets Method and only the property that method
 * uses, leaving the others null. Every mapping can also carry a date format for parsing the
 * extracted value.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Import.ValueObjects;

public record FieldMapping : ValueObject
{
    public string FieldName { get; init; } = string.Empty;
    public ExtractionMethod Method { get; init; }
    public string? AnchorKeyword { get; init; }
    public AnchorDirection? Direction { get; init; }
    public string? RegexPattern { get; init; }
    public CoordinateRegion? Coordinates { get; init; }
    public string? DateFormat { get; init; }
    /// <summary>
    /// This default applies only when a mapping is built with an object initializer. The factories
    /// pass their own defaults of 0.8, 0.9 and 0.7, and no path clamps or checks the value.
    /// </summary>
    public decimal Confidence { get; init; } = 0.5m;

    public static FieldMapping CreateKeywordAnchor(
        string fieldName,
        string anchorKeyword,
        AnchorDirection direction,
        decimal confidence = 0.8m,
        string? dateFormat = null)
    {
        Guard.NotNullOrWhiteSpace(fieldName, nameof(fieldName));
        Guard.NotNullOrWhiteSpace(anchorKeyword, nameof(anchorKeyword));

        return new FieldMapping
        {
            FieldName = fieldName,
            Method = ExtractionMethod.KeywordAnchor,
            AnchorKeyword = anchorKeyword,
            Direction = direction,
            Confidence = confidence,
            DateFormat = dateFormat
        };
    }

    public static FieldMapping CreateCoordinate(
        string fieldName,
        CoordinateRegion coordinates,
        decimal confidence = 0.9m,
        string? dateFormat = null)
    {
        Guard.NotNullOrWhiteSpace(fieldName, nameof(fieldName));
        // Only null is checked here; the region's ranges are checked by CoordinateRegion.Create.
        Guard.NotNull(coordinates, nameof(coordinates));

        return new FieldMapping
        {
            FieldName = fieldName,
            Method = ExtractionMethod.Coordinate,
            Coordinates = coordinates,
            Confidence = confidence,
            DateFormat = dateFormat
        };
    }

    public static FieldMapping CreateRegex(
        string fieldName,
        string regexPattern,
        decimal confidence = 0.7m,
        string? dateFormat = null)
    {
        Guard.NotNullOrWhiteSpace(fieldName, nameof(fieldName));
        Guard.NotNullOrWhiteSpace(regexPattern, nameof(regexPattern));

        return new FieldMapping
        {
            FieldName = fieldName,
            Method = ExtractionMethod.Regex,
            RegexPattern = regexPattern,
            Confidence = confidence,
            DateFormat = dateFormat
        };
    }
}
