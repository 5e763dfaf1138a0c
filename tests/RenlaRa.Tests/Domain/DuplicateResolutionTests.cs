/*
 * Checks that the raw-import fingerprint lowercases the payee, drops a trailing ten-digit
 * reference and keeps only the amount's magnitude, so -25.10 appears as 25.
 */
using RenlaRa.Domain.Import;
using Xunit;

namespace RenlaRa.Tests.Domain;

public class DuplicateResolutionTests
{
    [Fact]
    public void A_trailing_ten_digit_reference_does_not_change_the_fingerprint()
    {
        var first = DuplicateResolution.GenerateFingerprintFromRaw("AMAZON MKTPLACE 1234567890", -25.10m);
        var second = DuplicateResolution.GenerateFingerprintFromRaw("AMAZON MKTPLACE 9876543210", -25.10m);

        Assert.Equal("amazon mktplace|25", first);
        Assert.Equal(first, second);
    }
}
