// Stand-in for the ExcelDataReader.DataSet package, written from RenlaRa's callers: reads every
// worksheet of an IExcelDataReader into a DataTable of a DataSet.

using System.Data;

namespace ExcelDataReader;

/// <summary>How AsDataSet builds its tables.</summary>
public class ExcelDataSetConfiguration
{
    /// <summary>Gives the settings for each worksheet's table; null uses the defaults.</summary>
    public Func<IExcelDataReader, ExcelDataTableConfiguration>? ConfigureDataTable { get; set; }
}

/// <summary>How one worksheet becomes a DataTable.</summary>
public class ExcelDataTableConfiguration
{
    /// <summary>
    /// True: the first row names the columns and is not a data row. False: columns are named
    /// Column0, Column1, … and every row is data.
    /// </summary>
    public bool UseHeaderRow { get; set; }
}

public static class ExcelDataReaderExtensions
{
    /// <summary>
    /// Reads all worksheets from the start, one DataTable per worksheet, named after it. Cells
    /// keep the values the reader gives (empty cells are DBNull); rows shorter than the widest
    /// row are padded with DBNull.
    /// </summary>
    public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration? configuration = null)
    {
        reader.Reset();
        var dataSet = new DataSet();

        do
        {
            var tableConfiguration = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
            var table = new DataTable(reader.Name);
            var headerPending = tableConfiguration.UseHeaderRow;

            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                for (var i = 0; i < values.Length; i++)
                {
                    values[i] = reader.GetValue(i) ?? DBNull.Value;
                }

                if (headerPending)
                {
                    headerPending = false;
                    foreach (var value in values)
                    {
                        AddColumn(table, value is DBNull ? null : Convert.ToString(value));
                    }
                    continue;
                }

                while (table.Columns.Count < values.Length)
                {
                    AddColumn(table, null);
                }

                var row = table.NewRow();
                for (var i = 0; i < values.Length; i++)
                {
                    row[i] = values[i];
                }
                table.Rows.Add(row);
            }

            dataSet.Tables.Add(table);
        }
        while (reader.NextResult());

        return dataSet;
    }

    private static void AddColumn(DataTable table, string? name)
    {
        var columnName = string.IsNullOrWhiteSpace(name) ? $"Column{table.Columns.Count}" : name;
        var unique = columnName;
        for (var n = 1; table.Columns.Contains(unique); n++)
        {
            unique = $"{columnName}_{n}";
        }
        table.Columns.Add(unique, typeof(object));
    }
}
