/*
 * Models an uploaded or linked bank statement as an aggregate with a strongly typed Guid key.
 * Instances come from one of two factories. Create is for a stored file and needs a storage path,
 * while CreateFromUrl is for an external page and leaves the path empty but fills SourceUrl. After
 * creation, MarkAsParsed, SetParsedLines and ClearParsedStatus move the parse state back and
 * forth. The remaining setters fill in the URL, path and content hash, and each of these public
 * mutators ends by calling IncrementVersion.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Statements;

/// <summary>
/// Strongly-typed identifier for Statement aggregate.
/// </summary>
public record StatementId : GuidStronglyTypedId
{
    public StatementId(Guid value) : base(value) { }
    public static StatementId New() => new(Guid.NewGuid());
    /// <summary>
    /// Empty wraps Guid.Empty and, being expression-bodied, builds a new instance on every read.
    /// </summary>
    public static StatementId Empty => new(Guid.Empty);
    public static StatementId From(Guid value) => new(value);
}

/// <summary>
/// Represents an uploaded bank statement (PDF) associated with an account.
/// </summary>
public class Statement : AggregateRoot<StatementId>
{
    public AccountId AccountId { get; private set; } = null!;
    public DateOnly PeriodStart { get; private set; }
    public DateOnly PeriodEnd { get; private set; }
    public Money EndingBalance { get; private set; } = null!;
    public string FileName { get; private set; } = string.Empty;
    public string ContentType { get; private set; } = string.Empty;
    public string? ContentHash { get; private set; }
    public string StoragePath { get; private set; } = string.Empty;
    public string? SourceUrl { get; private set; }
    public DateTime UploadedAt { get; private set; }
    public bool IsParsed { get; private set; }
    public int ParsedLineCount { get; private set; }
    public Money? BeginningBalance { get; private set; }
    /// <summary>
    /// Each read wraps the backing list read-only, so callers cannot add or remove lines but a held
    /// wrapper still shows later replacement by SetParsedLines or ClearParsedStatus.
    /// </summary>
    public IReadOnlyList<StatementLine> Lines => _lines.AsReadOnly();

    private readonly List<StatementLine> _lines = [];

    // EF Core constructor
    /// <summary>
    /// Parameterless constructor required by Entity Framework Core.
    /// </summary>
    private Statement() { }

    private Statement(
        AccountId accountId,
        DateOnly periodStart,
        DateOnly periodEnd,
        Money endingBalance,
        string fileName,
        string contentType,
        string storagePath)
    {
        // The Guid is minted here, so every statement from Create gets a fresh Id, and UploadedAt
        // is stamped in UTC at construction.
        Id = StatementId.New();
        AccountId = accountId;
        PeriodStart = periodStart;
        PeriodEnd = periodEnd;
        EndingBalance = endingBalance;
        FileName = fileName;
        ContentType = contentType;
        StoragePath = storagePath;
        UploadedAt = DateTime.UtcNow;
        IsParsed = false;
        ParsedLineCount = 0;
    }

    /// <summary>
    /// Creates a new statement with validation.
    /// </summary>
    public static Statement Create(
        AccountId accountId,
        DateOnly periodStart,
        DateOnly periodEnd,
        Money endingBalance,
        string fileName,
        string contentType,
        string storagePath)
    {
        Guard.NotNull(accountId, nameof(accountId));
        Guard.NotNull(endingBalance, nameof(endingBalance));
        Guard.NotNullOrWhiteSpace(fileName, nameof(fileName));
        Guard.NotNullOrWhiteSpace(contentType, nameof(contentType));
        Guard.NotNullOrWhiteSpace(storagePath, nameof(storagePath));
        // Equal start and end dates pass, so a one-day period is accepted; an end before the start
        // is rejected before any object is built.
        Guard.Require(periodEnd >= periodStart, "Period end date must be on or after period start date.");

        return new Statement(accountId, periodStart, periodEnd, endingBalance, fileName, contentType, storagePath);
    }
    /// <summary>
    /// Creates a statement shell linked to an external URL (no local file).
    /// The storage path is left empty - source is the URL.
    /// </summary>
    public static Statement CreateFromUrl(
        AccountId accountId,
        DateOnly periodStart,
        DateOnly periodEnd,
        Money endingBalance,
        string sourceUrl)
    {
        Guard.NotNull(accountId, nameof(accountId));
        Guard.NotNull(endingBalance, nameof(endingBalance));
        Guard.NotNullOrWhiteSpace(sourceUrl, nameof(sourceUrl));
        Guard.Require(periodEnd >= periodStart, "Period end date must be on or after period start date.");

        // Built through the parameterless constructor and an object initializer so StoragePath can
        // stay empty, which Create would reject; FileName and ContentType get fixed values since
        // no file is uploaded.
        return new Statement
        {
            Id = StatementId.New(),
            AccountId = accountId,
            PeriodStart = periodStart,
            PeriodEnd = periodEnd,
            EndingBalance = endingBalance,
            FileName = "External Statement",
            ContentType = "text/html",
            StoragePath = string.Empty,
            SourceUrl = sourceUrl,
            UploadedAt = DateTime.UtcNow,
            IsParsed = false,
            ParsedLineCount = 0
        };
    }

    public void SetSourceUrl(string url)
    {
        Guard.NotNullOrWhiteSpace(url, nameof(url));
        SourceUrl = url;
        IncrementVersion();
    }

    public void MarkAsParsed(int lineCount)
    {
        // Records a count without touching the line list, so ParsedLineCount can differ from
        // Lines.Count after this call; zero is allowed.
        Guard.Require(lineCount >= 0, "Line count cannot be negative.");
        IsParsed = true;
        ParsedLineCount = lineCount;
        IncrementVersion();
    }

    public void ClearParsedStatus()
    {
        IsParsed = false;
        ParsedLineCount = 0;
        // Resets every parse result together, including BeginningBalance and the lines, so a later
        // SetParsedLines starts from the same state as a fresh statement.
        BeginningBalance = null;
        _lines.Clear();
        IncrementVersion();
    }

    public void SetParsedLines(IEnumerable<StatementLine> lines, Money? beginningBalance = null)
    {
        Guard.NotNull(lines, nameof(lines));
        // Clearing first makes this a replacement rather than an append: setting 3 lines and then
        // 5 leaves 5 lines and ParsedLineCount 5, and omitting the beginning balance overwrites
        // any earlier one with null.
        _lines.Clear();
        _lines.AddRange(lines);
        IsParsed = true;
        ParsedLineCount = _lines.Count;
        BeginningBalance = beginningBalance;
        IncrementVersion();
    }

    public void UpdateStoragePath(string newStoragePath)
    {
        Guard.NotNullOrWhiteSpace(newStoragePath, nameof(newStoragePath));
        StoragePath = newStoragePath;
        IncrementVersion();
    }

    /// <summary>
    /// Sets the hash of the statement file contents for duplicate detection.
    /// </summary>
    public void SetContentHash(string contentHash)
    {
        Guard.NotNullOrWhiteSpace(contentHash, nameof(contentHash));
        ContentHash = contentHash;
        IncrementVersion();
    }
}
