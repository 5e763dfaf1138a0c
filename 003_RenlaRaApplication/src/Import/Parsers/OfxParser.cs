/*
 * Reads an OFX, QFX or QBO bank download into parsed transactions and account metadata. Each
 * public entry point reads the whole stream as text. Content that begins with an XML declaration
 * is used as is; anything else is rewritten from SGML into well-formed XML by ConvertSgmlToXml,
 * and the resulting XDocument is then queried by element name. Every STMTTRN element becomes one
 * ParsedTransaction through ParseTransaction, which validates fields, reads dates with
 * ParseOfxDate and flags transfers with DetectTransfer. Parsing failures come back as Invalid rows
 * or empty metadata rather than exceptions, and the class keeps no instance state.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Interfaces;

namespace RenlaRa.Application.Import.Parsers;

public class OfxParser : IFileParser
{
    /// <summary>
    /// ParseOfxDate tries these formats in order. It removes the bracketed suffix before use, so
    /// the last two entries behave like the first two.
    /// </summary>
    private static readonly string[] DateFormats = [
        "yyyyMMddHHmmss.fff",
        "yyyyMMddHHmmss",
        "yyyyMMdd",
        "yyyyMMddHHmmss.fff[z:Z]",
        "yyyyMMddHHmmss[z:Z]"
    ];
    public string[] SupportedExtensions => [".ofx", ".qfx", ".qbo"];
    public string ParserName => "OFX/QFX/QBO";
    public string Description =>
        "Open Financial Exchange format used by most banks and financial institutions. " +
        "Supports both SGML (v1) and XML (v2) formats.";

    /// <summary>
    /// The comparison ignores case, but the extension must include the leading dot: ".QFX" matches
    /// and "qfx" does not.
    /// </summary>
    public bool CanParse(string extension) =>
        SupportedExtensions.Contains(extension.ToLowerInvariant());

    public async Task<IReadOnlyList<ParsedTransaction>> ParseAsync(
        Stream stream,
        ImportOptionsDto options,
        CancellationToken cancellationToken = default)
    {
        // The reader honours a byte order mark if one is present and otherwise decodes as UTF-8.
        // Disposing the reader also disposes the caller's stream.
        using var reader = new StreamReader(stream, Encoding.UTF8, true);
        var content = await reader.ReadToEndAsync(cancellationToken);

        // Detect if XML (OFX v2) or SGML (OFX v1)
        if (content.TrimStart().StartsWith("<?xml", StringComparison.OrdinalIgnoreCase))
        {
            // Leading whitespace is ignored when looking for the declaration. Anything else,
            // including an OFX v1 header block, goes through the SGML path.
            return ParseXmlFormat(content);
        }

        return ParseSgmlFormat(content);
    }

    /// <summary>
    /// The stream is read to the end and disposed here just as in ParseAsync, so calling both
    /// methods needs a separate stream for each.
    /// </summary>
    public async Task<ParsedFileMetadata> ExtractMetadataAsync(
        Stream stream,
        CancellationToken cancellationToken = default)
    {
        using var reader = new StreamReader(stream, Encoding.UTF8, true);
        var content = await reader.ReadToEndAsync(cancellationToken);

        // Convert SGML to XML if needed
        var xmlContent = content.TrimStart().StartsWith("<?xml", StringComparison.OrdinalIgnoreCase)
            ? content
            : ConvertSgmlToXml(content);

        try
        {
            var doc = XDocument.Parse(xmlContent);

            // Try credit card first
            var ccAcctFrom = doc.Descendants("CCACCTFROM").FirstOrDefault();
            // When a file has both a CCACCTFROM and a BANKACCTFROM, the account ID comes from the
            // card block, while the type set next is overwritten from the bank block below.
            var bankAcctFrom = doc.Descendants("BANKACCTFROM").FirstOrDefault();

            var accountType = ccAcctFrom != null ? "CreditCard" : null;
            var accountId = ccAcctFrom?.Element("ACCTID")?.Value ?? bankAcctFrom?.Element("ACCTID")?.Value;
            var routingNumber = bankAcctFrom?.Element("BANKID")?.Value;

            // Get account type for bank accounts
            if (bankAcctFrom != null)
            {
                // Known ACCTTYPE codes map to readable names and any other code passes through
                // upper-cased. A missing code leaves accountType null, even when a card block was
                // also found.
                var ofxType = bankAcctFrom.Element("ACCTTYPE")?.Value?.ToUpperInvariant();
                accountType = ofxType switch
                {
                    "CHECKING" => "Checking",
                    "SAVINGS" => "Savings",
                    "MONEYMRKT" => "MoneyMarket",
                    "CREDITLINE" => "LineOfCredit",
                    _ => ofxType
                };
            }

            // Get ending balance
            var ledgerBal = doc.Descendants("LEDGERBAL").FirstOrDefault();
            decimal? endingBalance = null;
            DateOnly? balanceAsOf = null;

            if (ledgerBal != null)
            {
                var balAmt = ledgerBal.Element("BALAMT")?.Value;
                var balDate = ledgerBal.Element("DTASOF")?.Value;

                // Only the first LEDGERBAL counts. Its DTASOF is read only when BALAMT parses, so
                // an unparsable amount leaves both the balance and its date null.
                if (decimal.TryParse(balAmt, NumberStyles.Currency, CultureInfo.InvariantCulture, out var bal))
                {
                    endingBalance = bal;
                    balanceAsOf = ParseOfxDate(balDate);
                }
            }

            // Last 4 digits
            var accountLast4 = !string.IsNullOrEmpty(accountId) && accountId.Length >= 4
                ? accountId[^4..]
                : accountId;

            // AccountLast4 keeps the last four characters of the ID, so "123456789" gives "6789";
            // shorter or empty IDs are used unchanged. Currency defaults to "USD" when there is no
            // CURDEF, and TransactionCount counts every STMTTRN, valid or not. Any exception from
            // XML parsing falls to the catch and yields ParsedFileMetadata.Empty.
            return new ParsedFileMetadata
            {
                AccountType = accountType,
                AccountId = accountId,
                AccountLast4 = accountLast4,
                InstitutionName = doc.Descendants("ORG").FirstOrDefault()?.Value,
                InstitutionId = doc.Descendants("FID").FirstOrDefault()?.Value,
                RoutingNumber = routingNumber,
                Currency = doc.Descendants("CURDEF").FirstOrDefault()?.Value ?? "USD",
                StartDate = ParseOfxDate(doc.Descendants("DTSTART").FirstOrDefault()?.Value),
                EndDate = ParseOfxDate(doc.Descendants("DTEND").FirstOrDefault()?.Value),
                BeginningBalance = null, // OFX doesn't typically include this at top level
                EndingBalance = endingBalance,
                BalanceAsOf = balanceAsOf,
                TransactionCount = doc.Descendants("STMTTRN").Count(),
                SuggestedAccountName = GenerateSuggestedAccountName(accountType,
                    doc.Descendants("ORG").FirstOrDefault()?.Value, accountLast4)
            };
        }
        catch
        {
            // If parsing fails, return empty metadata
            return ParsedFileMetadata.Empty;
        }
    }

    /// <summary>
    /// Joins whichever parts are present with spaces. For example, ORG "XYZ", type "Checking" and
    /// last4 "6789" give "XYZ Checking ****6789". With no parts it returns "Imported Account".
    /// </summary>
    private static string? GenerateSuggestedAccountName(string? accountType, string? institution, string? last4)
    {
        var parts = new List<string>();

        // An institution value of exactly "B1" is left out of the name.
        if (!string.IsNullOrEmpty(institution) && institution != "B1")
            parts.Add(institution);

        if (!string.IsNullOrEmpty(accountType))
            parts.Add(accountType);

        if (!string.IsNullOrEmpty(last4))
            parts.Add($"****{last4}");

        return parts.Count > 0 ? string.Join(" ", parts) : "Imported Account";
    }

    /// <summary>
    /// Row numbers start at 1 and follow the document order of STMTTRN elements. If XDocument.Parse
    /// throws, the list holds a single Invalid entry with row 0. Errors within a row are caught
    /// inside ParseTransaction and do not stop the loop.
    /// </summary>
    private static List<ParsedTransaction> ParseXmlFormat(string content)
    {
        var transactions = new List<ParsedTransaction>();
        var rowNumber = 0;

        try
        {
            var doc = XDocument.Parse(content);
            var stmtTrns = doc.Descendants("STMTTRN");

            foreach (var element in stmtTrns)
            {
                rowNumber++;
                var transaction = ParseTransaction(element, rowNumber);
                transactions.Add(transaction);
            }
        }
        catch (Exception ex)
        {
            transactions.Add(ParsedTransaction.Invalid(0, $"Failed to parse XML: {ex.Message}"));
        }

        return transactions;
    }

    /// <summary>
    /// Runs the same loop as ParseXmlFormat over the converted text. If the converted text is still
    /// not well-formed XML, the result is one Invalid row 0 carrying the parser's message.
    /// </summary>
    private static List<ParsedTransaction> ParseSgmlFormat(string content)
    {
        var transactions = new List<ParsedTransaction>();

        // Convert SGML to XML-like structure for easier parsing
        var xmlContent = ConvertSgmlToXml(content);

        try
        {
            var doc = XDocument.Parse(xmlContent);
            var stmtTrns = doc.Descendants("STMTTRN");
            var rowNumber = 0;

            foreach (var element in stmtTrns)
            {
                rowNumber++;
                var transaction = ParseTransaction(element, rowNumber);
                transactions.Add(transaction);
            }
        }
        catch (Exception ex)
        {
            transactions.Add(ParsedTransaction.Invalid(0, $"Failed to parse SGML: {ex.Message}"));
        }

        return transactions;
    }

    /// <summary>
    /// Rewrites OFX v1 SGML, where leaf elements may lack closing tags, into XML that
    /// XDocument.Parse accepts. Leaf tags become one-line elements with escaped values, and
    /// aggregate tags are tracked on a stack. Tag names are upper-cased, so the element-name
    /// lookups elsewhere also match lowercase input.
    /// </summary>
    private static string ConvertSgmlToXml(string sgml)
    {
        // Find the OFX start
        var startIndex = sgml.IndexOf("<OFX>", StringComparison.OrdinalIgnoreCase);
        if (startIndex == -1)
            startIndex = sgml.IndexOf("<ofx>", StringComparison.OrdinalIgnoreCase);

        // Text before the first <OFX> tag, such as the header lines, is cut off. When no OFX tag
        // is found, the whole input is kept.
        if (startIndex > 0)
            sgml = sgml[startIndex..];

        // Drop closing tags that directly follow a value, then put every tag on its own line
        sgml = Regex.Replace(sgml, @"(<([A-Z0-9_.]+)>[ \t]*[^<\s][^<\r\n]*)</\2>", "$1", RegexOptions.IgnoreCase);
        // The previous replacement strips a closing tag that directly follows a value, so
        // "<NAME>Cafe</NAME>" becomes "<NAME>Cafe" and is closed again uniformly later. This
        // replacement moves every tag onto its own line, so "<STMTTRN><TRNTYPE>DEBIT" becomes two
        // lines. A closing tag after an empty value, as in "<MEMO></MEMO>", is kept and later pops
        // its own opening tag.
        sgml = Regex.Replace(sgml, @"\s*<(?=/?[A-Z0-9_.]+>)", "\n<", RegexOptions.IgnoreCase);

        // Process line by line
        var lines = sgml.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        // sb collects the output lines, and openTags holds aggregate tags that were opened on
        // their own line and not yet closed.
        var sb = new StringBuilder();
        var openTags = new Stack<string>();

        foreach (var line in lines)
        {
            var trimmed = line.Trim();
            if (string.IsNullOrEmpty(trimmed))
                continue;

            // Check if it's a value element (tag followed by content on same line)
            var valueMatch = Regex.Match(trimmed, @"^<([A-Z0-9_.]+)>(.+)$", RegexOptions.IgnoreCase);
            // A tag followed by text on the same line is a leaf. For example, "<TRNAMT>-12.50" is
            // written as "<TRNAMT>-12.50</TRNAMT>" and never goes on the stack.
            if (valueMatch.Success)
            {
                var tag = valueMatch.Groups[1].Value.ToUpperInvariant();
                var value = valueMatch.Groups[2].Value.Trim();

                // Convert dots to XML-safe names
                var xmlTag = tag.Replace(".", "_");
                sb.AppendLine($"<{xmlTag}>{EscapeXml(value)}</{xmlTag}>");
            }
            // Check if it's an opening tag (no closing on same line)
            else if (Regex.IsMatch(trimmed, @"^<([A-Z0-9_.]+)>$", RegexOptions.IgnoreCase))
            {
                // A bare opening tag starts an aggregate such as STMTTRN. It is pushed so that it
                // can still be closed at the end if the file never closes it.
                var tag = Regex.Match(trimmed, @"^<([A-Z0-9_.]+)>$", RegexOptions.IgnoreCase).Groups[1].Value;
                var xmlTag = tag.ToUpperInvariant().Replace(".", "_");
                sb.AppendLine($"<{xmlTag}>");
                openTags.Push(xmlTag);
            }
            // Check if it's a closing tag
            else if (Regex.IsMatch(trimmed, @"^</([A-Z0-9_.]+)>$", RegexOptions.IgnoreCase))
            {
                var tag = Regex.Match(trimmed, @"^</([A-Z0-9_.]+)>$", RegexOptions.IgnoreCase).Groups[1].Value;
                var xmlTag = tag.ToUpperInvariant().Replace(".", "_");
                sb.AppendLine($"</{xmlTag}>");

                // The stack pops only when the closing tag matches its top entry. A mismatched
                // closing tag is still written out but leaves the stack unchanged.
                if (openTags.Count > 0 && openTags.Peek() == xmlTag)
                    openTags.Pop();
            }
            else
            {
                // Pass through anything else
                sb.AppendLine(trimmed);
            }
        }

        // Close any remaining open tags (SGML doesn't require closing tags)
        while (openTags.Count > 0)
        {
            // Remaining aggregates are closed innermost first, so "<OFX>" then "<BANKMSGSRSV1>"
            // with no closing tags end as "</BANKMSGSRSV1>" then "</OFX>".
            var tag = openTags.Pop();
            sb.AppendLine($"</{tag}>");
        }

        return sb.ToString();
    }

    private static string EscapeXml(string value)
    {
        // An ampersand that does not already start an entity reference becomes &amp;, so "A&B"
        // gives "A&amp;B" while "&amp;" stays as is. Angle brackets and quotes are escaped
        // afterwards.
        return Regex.Replace(value, @"&(?!(?:amp|lt|gt|quot|apos|#[0-9]+|#x[0-9A-Fa-f]+);)", "&amp;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;")
            .Replace("\"", "&quot;")
            .Replace("'", "&apos;");
    }

    /// <summary>
    /// Any exception while reading the element becomes an Invalid row with the same row number, so
    /// one bad STMTTRN never aborts the whole file.
    /// </summary>
    private static ParsedTransaction ParseTransaction(XElement element, int rowNumber)
    {
        try
        {
            var dtPosted = element.Element("DTPOSTED")?.Value;
            var trnAmt = element.Element("TRNAMT")?.Value;
            var name = element.Element("NAME")?.Value;
            var memo = element.Element("MEMO")?.Value;
            // NAME is the payee when present. Otherwise MEMO becomes the payee and the memo field
            // is left empty, so the text is not repeated in both.
            var originalPayee = !string.IsNullOrWhiteSpace(name) ? name : memo;
            var originalMemo = !string.IsNullOrWhiteSpace(name) ? memo : null;
            var fitId = element.Element("FITID")?.Value;
            var checkNum = element.Element("CHECKNUM")?.Value;
            var trnType = element.Element("TRNTYPE")?.Value;

            // Validate required fields
            if (string.IsNullOrWhiteSpace(dtPosted))
                return ParsedTransaction.Invalid(rowNumber, "Missing required field: DTPOSTED");

            // The checks run in this order: DTPOSTED, TRNAMT, payee, date format, amount format.
            // Only the first failure is reported.
            if (string.IsNullOrWhiteSpace(trnAmt))
                return ParsedTransaction.Invalid(rowNumber, "Missing required field: TRNAMT");

            if (string.IsNullOrWhiteSpace(originalPayee))
                return ParsedTransaction.Invalid(rowNumber, "Missing required field: NAME or MEMO");

            // Parse date (OFX format: YYYYMMDDHHMMSS[.XXX][TZ:tz])
            var date = ParseOfxDate(dtPosted);
            // ParseOfxDate returns null both for unreadable text and for impossible dates such as
            // month 13.
            if (date == null)
                return ParsedTransaction.Invalid(rowNumber, $"Invalid date format: {dtPosted}");

            // Parse amount
            if (!decimal.TryParse(trnAmt, NumberStyles.Currency, CultureInfo.InvariantCulture, out var amount))
                return ParsedTransaction.Invalid(rowNumber, $"Invalid amount format: {trnAmt}");

            // Detect transfers
            var (isTransfer, detectedTransferAccount) = DetectTransfer(trnType, originalPayee!, originalMemo);

            // Create transaction
            return ParsedTransaction.Valid(
                rowNumber: rowNumber,
                date: date.Value,
                amount: amount,
                payee: originalPayee.Trim(),
                memo: originalMemo?.Trim(),
                checkNumber: checkNum?.Trim(),
                importId: fitId?.Trim(),
                transactionType: trnType?.Trim(),
                isTransfer: isTransfer,
                transferAccountName: detectedTransferAccount);
        }
        catch (Exception ex)
        {
            return ParsedTransaction.Invalid(rowNumber, $"Error parsing transaction: {ex.Message}");
        }
    }

    #region Transfer Detection

    /// <summary>
    /// Detects if a transaction is a transfer between accounts.
    /// </summary>
    private static (bool IsTransfer, string? DetectedAccount) DetectTransfer(string? trnType, string payee, string? memo)
    {
        // Check OFX type - XFER is explicitly a transfer
        if (trnType?.Equals("XFER", StringComparison.OrdinalIgnoreCase) == true)
        {
            // An XFER type counts as a transfer without any text check. The account name is taken
            // from the payee first, then from the memo.
            var account = ExtractAccountFromPayee(payee) ?? ExtractAccountFromPayee(memo);
            return (true, account);
        }

        // Check for common transfer patterns in payee/memo
        var payeeUpper = payee?.ToUpperInvariant() ?? "";
        // Payee and memo are upper-cased and joined with a space, so each pattern below is checked
        // against both fields at once regardless of case.
        var memoUpper = memo?.ToUpperInvariant() ?? "";
        var combined = payeeUpper + " " + memoUpper;

        string[] transferPatterns = [
            "TRANSFER FROM", "TRANSFER TO", "ONLINE TRANSFER", "MOBILE TRANSFER",
            "INTERNAL TRANSFER", "ZELLE", "VENMO", "CASH APP", "PAYPAL TRANSFER"
        ];

        foreach (var pattern in transferPatterns)
        {
            if (combined.Contains(pattern))
            {
                var account = ExtractAccountFromPayee(payee) ?? ExtractAccountFromPayee(memo);
                return (true, account);
            }
        }

        // Check for credit card payment patterns (payments to credit cards)
        if (combined.Contains("PAYMENT THANK YOU") || combined.Contains("AUTOPAY") ||
            combined.Contains("ACH PAYMENT"))
        {
            // Card-payment phrases mark a transfer with no account name. They are checked after
            // the general patterns, so "AUTOPAY TRANSFER TO X" takes the earlier branch and still
            // tries to extract an account.
            return (true, null); // Will need matching to actual credit card account
        }

        return (false, null);
    }

    /// <summary>
    /// Extracts account name/number from transaction text.
    /// </summary>
    private static string? ExtractAccountFromPayee(string? text)
    {
        // Null or empty text gives null, which lets callers chain the payee and memo attempts with
        // ??.
        if (string.IsNullOrEmpty(text))
            return null;

        // Common patterns for transfer account references
        string[] patterns =
        [
            // "Transfer to/from MOBILE BANK SAVINGS ******3616"
            @"(?:FROM|TO)\s+(\w+(?:\s+\w+)?)\s*(?:\*{4}\d{4})?",
            @"(?:SAVINGS|CHECKING|MONEY\s*MARKET|CREDIT\s*CARD)(?:\s+\*{4}(\d{4}))?"
        ];

        // The first pattern takes one or two words after FROM or TO, so "Transfer to MAIN SAVINGS
        // ****1234" gives "MAIN SAVINGS". Only if that fails does the second pattern apply, and
        // its group holds just the four digits after ****: "CHECKING ****1234" gives "1234".
        // "CHECKING" alone gives an empty string rather than null, since each pattern defines
        // exactly one group.
        foreach (var pattern in patterns)
        {
            var match = Regex.Match(text, pattern, RegexOptions.IgnoreCase);
            if (match.Success && match.Groups.Count > 1)
            {
                return match.Groups[1].Value.Trim();
            }
        }

        return null;
    }

    #endregion

    /// <summary>
    /// Keeps only the calendar date; the time and any bracketed zone are dropped without
    /// conversion. For example, "20240115233000.000[-5:EST]" gives 2024-01-15. Null or empty input
    /// gives null.
    /// </summary>
    private static DateOnly? ParseOfxDate(string? dateString)
    {
        if (string.IsNullOrEmpty(dateString))
            return null;

        // Strip timezone if present
        var bracketIndex = dateString.IndexOf('[');
        if (bracketIndex > 0)
            dateString = dateString[..bracketIndex];

        // Try each format
        foreach (var format in DateFormats)
        {
            var cleanFormat = format.Replace("[z:Z]", "");
            if (DateTime.TryParseExact(dateString, cleanFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var result))
            {
                return DateOnly.FromDateTime(result);
            }
        }

        // Try basic parsing as fallback
        if (dateString.Length >= 8 &&
            int.TryParse(dateString[..4], out var year) &&
            int.TryParse(dateString[4..6], out var month) &&
            int.TryParse(dateString[6..8], out var day))
        {
            // This is the fallback for lengths no format fits, such as "202401151200", whose first
            // eight digits are read as year, month and day. The DateOnly constructor throws for
            // values such as day 32, and that case becomes null.
            try
            {
                return new DateOnly(year, month, day);
            }
            catch
            {
                return null;
            }
        }

        return null;
    }
}
