// Stand-in for the Going.Plaid package's entity types, written from the members
// 010_RenlaRaInfrastructureBanking/src/Plaid calls; not the real library.
using System.Text.Json.Serialization;

namespace Going.Plaid.Entity;

/// <summary>Error body Plaid returns with a non-success status.</summary>
public class PlaidError
{
    public string? ErrorType { get; init; }
    public string? ErrorCode { get; init; }
    public string? ErrorMessage { get; init; }
    public string? DisplayMessage { get; init; }
}

/// <summary>
/// Only two products are defined here. Plaid and the library also name others, such as identity,
/// investments and liabilities, which this stub cannot request.
/// </summary>
public enum Products
{
    Transactions,
    Auth
}

/// <summary>
/// Only eight countries are listed. Plaid also accepts others, such as IT, PT and DK, which this
/// stub cannot send.
/// </summary>
public enum CountryCode
{
    [JsonStringEnumMemberName("US")] Us,
    [JsonStringEnumMemberName("GB")] Gb,
    [JsonStringEnumMemberName("ES")] Es,
    [JsonStringEnumMemberName("NL")] Nl,
    [JsonStringEnumMemberName("FR")] Fr,
    [JsonStringEnumMemberName("IE")] Ie,
    [JsonStringEnumMemberName("CA")] Ca,
    [JsonStringEnumMemberName("DE")] De
}

public enum Language
{
    [JsonStringEnumMemberName("en")] English,
    [JsonStringEnumMemberName("fr")] French,
    [JsonStringEnumMemberName("es")] Spanish,
    [JsonStringEnumMemberName("nl")] Dutch,
    [JsonStringEnumMemberName("de")] German
}

/// <summary>
/// Plaid also returns the account types brokerage and other. They have no member here, so
/// JsonStringEnumConverter would throw on them.
/// </summary>
public enum AccountType
{
    Depository,
    Credit,
    Loan,
    Investment
}

/// <summary>
/// A subtype Plaid sends that is missing here, such as credit card, also makes deserialization
/// throw.
/// </summary>
public enum AccountSubtype
{
    Checking,
    Savings,
    [JsonStringEnumMemberName("money market")] MoneyMarket,
    Cd,
    Mortgage,
    Auto,
    Student,
    [JsonStringEnumMemberName("401k")] _401k,
    Ira,
    Brokerage
}

public class LinkTokenCreateRequestUser
{
    public string ClientUserId { get; set; } = string.Empty;
}

public class AccountBalance
{
    public decimal? Current { get; init; }
    public decimal? Available { get; init; }
    public string? IsoCurrencyCode { get; init; }
}

public class Account
{
    public string AccountId { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string? Mask { get; init; }
    public AccountType Type { get; init; }
    public AccountSubtype? Subtype { get; init; }
    public AccountBalance Balances { get; init; } = new();
}

/// <summary>An account as the investments endpoints return it; same fields as Account.</summary>
public class InvestmentAccount : Account
{
}

public class Item
{
    public string? ItemId { get; init; }
    public string? InstitutionId { get; init; }
}

public class Institution
{
    public string InstitutionId { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
}

public class PersonalFinanceCategory
{
    public string? Primary { get; init; }
}

public class Transaction
{
    public string? TransactionId { get; init; }
    public string? AccountId { get; init; }
    public decimal? Amount { get; init; }
    public DateOnly? Date { get; init; }
    public string? MerchantName { get; init; }
    public string? Name { get; init; }
    public bool? Pending { get; init; }
    public string? CheckNumber { get; init; }
    public PersonalFinanceCategory? PersonalFinanceCategory { get; init; }
}

public class Security
{
    public string? SecurityId { get; init; }
    public string? Name { get; init; }
    public string? TickerSymbol { get; init; }
    public string? Isin { get; init; }
    public string? Cusip { get; init; }
    public string? Sedol { get; init; }
    public string? Type { get; init; }
    public decimal? ClosePrice { get; init; }
    public DateOnly? ClosePriceAsOf { get; init; }
    public string? IsoCurrencyCode { get; init; }
    public bool? IsCashEquivalent { get; init; }
}

public class Holding
{
    public string? AccountId { get; init; }
    public string? SecurityId { get; init; }
    public decimal Quantity { get; init; }
    public decimal? CostBasis { get; init; }
    public decimal InstitutionPrice { get; init; }
    public decimal InstitutionValue { get; init; }
    public decimal? VestedQuantity { get; init; }
    public decimal? VestedValue { get; init; }
    public string? IsoCurrencyCode { get; init; }
}

public class InvestmentTransaction
{
    public string? InvestmentTransactionId { get; init; }
    public string? AccountId { get; init; }
    public string? SecurityId { get; init; }
    public DateOnly Date { get; init; }
    public string? Name { get; init; }
    public string Type { get; init; } = string.Empty;
    public string Subtype { get; init; } = string.Empty;
    public decimal Quantity { get; init; }
    public decimal Price { get; init; }
    public decimal Amount { get; init; }
    public decimal? Fees { get; init; }
    public string? IsoCurrencyCode { get; init; }
}
