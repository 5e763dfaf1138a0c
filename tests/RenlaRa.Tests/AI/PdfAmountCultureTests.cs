using System.Globalization;
using System.Text.Json;
using RenlaRa.Infrastructure.AI.PdfExtraction;
using Xunit;

namespace RenlaRa.Tests.AI;

/// <summary>
/// Amounts the PDF extractor sends as text ("$1,234.56"), read on a machine whose culture writes
/// the decimal mark as a comma.
/// </summary>
public class PdfAmountCultureTests
{
    [Fact]
    public void Extracted_amount_text_keeps_its_cents_under_a_decimal_comma_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            var row = JsonSerializer.Deserialize<PdfExtractedTransaction>("""{"Amount": "-$45.99", "Balance": "$1,234.56"}""")!;

            Assert.Equal((-45.99m, 1234.56m), (row.Amount, row.Balance));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void A_debit_written_in_parentheses_reads_as_a_negative_amount()
    {
        var row = JsonSerializer.Deserialize<PdfExtractedTransaction>("""{"Amount": "($45.99)", "Balance": "(1,234.56)"}""")!;

        Assert.Equal((-45.99m, -1234.56m), (row.Amount, row.Balance));
    }
}
