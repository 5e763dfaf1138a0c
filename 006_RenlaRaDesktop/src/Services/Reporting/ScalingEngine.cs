/*
 * Works out how a report's columns fit the printable width of a page. Calculate takes the width
 * left after margins and compares it with the category column plus one atomic group (a data column
 * and its extra columns) per data column. From that it keeps scale 1, shrinks to fit, or, in the
 * remaining mode when shrinking would go below the minimum scale, fixes the scale at that minimum
 * and splits the data columns into page sets. BuildColumnGroups partitions the column indices,
 * folds a one-column tail into the set before it, and attaches labels from BuildContinuationLabel.
 */
namespace RenlaRa.Desktop.Services.Reporting;

/// <summary>
/// Pure arithmetic engine for WYSIWYG page scaling.
/// Given report layout info, paper size, orientation, and margins,
/// computes the scale factor and column grouping.
/// </summary>
public static class ScalingEngine
{
    /// <summary>
    /// Converts inches to PDF points.
    /// </summary>
    private const float PointsPerInch = 72f;
    /// <summary>
    /// Sets the minimum scale as MinFontSize divided by the base font size; a base font of 10 gives
    /// 0.7.
    /// </summary>
    private const float MinFontSize = 7f;
    /// <summary>
    /// Lower bound for columns per page set, and the size below which a trailing group is merged
    /// backward.
    /// </summary>
    private const int MinColumnsPerGroup = 2;

    /// <summary>
    /// Calculates scaling parameters to make the report fit on paper according to the chosen mode.
    /// </summary>
    public static ScalingResult Calculate(
        ReportLayoutInfo layoutInfo,
        PaperSize paperSize,
        PageOrientation orientation,
        PageMargins margins,
        PrintScalingMode mode)
    {
        // With no data columns nothing can be split, so the result is one unscaled page set.
        if (layoutInfo.DataColumnCount == 0)
            return new ScalingResult { Scale = 1.0f, Mode = mode, TotalPageSets = 1 };

        if (mode == PrintScalingMode.NoScaling)
        {
            return new ScalingResult { Scale = 1.0f, Mode = mode, TotalPageSets = 1 };
        }

        // Example: category width 100, data column 60 with two extras of 20 each gives an atomic
        // width of 100; eight data columns total 900.
        float availableWidth = GetAvailableWidth(paperSize, orientation, margins);
        float atomicGroupWidth = GetAtomicGroupWidth(layoutInfo);
        float totalContentWidth = layoutInfo.CategoryColumnWidth +
            (layoutInfo.DataColumnCount * atomicGroupWidth);

        // If it already fits, no scaling needed
        if (totalContentWidth <= availableWidth)
        {
            return new ScalingResult { Scale = 1.0f, Mode = mode, TotalPageSets = 1 };
        }

        // With 540 points available and 900 of content, scale is 0.6.
        float scale = availableWidth / totalContentWidth;
        // A base font size of zero or less falls back to a 0.5 minimum scale.
        float minScale = layoutInfo.BaseFontSize > 0
            ? MinFontSize / layoutInfo.BaseFontSize
            : 0.5f;

        // Both fit modes return the raw scale without checking minScale, so text may go below
        // MinFontSize.
        if (mode == PrintScalingMode.FitColumnsOnOnePage)
        {
            return new ScalingResult { Scale = scale, Mode = mode, TotalPageSets = 1 };
        }

        if (mode == PrintScalingMode.FitSheetOnOnePage)
        {
            return new ScalingResult { Scale = scale, Mode = mode, TotalPageSets = 1 };
        }

        // Intelligent grouping mode
        if (scale >= minScale)
        {
            // Single page sufficient with scaling
            return new ScalingResult { Scale = scale, Mode = mode, TotalPageSets = 1 };
        }

        // Use minimum scale and partition columns
        float effectiveScale = minScale;
        // Continuing the example at scale 0.7: category 70, group 70, remaining width 470.
        float scaledCategoryWidth = layoutInfo.CategoryColumnWidth * effectiveScale;
        float scaledGroupWidth = atomicGroupWidth * effectiveScale;
        float remainingWidth = availableWidth - scaledCategoryWidth;

        // Guards the division below when the category column alone fills the page or groups have
        // no width.
        if (remainingWidth <= 0 || scaledGroupWidth <= 0)
        {
            return new ScalingResult { Scale = effectiveScale, Mode = mode, TotalPageSets = 1 };
        }

        // floor(470 / 70) = 6, and Math.Max forces at least two columns even when fewer fit.
        int columnsPerPage = Math.Max(MinColumnsPerGroup, (int)Math.Floor(remainingWidth / scaledGroupWidth));
        // Eight columns at six per page give groups 0–5 and 6–7.
        var groups = BuildColumnGroups(layoutInfo, columnsPerPage);

        return new ScalingResult
        {
            Scale = effectiveScale,
            Mode = mode,
            ColumnGroups = groups,
            TotalPageSets = groups.Count
        };
    }

