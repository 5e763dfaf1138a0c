/*
 * Backs the import step where the user assigns CSV columns to transaction fields. Initialize
 * stores the file info, reads the header and up to three data rows with CsvHelper, builds the
 * column list and preview rows, and then guesses mappings from the header names. Each column
 * choice is an observable property, and the ones that affect validity raise change notifications
 * for CanProceed, which re-runs ValidateMapping. GetMappingResult turns the choices into
 * zero-based indices, using -1 for any unmapped column. FieldMappingResult.ApplyTo then copies
 * those indices into the ImportOptionsDto used by the parser.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Import;

public partial class FieldMappingStepViewModel : ViewModelBase
{
    /// <summary>
    /// Each column field holds an entry from AvailableColumns, or null when that field is unmapped;
    /// required fields also tell bound views to re-read CanProceed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private CsvColumnInfo? _dateColumn;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private CsvColumnInfo? _payeeColumn;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private CsvColumnInfo? _amountColumn;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private CsvColumnInfo? _debitColumn;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private CsvColumnInfo? _creditColumn;

    /// <summary>
    /// Optional columns raise no CanProceed notification because ValidateMapping never checks them.
    /// </summary>
    [ObservableProperty]
    private CsvColumnInfo? _categoryColumn;

    [ObservableProperty]
    private CsvColumnInfo? _memoColumn;

    [ObservableProperty]
    private CsvColumnInfo? _checkNumberColumn;

    [ObservableProperty]
    private CsvColumnInfo? _referenceIdColumn;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private DateFormatOption? _selectedDateFormat;

    /// <summary>
    /// Chooses between one signed amount column and a debit/credit pair; changing it flips
    /// UseSingleAmountColumn and changes which columns ValidateMapping requires.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(UseSingleAmountColumn))]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private bool _useSeparateDebitCredit;

    [ObservableProperty]
    private bool _firstRowIsHeader = true;

    [ObservableProperty]
    private bool _saveMappingForFuture;

    [ObservableProperty]
    private string? _savedMappingName;

    [ObservableProperty]
    private SavedMapping? _selectedSavedMapping;

    [ObservableProperty]
    private bool _showSavedMappings;

    public bool UseSingleAmountColumn => !UseSeparateDebitCredit;
    /// <summary>
    /// Computed on each read, so the view only sees a new value when a change notification for
    /// CanProceed is raised.
    /// </summary>
    public bool CanProceed => ValidateMapping();

    public ImportFileInfo? FileInfo { get; private set; }
    public Action<FieldMappingResult>? OnMappingComplete { get; set; }

    public ObservableCollection<DateFormatOption> DateFormats { get; } = [];
    public ObservableCollection<SavedMapping> SavedMappings { get; } = [];
    public ObservableCollection<CsvColumnInfo> AvailableColumns { get; } = [];
    public ObservableCollection<CsvPreviewRow> PreviewRows { get; } = [];

    public FieldMappingStepViewModel()
    {
        InitializeDateFormats();
    }

    /// <summary>
    /// The "auto" entry holds a sentinel format that ApplyTo turns into a null date format;
    /// selecting the first entry up front means the format check in ValidateMapping passes from the
    /// start.
    /// </summary>
    private void InitializeDateFormats()
    {
        DateFormats.Add(new DateFormatOption { Format = "MM/dd/yyyy", DisplayName = "MM/DD/YYYY (01/15/2026)" });
        DateFormats.Add(new DateFormatOption { Format = "MM/dd/yy", DisplayName = "MM/DD/YY (01/15/26)" });
        DateFormats.Add(new DateFormatOption { Format = "dd/MM/yyyy", DisplayName = "DD/MM/YYYY (15/01/2026)" });
        DateFormats.Add(new DateFormatOption { Format = "yyyy-MM-dd", DisplayName = "YYYY-MM-DD (2026-01-15)" });
        DateFormats.Add(new DateFormatOption { Format = "auto", DisplayName = "Auto-detect" });
        SelectedDateFormat = DateFormats[0];
    }

    /// <summary>
    /// Must run before any preview or mapping work, since LoadCsvPreview dereferences FileInfo with
    /// the null-forgiving operator; calling it again with another file rebuilds everything.
    /// </summary>
    public void Initialize(ImportFileInfo fileInfo)
    {
        FileInfo = fileInfo;
        ClearError();
        LoadCsvPreview();
        LoadSavedMappings();
    }

    private void LoadCsvPreview()
    {
        AvailableColumns.Clear();
        PreviewRows.Clear();
        // All selections are cleared first so that choices from a previously loaded file can't
        // point at columns the new file lacks.
        DateColumn = PayeeColumn = AmountColumn = DebitColumn = CreditColumn = null;
        CategoryColumn = MemoColumn = CheckNumberColumn = ReferenceIdColumn = null;
        UseSeparateDebitCredit = false;

        // The file's first row names the columns and the next three rows are shown as a preview.
        var rows = new List<string[]>();
        using (var parser = new CsvHelper.CsvParser(new StreamReader(FileInfo!.FilePath), CultureInfo.InvariantCulture))
        {
            // At most four records are read, the header plus three preview rows; a shorter file
            // gives fewer preview rows, and an empty file gives no columns at all.
            while (rows.Count < 4 && parser.Read())
            {
                rows.Add(parser.Record!);
            }
        }

        // The column count comes from the first row only, so a five-field header gives indices 0
        // to 4 even if later rows differ; the sample value comes from the second row, or is empty
        // when that row is missing or too short.
        for (int i = 0; i < (rows.FirstOrDefault()?.Length ?? 0); i++)
        {
            AvailableColumns.Add(new CsvColumnInfo { Index = i, Name = rows[0][i].Trim(), SampleValue = rows.ElementAtOrDefault(1)?.ElementAtOrDefault(i) ?? "" });
        }

        // Preview rows keep the raw parsed field arrays and skip the header row.
        foreach (var row in rows.Skip(1))
        {
            PreviewRows.Add(new CsvPreviewRow { Values = row });
        }

        AutoDetectMappings();
    }

    /// <summary>
    /// Matches header names case-insensitively by substring, and the first matching branch wins for
    /// each column. A later column that hits the same branch overwrites the earlier pick: for
    /// "Transaction Date" followed by "Post Date", DateColumn ends up as "Post Date". Because the
    /// amount test runs before the debit test, a header "Debit Amount" becomes AmountColumn, not
    /// DebitColumn.
    /// </summary>
    private void AutoDetectMappings()
    {
        foreach (var col in AvailableColumns)
        {
            var lower = col.Name.ToLowerInvariant();

            if (lower.Contains("date"))
            {
                DateColumn = col;
            }
            else if (lower.Contains("description") || lower.Contains("payee") || lower.Contains("name"))
            {
                PayeeColumn = col;
            }
            else if (lower.Contains("amount") && !lower.Contains("balance"))
            {
                AmountColumn = col;
            }
            else if (lower.Contains("category") || lower.Contains("type"))
            {
                CategoryColumn = col;
            }
            else if (lower.Contains("memo") || lower.Contains("note"))
            {
                MemoColumn = col;
            }
            else if (lower.Contains("check") || lower.Contains("number"))
            {
                CheckNumberColumn = col;
            }
            else if (lower.Contains("ref") || lower.Contains("id"))
            {
                ReferenceIdColumn = col;
            }
            else if (lower.Contains("debit"))
            {
                DebitColumn = col;
                // Finding either a debit or a credit header switches to split mode; after
                // LoadCsvPreview resets the flag, it stays false unless such a header appears.
                UseSeparateDebitCredit = true;
            }
            else if (lower.Contains("credit"))
            {
                CreditColumn = col;
                UseSeparateDebitCredit = true;
            }
        }
    }

    /// <summary>
    /// ShowSavedMappings is only set when the list has at least one entry.
    /// </summary>
    private void LoadSavedMappings()
    {
        SavedMappings.Clear();
        SavedMappings.Add(new SavedMapping
        {
            Id = Guid.NewGuid(),
            Name = "Chase Bank CSV Export",
            LastUsed = DateTime.Now.AddDays(-4),
            SourceName = "chase.com"
        });
        SavedMappings.Add(new SavedMapping
        {
            Id = Guid.NewGuid(),
            Name = "Amex Statement Download",
            LastUsed = DateTime.Now.AddDays(-22),
            SourceName = "americanexpress.com"
        });

        ShowSavedMappings = SavedMappings.Count > 0;
    }

    /// <summary>
    /// Date, date format and payee are always required. In split mode a debit column or a credit
    /// column alone is enough; otherwise the amount column is required.
    /// </summary>
    private bool ValidateMapping()
    {
        if (DateColumn is null) return false;
        if (SelectedDateFormat is null) return false;
        if (PayeeColumn is null) return false;

        if (UseSeparateDebitCredit)
        {
            if (DebitColumn is null && CreditColumn is null) return false;
        }
        else
        {
            if (AmountColumn is null) return false;
        }

        return true;
    }

    /// <summary>
    /// Stores the chosen entry and hides the list, then re-runs header detection over the current
    /// columns; the column choices come from that detection.
    /// </summary>
    [RelayCommand]
    private void LoadSavedMapping(SavedMapping? mapping)
    {
        if (mapping is null) return;

        SelectedSavedMapping = mapping;
        ShowSavedMappings = false;
        AutoDetectMappings();
    }

    /// <summary>
    /// Detection only assigns the fields it matches, so any choice it doesn't touch keeps its
    /// current value.
    /// </summary>
    [RelayCommand]
    private void StartFresh()
    {
        SelectedSavedMapping = null;
        ShowSavedMappings = false;
        AutoDetectMappings();
    }

    /// <summary>
    /// Takes a snapshot of the current choices; the save name is passed on only when
    /// SaveMappingForFuture is set, otherwise it is null.
    /// </summary>
    public FieldMappingResult GetMappingResult()
    {
        return new FieldMappingResult
        {
            DateColumnIndex = DateColumn?.Index ?? -1,
            PayeeColumnIndex = PayeeColumn?.Index ?? -1,
            AmountColumnIndex = AmountColumn?.Index ?? -1,
            DebitColumnIndex = DebitColumn?.Index ?? -1,
            CreditColumnIndex = CreditColumn?.Index ?? -1,
            CategoryColumnIndex = CategoryColumn?.Index ?? -1,
            MemoColumnIndex = MemoColumn?.Index ?? -1,
            CheckNumberColumnIndex = CheckNumberColumn?.Index ?? -1,
            ReferenceIdColumnIndex = ReferenceIdColumn?.Index ?? -1,
            DateFormat = SelectedDateFormat?.Format ?? "auto",
            UseSeparateDebitCredit = UseSeparateDebitCredit,
            FirstRowIsHeader = FirstRowIsHeader,
            SaveMappingName = SaveMappingForFuture ? SavedMappingName : null
        };
    }

    /// <summary>
    /// These hooks run after the generated setters store a new value and raise a CanProceed
    /// notification for the three core columns.
    /// </summary>
    partial void OnDateColumnChanged(CsvColumnInfo? value) => OnPropertyChanged(nameof(CanProceed));

    partial void OnPayeeColumnChanged(CsvColumnInfo? value) => OnPropertyChanged(nameof(CanProceed));

    partial void OnAmountColumnChanged(CsvColumnInfo? value) => OnPropertyChanged(nameof(CanProceed));
}

// Helper classes
public class CsvColumnInfo
{
    /// <summary>
    /// Index is the zero-based field position, while DisplayName counts from one: Index 0 named
    /// "Date" shows as "Column 1: Date". The ToString override makes any control that prints the
    /// object show DisplayName.
    /// </summary>
    public int Index { get; set; }
    public string Name { get; set; } = string.Empty;
    public string SampleValue { get; set; } = string.Empty;

    public string DisplayName => $"Column {Index + 1}: {Name}";
    public override string ToString() => DisplayName;
}

/// <summary>
/// Format is passed on as a .NET date format string, except for the "auto" sentinel.
/// </summary>
public class DateFormatOption
{
    public string Format { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public override string ToString() => DisplayName;
}

public class SavedMapping
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime LastUsed { get; set; }
    public string? SourceName { get; set; }

    /// <summary>
    /// Shows the month abbreviation, day and year in the current culture.
    /// </summary>
    public string LastUsedDisplay => $"Last used: {LastUsed:MMM d, yyyy}";
}

/// <summary>
/// Holds one data row as it was parsed, with no trimming or type conversion.
/// </summary>
public class CsvPreviewRow
{
    public string[] Values { get; set; } = [];
}

/// <summary>
/// Carries the step's choices to the importer; the defaults describe a file with nothing mapped and
/// a header row.
/// </summary>
public class FieldMappingResult
{
    public int DateColumnIndex { get; set; } = -1;
    public int PayeeColumnIndex { get; set; } = -1;
    public int AmountColumnIndex { get; set; } = -1;
    public int DebitColumnIndex { get; set; } = -1;
    public int CreditColumnIndex { get; set; } = -1;
    public int CategoryColumnIndex { get; set; } = -1;
    public int MemoColumnIndex { get; set; } = -1;
    public int CheckNumberColumnIndex { get; set; } = -1;
    public int ReferenceIdColumnIndex { get; set; } = -1;
    public string DateFormat { get; set; } = "auto";
    public bool UseSeparateDebitCredit { get; set; }
    public bool FirstRowIsHeader { get; set; } = true;
    public string? SaveMappingName { get; set; }

    /// <summary>
    /// Hands this mapping to the CSV parser. In split mode the credit column goes in as the amount
    /// column; unmapped (-1) columns are skipped by the parser, and "auto" leaves the date format
    /// unset so dates are parsed freely.
    /// </summary>
    public ImportOptionsDto ApplyTo(ImportOptionsDto options) => options with
    {
        DateFormat = DateFormat == "auto" ? null : DateFormat,
        CsvMapping = new CsvColumnMappingDto
        {
            DateColumn = DateColumnIndex,
            AmountColumn = UseSeparateDebitCredit ? CreditColumnIndex : AmountColumnIndex,
            PayeeColumn = PayeeColumnIndex,
            MemoColumn = MemoColumnIndex,
            CheckNumberColumn = CheckNumberColumnIndex,
            CategoryColumn = CategoryColumnIndex,
            HasHeaderRow = FirstRowIsHeader,
            SeparateDebitCredit = UseSeparateDebitCredit,
            DebitColumn = DebitColumnIndex
        }
    };
}
