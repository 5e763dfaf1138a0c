// Stand-in for the QuestPDF package, written from RenlaRa's callers; lays out and writes PDF through PDFsharp.

using QuestPDF.Infrastructure;

namespace QuestPDF.Drawing;

internal sealed record TableColumn(bool Relative, float Size);

/// <summary>
/// Only a column span is kept, and cells flow left to right; QuestPDF cells can also take a row
/// span and an explicit row and column.
/// </summary>
internal sealed class TableCell : Container, ITableCellContainer
{
    public int Span { get; set; } = 1;
}

internal sealed record PlacedCell(int Column, int Span, Element Content);

/// <summary>
/// Cells fill rows left to right; a cell that does not fit in what is left of a row starts the
/// next row. Header rows repeat at the top of every page the table reaches.
/// </summary>
internal sealed class TableElement : Element
{
    public List<TableColumn> Columns { get; } = new();
    public List<TableCell> HeaderCells { get; } = new();
    public List<TableCell> BodyCells { get; } = new();

    private List<List<PlacedCell>>? _headerRows;
    private List<List<PlacedCell>>? _bodyRows;

    private TableElement WithRows(List<List<PlacedCell>> headerRows, List<List<PlacedCell>> bodyRows)
    {
        var table = new TableElement { _headerRows = headerRows, _bodyRows = bodyRows };
        table.Columns.AddRange(Columns);
        return table;
    }

    public override Slice? Layout(LayoutContext context, float width, float height, bool force)
    {
        var columnCount = Math.Max(1, Columns.Count);
        _headerRows ??= Place(HeaderCells, columnCount);
        _bodyRows ??= Place(BodyCells, columnCount);
        var widths = ColumnWidths(width, columnCount);

        var placed = new List<(Slice[] Cells, PlacedCell[] Row, float Y, float Height)>();
        float used = 0;
        foreach (var row in _headerRows)
        {
            var laid = LayoutRow(context, row, widths, height - used, true);
            if (laid == null) return null;
            placed.Add((laid.Value.Slices, row.ToArray(), used, laid.Value.Height));
            used += laid.Value.Height;
        }
        if (used > height && !force) return null;

        List<List<PlacedCell>>? remaining = null;
        var bodyPlaced = 0;
        for (var i = 0; i < _bodyRows.Count; i++)
        {
            var laid = LayoutRow(context, _bodyRows[i], widths, height - used, force && bodyPlaced == 0);
            if (laid == null)
            {
                remaining = _bodyRows.GetRange(i, _bodyRows.Count - i);
                break;
            }
            placed.Add((laid.Value.Slices, _bodyRows[i].ToArray(), used, laid.Value.Height));
            used += laid.Value.Height;
            bodyPlaced++;
            if (laid.Value.Remainder != null)
            {
                remaining = new List<List<PlacedCell>> { laid.Value.Remainder };
                remaining.AddRange(_bodyRows.Skip(i + 1));
                break;
            }
        }
        if (bodyPlaced == 0 && _bodyRows.Count > 0) return null;

        var starts = new float[columnCount + 1];
        for (var i = 0; i < columnCount; i++) starts[i + 1] = starts[i] + widths[i];

        return new Slice(Math.Min(width, starts[columnCount]), used, (c, x, y, _, _) =>
        {
            foreach (var (cells, row, top, rowHeight) in placed)
            {
                for (var i = 0; i < cells.Length; i++)
                {
                    var cell = row[i];
                    cells[i].Draw(c, x + starts[cell.Column], y + top, starts[cell.Column + cell.Span] - starts[cell.Column], rowHeight);
                }
            }
        }, remaining == null ? null : WithRows(_headerRows, remaining));
    }

    private static (Slice[] Slices, float Height, List<PlacedCell>? Remainder)? LayoutRow(
        LayoutContext context, List<PlacedCell> row, float[] widths, float height, bool force)
    {
        var slices = new Slice[row.Count];
        float rowHeight = 0;
        var split = false;
        for (var i = 0; i < row.Count; i++)
        {
            var cell = row[i];
            var cellWidth = widths.Skip(cell.Column).Take(cell.Span).Sum();
            var slice = cell.Content.Fit(context, cellWidth, height, force);
            if (slice == null) return null;
            slices[i] = slice;
            rowHeight = Math.Max(rowHeight, slice.Height);
            split |= slice.Rest != null;
        }
        // A row splits across pages only when it starts the page; otherwise it moves whole.
        if (split && !force) return null;
        var rest = split
            ? row.Select((cell, i) => cell with { Content = slices[i].Rest ?? new Container() }).ToList()
            : null;
        return (slices, rowHeight, rest);
    }

    private float[] ColumnWidths(float width, int columnCount)
    {
        var widths = new float[columnCount];
        if (Columns.Count == 0)
        {
            widths[0] = width;
            return widths;
        }
        var free = width - Columns.Where(c => !c.Relative).Sum(c => c.Size);
        var relativeTotal = Columns.Where(c => c.Relative).Sum(c => Math.Max(0, c.Size));
        for (var i = 0; i < columnCount; i++)
        {
            var column = Columns[i];
            widths[i] = column.Relative
                ? relativeTotal > 0 ? Math.Max(0, free) * Math.Max(0, column.Size) / relativeTotal : 0
                : column.Size;
        }
        return widths;
    }

    private static List<List<PlacedCell>> Place(List<TableCell> cells, int columnCount)
    {
        var rows = new List<List<PlacedCell>>();
        var current = new List<PlacedCell>();
        var column = 0;
        foreach (var cell in cells)
        {
            var span = Math.Clamp(cell.Span, 1, columnCount);
            if (column + span > columnCount)
            {
                rows.Add(current);
                current = new List<PlacedCell>();
                column = 0;
            }
            current.Add(new PlacedCell(column, span, cell));
            column += span;
            if (column == columnCount)
            {
                rows.Add(current);
                current = new List<PlacedCell>();
                column = 0;
            }
        }
        if (current.Count > 0) rows.Add(current);
        return rows;
    }
}