    /// <summary>
    /// Calculates available printable width in points for the report body.
    /// </summary>
    public static float GetAvailableWidth(PaperSize paperSize, PageOrientation orientation, PageMargins margins)
    {
        var (w, _) = PrintExtensions.GetDimensionsInInches(paperSize, orientation);
        double marginInches = PrintExtensions.GetMarginInInches(margins);
        double availableWidthInches = w - (2 * marginInches);

        return (float)(availableWidthInches * PointsPerInch);
    }

    /// <summary>
    /// Builds a continuation label for a column group beyond the first.
    /// Format: "(continued — {first}-{last}, Total)"
    /// </summary>
    public static string BuildContinuationLabel(List<string> columnLabels, ColumnGroup group, bool isFirstGroup)
    {
        if (isFirstGroup)
            return "";

        if (columnLabels.Count == 0)
            return "";

        // Indices outside the label list produce empty text instead of throwing.
        string first = group.StartIndex < columnLabels.Count ? columnLabels[group.StartIndex] : "";
        string last = group.EndIndex < columnLabels.Count ? columnLabels[group.EndIndex] : "";

        // For a group holding the total, the range shown stops at EndIndex - 1 and ", Total" is
        // appended; start 6, end 7 yields "(continued — {label 6}, Total)".
        if (group.IncludesTotal && group.StartIndex < group.EndIndex)
        {
            // The last index is the total column; exclude it from the range
            int dataEnd = group.EndIndex - 1;
            var dataLast = dataEnd >= 0 && dataEnd < columnLabels.Count
                ? columnLabels[dataEnd]
                : "";

            if (group.StartIndex == dataEnd)
            {
                return $"(continued — {first}, Total)";
            }
            return $"(continued — {first}-{dataLast}, Total)";
        }

        if (group.StartIndex == group.EndIndex)
        {
            return $"(continued — {first})";
        }

        return $"(continued — {first}-{last})";
    }

    // ── Private helpers ──

    private static float GetAtomicGroupWidth(ReportLayoutInfo layoutInfo)
    {
        float extraWidths = layoutInfo.ExtraColumnsPerDataColumn.Sum(e => e.Width);
        return layoutInfo.DataColumnWidth + extraWidths;
    }

    private static List<ColumnGroup> BuildColumnGroups(ReportLayoutInfo layoutInfo, int columnsPerPage)
    {
        var groups = new List<ColumnGroup>();
        int dataCount = layoutInfo.DataColumnCount;

        for (int i = 0; i < dataCount; i += columnsPerPage)
        {
            int end = Math.Min(i + columnsPerPage - 1, dataCount - 1);
            // Only the group reaching the last data column is marked as including the total.
            bool includesTotal = (end == dataCount - 1);

            var group = new ColumnGroup
            {
                StartIndex = i,
                EndIndex = end,
                IncludesTotal = includesTotal
            };

            groups.Add(group);
        }

        // Merge sliver groups (< minimum columns) into the previous group
        if (groups.Count >= 2)
        {
            var lastGroup = groups[^1];
            // Seven columns at three per page give 0–2, 3–5 and 6–6; the single-column tail is
            // merged, leaving 0–2 and 3–6.
            if ((lastGroup.EndIndex - lastGroup.StartIndex + 1) < MinColumnsPerGroup)
            {
                var prevGroup = groups[^2];
                groups[^2] = new ColumnGroup
                {
                    StartIndex = prevGroup.StartIndex,
                    EndIndex = lastGroup.EndIndex,
                    IncludesTotal = true
                };
                groups.RemoveAt(groups.Count - 1);
            }
        }

        // Build continuation labels
        for (int i = 0; i < groups.Count; i++)
        {
            var label = BuildContinuationLabel(layoutInfo.ColumnLabels, groups[i], i == 0);
            // Each entry is replaced by a new ColumnGroup with the same range plus its label; the
            // first group's label is empty.
            groups[i] = new ColumnGroup
            {
                StartIndex = groups[i].StartIndex,
                EndIndex = groups[i].EndIndex,
                IncludesTotal = groups[i].IncludesTotal,
                ContinuationLabel = label
            };
        }

        return groups;
    }
}
