using System.Globalization;
using RenlaRa.Desktop.Converters;
using Xunit;

namespace RenlaRa.Tests.Desktop.Controls;

/// <summary>
/// Amounts typed under a culture that writes the decimal mark as a comma, read back the way the
/// bindings read them.
/// </summary>
public class CommaDecimalCultureTests
{
    [Fact]
    public void Amount_filter_typed_with_decimal_comma_keeps_its_cents()
    {
        // The transaction filter's min/max boxes bind through NullableDecimalConverter, and the
        // binding passes the current culture.
        var converter = new NullableDecimalConverter();

        var amount = converter.ConvertBack("12,50", typeof(decimal?), null, CultureInfo.GetCultureInfo("de-DE"));

        Assert.Equal(12.50m, amount);
    }
}
