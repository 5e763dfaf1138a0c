namespace RenlaRa.Domain.Import.ValueObjects;

/// <summary>
/// Method used to extract a field value from a transaction row.
/// Defined in priority order — each is tried in sequence until one succeeds.
/// </summary>
public enum ExtractionMethod
{
    /// <summary>
    /// Find a column/cell that contains a keyword, then check adjacent cells for the value.
    /// PRIMARY — tried first. Pattern: [ANCHOR LABEL] in one cell, value in adjacent cell.
    /// </summary>
    KeywordAnchor = 0,

    /// <summary>
    /// Extract by precise column/row/page position from the table.
    /// Used when KeywordAnchor cannot locate the value (e.g. merged cells, no labels).
    /// </summary>
    Coordinate = 1,

    /// <summary>
    /// Apply a regex pattern to a specific text block in a known position.
    /// Last resort for structured fields (dates, amounts) in predictable layouts.
    /// </summary>
    Regex = 2,

    /// <summary>
    /// Extract from a known table cell group (header + data rows).
    /// Used for bulk transaction row extraction once the table boundary is identified.
    /// </summary>
    TableCell = 3,

    /// <summary>
    /// Use Gemini AI to fuzzy-extract the value when patterns and anchors fail.
    /// Explicit fallback for low-confidence OCR or unstructured statements.
    /// </summary>
    LLM = 4
}
