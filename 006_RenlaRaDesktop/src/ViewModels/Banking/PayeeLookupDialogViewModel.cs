/*
 * Asks every available AI chat provider, in parallel, to identify a bank transaction and suggest a
 * category, then shows each answer and a majority consensus. QueryAllProvidersAsync loads the
 * category list, adds one PayeeLookupResult row per provider and fills each row through
 * QueryProviderAsync and ParseResponse. ComputeConsensus runs only after every provider has
 * finished. The apply commands turn a suggested category name into a real category through
 * ResolveOrCreateCategoryAsync, which may open a resolve dialog, and report it through
 * OnCategoryApplied. The cached category list and a single cancellation source are shared by all
 * of these steps; Cleanup is meant to run last.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Categories.Queries.GetCategoryLookup;
using RenlaRa.Desktop.Views.Banking;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class PayeeLookupDialogViewModel : ObservableObject
{
    private readonly IChatAIService _chatAIService;
    private readonly IMediator _mediator;
    /// <summary>
    /// One token source covers the dialog's whole lifetime, so Close cancels every in-flight
    /// provider request and category lookup at once.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Null until first loaded. It is reloaded after a resolve dialog returns a category, so a
    /// newly created category can be matched by later applies.
    /// </summary>
    private IReadOnlyList<CategoryLookupDto>? _categories;

    public string PayeeName { get; }
    public string? Memo { get; }
    public string QueryText { get; }

    [ObservableProperty]
    private string _statusMessage = "Querying AI providers...";

    [ObservableProperty]
    private bool _hasNoProviders;

    [ObservableProperty]
    private string? _consensusCategory;

    [ObservableProperty]
    private string? _consensusDescription;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowConsensusApplyButton))]
    private bool _hasConsensus;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowConsensusApplyButton))]
    private bool _isConsensusApplied;

    /// <summary>
    /// Both backing fields notify this property, so the button hides as soon as the consensus is
    /// applied.
    /// </summary>
    public bool ShowConsensusApplyButton => HasConsensus && !IsConsensusApplied;

    public ObservableCollection<PayeeLookupResult> Results { get; } = [];

    /// <summary>
    /// Receives the chosen category's id and its full " &gt; " separated path.
    /// </summary>
    public Action<Guid, string>? OnCategoryApplied { get; set; }
    public event EventHandler? CloseRequested;
    public Window? OwnerWindow { get; set; }

    public string? BankDescription { get; }

    public PayeeLookupDialogViewModel(
        IChatAIService chatAIService,
        IMediator mediator,
        string payeeName,
        string? memo,
        string? bankDescription = null)
    {
        _chatAIService = chatAIService;
        _mediator = mediator;
        PayeeName = payeeName;
        Memo = memo;
        BankDescription = bankDescription;
        // The memo is joined only when non-blank; for example, payee "SQ *CAFE" with memo "Lunch"
        // gives "SQ *CAFE — Lunch", and a blank memo gives "SQ *CAFE".
        var parts = new List<string> { payeeName };
        if (!string.IsNullOrWhiteSpace(memo)) parts.Add(memo);
        QueryText = string.Join(" — ", parts);
    }

    public async Task QueryAllProvidersAsync()
    {
        try
        {
            _categories = await _mediator.Send(
                new GetCategoryLookupQuery(ExpenseOnly: false), _cts.Token);
        }
        catch
        {
            // Any load failure leaves an empty, non-null list. Later matching then finds nothing
            // and falls through to the resolve dialog.
            _categories = Array.Empty<CategoryLookupDto>();
        }

        // Only providers that report themselves available get a row and a request.
        var statuses = _chatAIService.GetProviderStatuses()
            .Where(s => s.IsAvailable)
            .ToList();

        // With no provider the method stops here, so Results stays empty, no consensus is computed
        // and the status never reaches "All providers responded."
        if (statuses.Count == 0)
        {
            HasNoProviders = true;
            StatusMessage = "No AI providers are configured. Go to Settings > AI to set up a provider.";
            return;
        }

        foreach (var status in statuses)
        {
            // Rows are added before any request starts, so each provider appears in the list while
            // its answer is pending.
            Results.Add(new PayeeLookupResult
            {
                Provider = status.Provider,
                ProviderName = status.DisplayName
            });
        }

        // Build a factual context message for the model
        var userMessage = new System.Text.StringBuilder();
        // The payee line is always sent; the bank text and memo lines are added only when
        // non-blank, each on its own line in quotes.
        userMessage.Append("What is this transaction?\n");
        userMessage.Append($"Payee: \"{PayeeName}\"");
        if (!string.IsNullOrWhiteSpace(BankDescription))
        {
            userMessage.Append($"\nBank transaction: \"{BankDescription}\"");
        }
        if (!string.IsNullOrWhiteSpace(Memo))
        {
            userMessage.Append($"\nMemo: \"{Memo}\"");
        }

        // Every provider gets the same message concurrently. QueryProviderAsync catches its own
        // exceptions, including cancellation, so WhenAll completes normally once every request
        // ends.
        var tasks = Results.Select(result => QueryProviderAsync(result, userMessage.ToString())).ToArray();
        await Task.WhenAll(tasks);

        ComputeConsensus();
        StatusMessage = "All providers responded.";
    }

    private async Task QueryProviderAsync(PayeeLookupResult result, string userMessage)
    {
        try
        {
            var response = await _chatAIService.GenerateResponseAsync(
                result.Provider, SystemPrompt, userMessage, _cts.Token);

            // IsLoading is cleared on every path: success, provider error, cancellation and
            // exception.
            result.IsLoading = false;

            if (response.Success)
            {
                var (description, suggestedCategory) = ParseResponse(response.Content);
                result.IsSuccess = true;
                result.Content = description;
                result.SuggestedCategory = suggestedCategory;
            }
            else
            {
                result.IsSuccess = false;
                result.ErrorMessage = response.ErrorMessage ?? "Unknown error";
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation sets a message but leaves IsSuccess unchanged.
            result.IsLoading = false;
            result.ErrorMessage = "Cancelled";
        }
        catch (Exception ex)
        {
            result.IsLoading = false;
            result.IsSuccess = false;
            result.ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// The reply must be a JSON object with "description" and "category", the two fields
    /// ParseResponse reads.
    /// </summary>
    private const string SystemPrompt =
        """
        You are a financial research assistant analyzing a single bank or credit-card transaction. Identify both WHO the merchant is AND WHAT type of charge this likely is (purchase, subscription, membership, fee, refund, transfer, etc.).

        You will receive:
        - "Payee": the name shown on the statement (often cryptic, e.g. "AMZN MKTPL*BD8KQ5680", "SQ *COFFEE SHOP", "TST* PIZZA").
        - Optionally "Bank transaction": the raw statement text.
        - Optionally "Memo": extra context (e.g. a line-item description from an Amazon order).

        Decoding hints — apply when the text matches, do not invent specifics that are not implied:
        - "AMZN MKTPL", "AMAZON.COM", "AMAZON MKTPL" -> Amazon Marketplace purchase.
        - "AMAZON PRIME", "AMZN PRIME", "Prime Membership" -> Amazon Prime subscription (recurring monthly or annual).
        - "AMAZON BUSINESS PRIME", "AMZN BUSINESS PRIME", or memo containing "Business Prime Membership" -> Amazon Business Prime, Amazon's paid annual membership for business buyers (tiers: Essentials ~$69/yr up to Enterprise ~$10,099/yr).
        - "SQ *<name>" -> Square payment processor; the merchant after the asterisk is the actual payee.
        - "TST* <name>" -> Toast point-of-sale system, typically a restaurant or cafe.
        - "PAYPAL *<name>", "PYPL *<name>" -> PayPal payment to <name>.
        - "NETFLIX", "SPOTIFY", "HULU", "DISNEY+", "APPLE.COM/BILL", "GOOGLE *YouTubePremium", "ADOBE *", "MICROSOFT*OFFICE", "MSFT *" -> recurring digital subscription.
        - Keywords "MEMBERSHIP", "SUBSCRIPTION", "MONTHLY", "ANNUAL FEE", "AUTO PAY" -> recurring service.
        - "SHELL", "EXXON", "CHEVRON", "BP", "MOBIL", "SUNOCO" -> fuel station.

        Respond in strict JSON with these fields:
        - "description": 2-4 sentences. Cover the merchant AND the type of charge. If the payee is cryptic and you genuinely cannot decode it, say so plainly rather than guessing.
        - "category": ONE concise category name suitable for personal or small-business accounting. Use natural names — examples: "Subscriptions", "Memberships & Dues", "Software", "Office Supplies", "Shipping", "Groceries", "Dining", "Gas & Fuel", "Travel", "Utilities", "Entertainment", "Healthcare", "Insurance", "Bank Fees", "Income". Pick the best fit for the actual transaction TYPE (e.g. an Amazon Business Prime fee is "Memberships & Dues", not "Office Supplies").

        Output ONLY the JSON object. No markdown code fences, no extra commentary.

        Example: {"description": "Amazon Business Prime is Amazon's annual paid membership for business buyers, providing free shipping on eligible orders, business-only pricing, and procurement tools. This charge appears to be the recurring membership fee.", "category": "Memberships & Dues"}
        """;

    /// <summary>
    /// Falls back to the raw reply as the description, with no category, whenever the JSON cannot
    /// be used.
    /// </summary>
    private static (string Description, string? SuggestedCategory) ParseResponse(string content)
    {
        try
        {
            var json = content.Trim();
            int first = json.IndexOf('{');
            int last = json.LastIndexOf('}');
            // Slicing from the first '{' to the last '}' tolerates code fences or text around the
            // object; for example, "```json {\"description\":\"x\",\"category\":\"Dining\"} ```"
            // yields ("x", "Dining"). With no brace pair the raw text is returned.
            if (first < 0 || last <= first) return (content, null);
            json = json.Substring(first, last - first + 1);

            using var doc = JsonDocument.Parse(json);
            // A missing or null "description" keeps the whole reply as the description.
            var description = doc.RootElement.TryGetProperty("description", out var d)
                ? d.GetString() ?? content
                : content;
            var category = doc.RootElement.TryGetProperty("category", out var c)
                ? c.GetString()
                : null;
            return (description, category);
        }
        catch
        {
            // Invalid JSON, or a "category" that is not a string (GetString then throws), also
            // lands here.
            return (content, null);
        }
    }

    private void ComputeConsensus()
    {
        // Only successful rows with a non-empty category vote; with none, HasConsensus stays
        // false.
        var successfulResults = Results.Where(r => r.IsSuccess && !string.IsNullOrEmpty(r.SuggestedCategory)).ToList();
        if (successfulResults.Count == 0)
        {
            return;
        }

        // Votes are grouped case-insensitively and the largest group wins. OrderByDescending is
        // stable, so on a tie the group seen first in Results order wins. For example, "Dining",
        // "dining" and "Groceries" give the "dining" group with two votes.
        var categoryGroups = successfulResults
            .GroupBy(r => r.SuggestedCategory!.ToLowerInvariant())
            .OrderByDescending(g => g.Count());

        var primaryGroup = categoryGroups.First();
        // The winning name keeps the casing of the first row in its group, "Dining" in the example
        // above.
        ConsensusCategory = primaryGroup.First().SuggestedCategory;

        // The descriptions come from every successful row, not just the winning group, with exact
        // duplicates removed and joined by spaces.
        var descriptions = successfulResults.Select(r => r.Content).Distinct();
        ConsensusDescription = string.Join(" ", descriptions);

        HasConsensus = true;
    }

    [RelayCommand]
    private async Task ApplyCategoryAsync(PayeeLookupResult result)
    {
        if (result?.SuggestedCategory == null) return;

        var categoryResult = await ResolveOrCreateCategoryAsync(result.SuggestedCategory);
        if (categoryResult != null)
        {
            // Marks only this provider's row; the consensus button is unaffected.
            result.IsCategoryApplied = true;
            OnCategoryApplied?.Invoke(categoryResult.Value.Id, categoryResult.Value.Path);
        }
    }

    [RelayCommand]
    private async Task ApplyConsensusCategoryAsync()
    {
        if (ConsensusCategory == null) return;

        var categoryResult = await ResolveOrCreateCategoryAsync(ConsensusCategory);
        if (categoryResult != null)
        {
            IsConsensusApplied = true;
            OnCategoryApplied?.Invoke(categoryResult.Value.Id, categoryResult.Value.Path);
        }
    }

    /// <summary>
    /// Tries an exact leaf match, then a near match, then the resolve dialog. It returns the
    /// category's id and full path, or null on cancel or any error, in which case the callers do
    /// nothing.
    /// </summary>
    private async Task<(Guid Id, string Path)?> ResolveOrCreateCategoryAsync(string suggestedName)
    {
        try
        {
            if (_categories == null)
            {
                _categories = await _mediator.Send(
                    new GetCategoryLookupQuery(ExpenseOnly: false), _cts.Token);
            }

            // The leaf is the last " > " segment, so "Business > Memberships & Dues" matches a
            // suggestion of "memberships & dues".
            var exact = _categories.FirstOrDefault(c =>
                c.Name.Split(" > ").Last().Equals(suggestedName, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
            {
                return (exact.Id, exact.Name);
            }

            CategoryLookupDto? near = null;
            double nearScore = 0;
            foreach (var c in _categories)
            {
                var leaf = c.Name.Split(" > ").Last();
                double score = CategoryResolveDialogViewModel.ComputeJaroWinklerSimilarity(
                    suggestedName.ToLowerInvariant(), leaf.ToLowerInvariant());
                // The 0.98 threshold accepts only near-identical spellings. The strict > keeps the
                // first category when scores are equal.
                if (score >= 0.98 && score > nearScore)
                {
                    nearScore = score;
                    near = c;
                }
            }

            if (near != null)
            {
                return (near.Id, near.Name);
            }

            var result = await ShowCategoryResolveDialogAsync(suggestedName);
            if (result != null)
            {
                // A category may have been created in the dialog, so the cache is refreshed.
                _categories = await _mediator.Send(
                    new GetCategoryLookupQuery(ExpenseOnly: false), _cts.Token);
            }
            return result;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Shows the dialog modally when an owner window is set; otherwise it is shown modelessly and
    /// awaited through its Closed event. A result is returned only if the dialog was accepted with
    /// both an id and a path.
    /// </summary>
    private async Task<(Guid Id, string Path)?> ShowCategoryResolveDialogAsync(string suggestedName)
    {
        if (_categories == null)
        {
            _categories = await _mediator.Send(
                new GetCategoryLookupQuery(ExpenseOnly: false), _cts.Token);
        }

        var vm = new CategoryResolveDialogViewModel(_mediator, suggestedName, _categories);
        var dialog = new CategoryResolveDialog { DataContext = vm };

        var owner = OwnerWindow;
        if (owner != null)
        {
            await dialog.ShowDialog(owner);
        }
        else
        {
            var closed = new TaskCompletionSource();
            dialog.Closed += (_, _) => closed.TrySetResult();
            dialog.Show();
            await closed.Task;
        }

        if (vm.IsAccepted && vm.ResultCategoryId.HasValue && vm.ResultCategoryPath != null)
        {
            return (vm.ResultCategoryId.Value, vm.ResultCategoryPath);
        }

        return null;
    }

    [RelayCommand]
    private void Close()
    {
        // Requests are cancelled before the view is asked to close, so pending provider calls end
        // as "Cancelled".
        _cts.Cancel();
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    public void Cleanup()
    {
        // After disposal the token source cannot be used, so no query or apply should run after
        // Cleanup.
        _cts.Cancel();
        _cts.Dispose();
    }
}
