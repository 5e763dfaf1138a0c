using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Import.ValueObjects;

/// <summary>
/// Value object representing the detected file format of an import file.
/// </summary>
public sealed record ImportFileFormat : ValueObject
{
    /// <summary>
    /// Each With method rebuilds the value from these fields, so a new field must be threaded
    /// through the constructor and every With call or copies will silently drop it.
    /// </summary>
    private readonly ImportFormatType _type;
    private readonly string _fileExtension;
    private readonly string? _detectedEncoding;
    private readonly int? _headerRowCount;
    private readonly char? _delimiter;
    private readonly IReadOnlyList<string>? _detectedColumns;

    /// <summary>The detected format type.</summary>
    public ImportFormatType Type => _type;

    /// <summary>The file extension, including the leading dot.</summary>
    public string FileExtension => _fileExtension;

    /// <summary>The detected text encoding, if any.</summary>
    public string? DetectedEncoding => _detectedEncoding;

    /// <summary>The number of header rows, if known.</summary>
    public int? HeaderRowCount => _headerRowCount;

    /// <summary>The field delimiter, if the format is delimited.</summary>
    public char? Delimiter => _delimiter;

    /// <summary>The detected column names, if any.</summary>
    public IReadOnlyList<string>? DetectedColumns => _detectedColumns;

    /// <summary>
    /// The constructor is private so every instance comes from a factory or a With copy, which
    /// keeps Type and FileExtension paired.
    /// </summary>
    private ImportFileFormat(
        ImportFormatType type,
        string fileExtension,
        string? detectedEncoding = null,
        int? headerRowCount = null,
        char? delimiter = null,
        IReadOnlyList<string>? detectedColumns = null)
    {
        _type = type;
        _fileExtension = fileExtension;
        _detectedEncoding = detectedEncoding;
        _headerRowCount = headerRowCount;
        _delimiter = delimiter;
        _detectedColumns = detectedColumns;
    }

    /// <summary>
    /// Creates a CSV (comma-separated values) import format.
    /// </summary>
    public static ImportFileFormat Csv(
        char delimiter = ',',
        string? encoding = null,
        int? headerRowCount = null,
        IReadOnlyList<string>? detectedColumns = null)
    {
        // The extension is always ".csv" here, even when the delimiter is a tab or semicolon, so
        // FileExtension reflects the format type rather than the source file's real extension.
        return new ImportFileFormat(ImportFormatType.Csv, ".csv", encoding, headerRowCount, delimiter, detectedColumns);
    }

    /// <summary>
    /// Creates an OFX (Open Financial Exchange) import format.
    /// </summary>
    public static ImportFileFormat Ofx()
    {
        // OFX, QIF and QBO carry no encoding, delimiter, header or column details; those stay null
        // unless set through the With methods.
        return new ImportFileFormat(ImportFormatType.Ofx, ".ofx");
    }

    /// <summary>
    /// Creates a QIF (Quicken Interchange Format) import format.
    /// </summary>
    public static ImportFileFormat Qif()
    {
        return new ImportFileFormat(ImportFormatType.Qif, ".qif");
    }

    /// <summary>
    /// Creates a QBO (QuickBooks Online format) import format.
    /// </summary>
    public static ImportFileFormat Qbo()
    {
        return new ImportFileFormat(ImportFormatType.Qbo, ".qbo");
    }

    /// <summary>
    /// Creates an unknown import format.
    /// </summary>
    public static ImportFileFormat Unknown(string extension)
    {
        return new ImportFileFormat(ImportFormatType.Unknown, extension);
    }

    /// <summary>
    /// Detects import format from a file extension.
    /// </summary>
    public static ImportFileFormat DetectFromExtension(string extension)
    {
        // Null, empty or whitespace-only input yields an Unknown format with an empty extension
        // rather than throwing, so callers must check IsUnknown instead of catching.
        if (string.IsNullOrWhiteSpace(extension))
            return Unknown("");

        // A leading dot is added when absent so "csv" and ".csv" both match; the unknown branch
        // also stores this dotted form, e.g. "txt" becomes ".txt".
        var normalizedExtension = extension.StartsWith('.') ? extension : "." + extension;

        // Matching is case-insensitive, so ".CSV" maps to CSV, but an Unknown result keeps the
        // caller's original casing.
        return normalizedExtension.ToLowerInvariant() switch
        {
            ".csv" => Csv(),
            ".ofx" => Ofx(),
            ".qif" => Qif(),
            ".qbo" => Qbo(),
            _ => Unknown(normalizedExtension)
        };
    }

    /// <summary>
    /// Detects import format from a file path.
    /// </summary>
    public static ImportFileFormat DetectFromFilePath(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
            return Unknown("");

        // Path.GetExtension returns the dotted last extension, e.g. "jan.statement.OFX" gives
        // ".OFX"; a name with no extension gives an empty string, which falls back to Unknown("")
        // above.
        var extension = Path.GetExtension(filePath);
        return DetectFromExtension(extension);
    }

    /// <summary>Whether the format is CSV.</summary>
    public bool IsCsv => Type == ImportFormatType.Csv;

    /// <summary>Whether the format is OFX.</summary>
    public bool IsOfx => Type == ImportFormatType.Ofx;

    /// <summary>Whether the format is QIF.</summary>
    public bool IsQif => Type == ImportFormatType.Qif;

    /// <summary>Whether the format is QBO.</summary>
    public bool IsQbo => Type == ImportFormatType.Qbo;

    /// <summary>Whether the format is unknown.</summary>
    public bool IsUnknown => Type == ImportFormatType.Unknown;

    /// <summary>Whether the format is a delimited text format.</summary>
    public bool IsDelimited => Type == ImportFormatType.Csv;

    /// <summary>Whether the format is an XML-based format.</summary>
    public bool IsXml => Type is ImportFormatType.Ofx or ImportFormatType.Qbo;

    /// <summary>Whether the format has column detection info.</summary>
    public bool HasColumnInfo => DetectedColumns is { Count: > 0 };

    /// <summary>
    /// Returns a copy with detected columns.
    /// </summary>
    public ImportFileFormat WithColumns(IReadOnlyList<string> columns) => new(Type, FileExtension, DetectedEncoding, HeaderRowCount, Delimiter, columns);

    /// <summary>
    /// Returns a copy with header row count.
    /// </summary>
    public ImportFileFormat WithHeaderRowCount(int count) => new(Type, FileExtension, DetectedEncoding, count, Delimiter, DetectedColumns);

    /// <summary>
    /// Returns a copy with detected encoding.
    /// </summary>
    public ImportFileFormat WithEncoding(string encoding) => new(Type, FileExtension, encoding, HeaderRowCount, Delimiter, DetectedColumns);
}
