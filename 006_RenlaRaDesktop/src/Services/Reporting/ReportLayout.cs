namespace RenlaRa.Desktop.Services.Reporting;

/// <summary>
/// Input describing the report's horizontal column geometry in points.
/// </summary>
public class ReportLayoutInfo
{
    /// <summary>Width of the category/row-label column in points.</summary>
    public float CategoryColumnWidth { get; init; }

    /// <summary>Number of data columns (excluding the category column).</summary>
    public int DataColumnCount { get; init; }

    /// <summary>Width of each data column in points.</summary>
    public float DataColumnWidth { get; init; }

    /// <summary>
    /// Extra widths and header labels per data column.
    /// </summary>
    public List<(float Width, string Label)> ExtraColumnsPerDataColumn { get; init; } = [];

    /// <summary>Header labels for each printed column group (one per page).</summary>
    public List<string> ColumnLabels { get; init; } = [];

    /// <summary>Base font size in points used to estimate text width.</summary>
    public float BaseFontSize { get; init; }
}

/// <summary>
/// Result of horizontal scaling: either a single-page scale factor or a multi-page split.
/// </summary>
public class ScalingResult
{
    /// <summary>
    /// Decides which of the other properties apply: Scale for single-page shrinking, TotalPageSets
    /// and ColumnGroups for a multi-page split.
    /// </summary>
    public PrintScalingMode Mode { get; init; }

    /// <summary>Shrink factor (&lt; 1.0 when the layout overflows). 1.0 means no shrink.</summary>
    public float Scale { get; init; } = 1.0f;

    /// <summary>Number of page-sets, each rendered vertically. 1 unless Mode is MultiPage.</summary>
    public int TotalPageSets { get; init; } = 1;

    /// <summary>Which data-column groups appear on each page-set. Set in MultiPage mode.</summary>
    public List<ColumnGroup>? ColumnGroups { get; init; }

    /// <summary>True when <see cref="Scale"/> indicates the content was shrunk.</summary>
    public bool IsScaled => Scale < 0.999f;
}

/// <summary>
/// One horizontal page-set in MultiPage mode — which data columns to render and what label to
/// stamp (e.g. "(continued — part 2 of 3)") in the header.
/// </summary>
public class ColumnGroup
{
    /// <summary>Index of the first data column (0-based, excluding the label column).</summary>
    public int StartIndex { get; init; }

    /// <summary>Index of the last data column (inclusive).</summary>
    public int EndIndex { get; init; }

    /// <summary>Whether this group also includes the report's TOTAL column.</summary>
    public bool IncludesTotal { get; init; }

    /// <summary>Small continuation label (empty on the first page-set).</summary>
    public string ContinuationLabel { get; init; } = "";
}
