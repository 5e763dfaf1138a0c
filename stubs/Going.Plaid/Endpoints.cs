// Stand-in for the Going.Plaid package's request and response types, one namespace per Plaid
// endpoint group, written from the calls in 010_RenlaRaInfrastructureBanking/src/Plaid; not the
// real library.
using Going.Plaid.Entity;

namespace Going.Plaid.Link
{
    /// <summary>POST /link/token/create. AccessToken (from RequestBase) selects update mode.</summary>
    public class LinkTokenCreateRequest : RequestBase
    {
        /// <summary>
        /// Only the members RenlaRa sets are declared. Going.Plaid's request has more of Plaid's
        /// link token fields, such as Webhook and RedirectUri.
        /// </summary>
        public string ClientName { get; set; } = string.Empty;
        public LinkTokenCreateRequestUser User { get; set; } = new();
        public IReadOnlyList<Products>? Products { get; set; }
        public IReadOnlyList<CountryCode> CountryCodes { get; set; } = [];
        public Language Language { get; set; }
    }

    public class LinkTokenCreateResponse : ResponseBase
    {
        public string? LinkToken { get; init; }
        public DateTimeOffset Expiration { get; init; }
    }
}

namespace Going.Plaid.Item
{
    /// <summary>POST /item/public_token/exchange.</summary>
    public class ItemPublicTokenExchangeRequest : RequestBase
    {
        public string PublicToken { get; set; } = string.Empty;
    }

    public class ItemPublicTokenExchangeResponse : ResponseBase
    {
        public string AccessToken { get; init; } = string.Empty;
        public string ItemId { get; init; } = string.Empty;
    }
}

namespace Going.Plaid.Accounts
{
    /// <summary>POST /accounts/get.</summary>
    public class AccountsGetRequest : RequestBase
    {
    }

    public class AccountsGetResponse : ResponseBase
    {
        public IReadOnlyList<Account> Accounts { get; init; } = [];
        public Entity.Item? Item { get; init; }
    }
}

namespace Going.Plaid.Transactions
{
    /// <summary>POST /transactions/get: dates are inclusive, Options pages the result.</summary>
    public class TransactionsGetRequest : RequestBase
    {
        public DateOnly StartDate { get; set; }
        public DateOnly EndDate { get; set; }
        public TransactionsGetRequestOptions? Options { get; set; }
    }

    /// <summary>
    /// Only Count and Offset are declared here. Going.Plaid's options type has further Plaid
    /// options, such as AccountIds.
    /// </summary>
    public class TransactionsGetRequestOptions
    {
        public int? Count { get; set; }
        public int? Offset { get; set; }
    }

    public class TransactionsGetResponse : ResponseBase
    {
        public IReadOnlyList<Account> Accounts { get; init; } = [];
        public IReadOnlyList<Transaction> Transactions { get; init; } = [];
        public int TotalTransactions { get; init; }
        public Entity.Item? Item { get; init; }
    }
}

namespace Going.Plaid.Investments
{
    /// <summary>POST /investments/holdings/get.</summary>
    public class InvestmentsHoldingsGetRequest : RequestBase
    {
    }

    public class InvestmentsHoldingsGetResponse : ResponseBase
    {
        public IReadOnlyList<InvestmentAccount>? Accounts { get; init; }
        public IReadOnlyList<Holding>? Holdings { get; init; }
        public IReadOnlyList<Security>? Securities { get; init; }
    }

    /// <summary>POST /investments/transactions/get: dates are inclusive, Options pages the result.</summary>
    public class InvestmentsTransactionsGetRequest : RequestBase
    {
        public DateOnly StartDate { get; set; }
        public DateOnly EndDate { get; set; }
        public InvestmentsTransactionsGetRequestOptions? Options { get; set; }
    }

    public class InvestmentsTransactionsGetRequestOptions
    {
        public int? Count { get; set; }
        public int? Offset { get; set; }
    }

    public class InvestmentsTransactionsGetResponse : ResponseBase
    {
        public IReadOnlyList<InvestmentTransaction>? InvestmentTransactions { get; init; }
        public int TotalInvestmentTransactions { get; init; }
    }
}

namespace Going.Plaid.Institutions
{
    /// <summary>POST /institutions/get_by_id.</summary>
    public class InstitutionsGetByIdRequest : RequestBase
    {
        public string InstitutionId { get; set; } = string.Empty;
        public IReadOnlyList<CountryCode> CountryCodes { get; set; } = [];
    }

    public class InstitutionsGetByIdResponse : ResponseBase
    {
        public Institution? Institution { get; init; }
    }
}
