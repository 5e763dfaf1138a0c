using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Customers;

/// <summary>
/// Value object representing a mailing or shipping address.
/// </summary>
/// <remarks>
/// <para>
/// Address is an immutable value object that encapsulates a physical location.
/// It supports standard US address formatting while being flexible enough for
/// international use through the Country field.
/// </para>
/// <para>
/// Per the lightweight aggregate design, Address lives as an owned entity within
/// the Customer aggregate. It does not have its own identity or lifecycle outside
/// the Customer context.
/// </para>
/// </remarks>
public sealed record Address : ValueObject
{
    private readonly string _line1;
    private readonly string? _line2;
    private readonly string _city;
    private readonly string _state;
    private readonly string _postalCode;
    private readonly string _country;

    /// <summary>
    /// Gets the first line of the address, typically street number and name.
    /// </summary>
    public string Line1 => _line1;

    /// <summary>
    /// Gets the second line of the address (suite, apartment, unit number). Optional.
    /// </summary>
    public string? Line2 => _line2;

    /// <summary>
    /// Gets the city name.
    /// </summary>
    public string City => _city;

    /// <summary>
    /// Gets the state or province name (e.g., "CA", "NY", "ON").
    /// </summary>
    public string State => _state;

    /// <summary>
    /// Gets the postal code or ZIP code.
    /// </summary>
    public string PostalCode => _postalCode;

    /// <summary>
    /// Gets the country name or ISO 3166-1 alpha-2 code.
    /// </summary>
    public string Country => _country;

    /// <summary>
    /// Initializes a new instance of the Address record.
    /// </summary>
    /// <param name="line1">First address line (required).</param>
    /// <param name="city">City name (required).</param>
    /// <param name="state">State or province (required).</param>
    /// <param name="postalCode">Postal code (required).</param>
    /// <param name="line2">Second address line (optional - suite, apt, unit).</param>
    /// <param name="country">Country name or code (defaults to "USA").</param>
    /// <exception cref="DomainException">Thrown when required fields are missing.</exception>
    public Address(
        string line1,
        string city,
        string state,
        string postalCode,
        string? line2 = null,
        string country = "USA")
    {
        // The guards run before trimming, so null or whitespace-only input fails here and never
        // reaches Trim.
        Guard.NotNullOrWhiteSpace(line1, nameof(line1));
        Guard.NotNullOrWhiteSpace(city, nameof(city));
        Guard.NotNullOrWhiteSpace(state, nameof(state));
        Guard.NotNullOrWhiteSpace(postalCode, nameof(postalCode));
        Guard.NotNullOrWhiteSpace(country, nameof(country));

        _line1 = line1.Trim();
        // A whitespace-only second line is stored as null, so an address with no Line2 and one
        // with a blank Line2 compare equal.
        _line2 = string.IsNullOrWhiteSpace(line2) ? null : line2.Trim();
        _city = city.Trim();
        // State and country are upper-cased so "ca" and "CA" give equal records. ToSingleLine and
        // ToMultiLine rely on this when they compare Country with "USA".
        _state = state.Trim().ToUpperInvariant();
        _postalCode = postalCode.Trim();
        _country = country.Trim().ToUpperInvariant();

        // Validate runs on the trimmed, upper-cased fields, so the length limits apply to stored
        // values. Surrounding whitespace never counts toward a limit.
        Validate();
    }

    /// <summary>
    /// Private parameterless constructor for EF Core serialization.
    /// </summary>
    private Address()
    {
        _line1 = string.Empty;
        _city = string.Empty;
        _state = string.Empty;
        _postalCode = string.Empty;
        // The materializer sets the real values after this runs. "USA" matches the public
        // constructor's default, so a row missing a country still formats without a country line.
        _country = "USA";
    }

    /// <inheritdoc/>
    protected override void Validate()
    {
        Guard.MaxLength(Line1, 200, nameof(Line1));
        if (Line2 != null)
        {
            Guard.MaxLength(Line2, 200, nameof(Line2));
        }
        Guard.MaxLength(City, 100, nameof(City));
        Guard.MaxLength(State, 50, nameof(State));
        Guard.MaxLength(PostalCode, 20, nameof(PostalCode));
        Guard.MaxLength(Country, 50, nameof(Country));
    }

    /// <summary>
    /// Formats the address as a single comma-separated line.
    /// </summary>
    /// <returns>A formatted address string.</returns>
    public string ToSingleLine()
    {
        var parts = new List<string> { Line1 };

        if (!string.IsNullOrWhiteSpace(Line2))
            parts.Add(Line2!);

        // City, state and postal code form one part. For example, Springfield, IL, 62701 gives
        // "Springfield, IL 62701".
        parts.Add($"{City}, {State} {PostalCode}");

        // A country of "USA" is left off as the home default. Any other country, including a code
        // such as "US", is printed as an extra part.
        if (Country != "USA")
            parts.Add(Country);

        return string.Join(", ", parts);
    }

    /// <summary>
    /// Formats the address as a multi-line string suitable for mailing labels.
    /// </summary>
    /// <returns>A formatted multi-line address string.</returns>
    public string ToMultiLine()
    {
        var parts = new List<string> { Line1 };

        if (!string.IsNullOrWhiteSpace(Line2))
            parts.Add(Line2!);

        parts.Add($"{City}, {State} {PostalCode}");

        // The same rule as ToSingleLine applies here. Keep the two methods in step so labels and
        // one-line text show the same parts.
        if (Country != "USA")
            parts.Add(Country);

        return string.Join(Environment.NewLine, parts);
    }

    /// <inheritdoc/>
    public override string ToString() => ToSingleLine();

    /// <summary>
    /// Creates an address with required fields only.
    /// </summary>
    /// <param name="line1">Street address.</param>
    /// <param name="city">City.</param>
    /// <param name="state">State.</param>
    /// <param name="postalCode">ZIP code.</param>
    /// <param name="line2">Optional suite/apt number.</param>
    /// <param name="country">Country (defaults to USA).</param>
    /// <returns>A validated Address instance.</returns>
    public static Address Create(
        string line1,
        string city,
        string state,
        string postalCode,
        string? line2 = null,
        string country = "USA")
    {
        return new Address(line1, city, state, postalCode, line2, country);
    }
}
