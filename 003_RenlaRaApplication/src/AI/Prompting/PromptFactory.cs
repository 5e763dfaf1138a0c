/*
 * Builds the system and user messages, plus token limits, temperature and stop sequences, that a
 * language model receives to categorize bank transactions or to propose a category list. Each
 * public categorization entry point switches on PromptMode and hands off to a Local3B or a Cloud
 * builder. Each builder joins a system message (rules, allowed categories, transfer accounts,
 * examples) with a user message that describes one or more transactions, and wraps both in a
 * prompt record sized from the constants below. Discovery mode goes only through
 * BuildDiscoveryPrompt. The class keeps no mutable state, so one instance can be shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Prompting.Models;

namespace RenlaRa.Application.AI.Prompting;

/// <summary>
/// Factory for building optimized prompts based on AI tier (Local 3B vs Cloud Gemini).
/// </summary>
public class PromptFactory : IPromptBuilder
{
    // Configuration constants
    private const int Local3BMaxTokens = 64;
    /// <summary>
    /// Zero temperature keeps the small local model on its most likely tokens; together with the
    /// 64-token cap it leaves room for one short JSON object per transaction.
    /// </summary>
    private const double Local3BTemperature = 0.0;
    /// <summary>
    /// Cloud replies get twice the local token budget per transaction; the batch builders multiply
    /// these per-transaction limits by the batch size.
    /// </summary>
    private const int CloudMaxTokens = 128;
    private const double CloudTemperature = 0.1;
    /// <summary>
    /// Used only by BuildDiscoveryPrompt, whose reply is a whole array of category names, so it
    /// gets the largest budget and a slightly higher temperature.
    /// </summary>
    private const int DiscoveryMaxTokens = 512;
    private const double DiscoveryTemperature = 0.2;

    // Stop sequences for local models (prevents rambling)
    private static readonly string[] Local3BStopSequences = new[] { "}", "\n" };
    /// <summary>
    /// Local generation stops at the first "}" or newline, so a single local reply must be one
    /// flat, single-line JSON object, like the one-line examples in BuildLocal3BSystemMessage.
    /// Cloud prompts pass no stop sequences and end on the token limit or the model's own end.
    /// </summary>
    private static readonly string[] CloudStopSequences = Array.Empty<string>();

    /// <summary>
    /// Builds a categorization prompt based on the specified mode.
    /// </summary>
    public CategorizationPrompt BuildCategorizationPrompt(
        CategorizationContextDto context,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames,
        PromptMode mode)
    {
        // Discovery is a valid enum value but returns a different prompt type, so it is rejected
        // with ArgumentException; any value outside the enum gets ArgumentOutOfRangeException.
        return mode switch
        {
            PromptMode.Local3B => BuildLocal3BPrompt(context, categories, accountNames),
            PromptMode.CloudSmart => BuildCloudPrompt(context, categories, accountNames),
            PromptMode.Discovery => throw new ArgumentException("Use BuildDiscoveryPrompt for discovery mode"),
            _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, null)
        };
    }

    /// <summary>
    /// Builds a categorization prompt with a pre-cleaned business description for better context.
    /// </summary>
    public CategorizationPrompt BuildCategorizationPromptWithDescription(
        CategorizationContextDto context,
        string payeeDescription,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames,
        PromptMode mode)
    {
        // Same routing as BuildCategorizationPrompt; payeeDescription ends up as the "Business:"
        // line of the user message, and that message drops the original-payee, account and memo
        // lines.
        return mode switch
        {
            PromptMode.Local3B => BuildLocal3BPromptWithDescription(context, payeeDescription, categories, accountNames),
            PromptMode.CloudSmart => BuildCloudPromptWithDescription(context, payeeDescription, categories, accountNames),
            PromptMode.Discovery => throw new ArgumentException("Use BuildDiscoveryPrompt for discovery mode"),
            _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, null)
        };
    }

    /// <summary>
    /// Builds a batch categorization prompt for multiple transactions.
    /// </summary>
    public BatchCategorizationPrompt BuildBatchPrompt(
        IReadOnlyList<CategorizationContextDto> contexts,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames,
        PromptMode mode)
    {
        // Same mode routing for many transactions at once; the contexts list order sets the
        // zero-based indexes the model is told to echo back.
        return mode switch
        {
            PromptMode.Local3B => BuildLocal3BBatchPrompt(contexts, categories, accountNames),
            PromptMode.CloudSmart => BuildCloudBatchPrompt(contexts, categories, accountNames),
            PromptMode.Discovery => throw new ArgumentException("Use BuildDiscoveryPrompt for discovery mode"),
            _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, null)
        };
    }

    /// <summary>
    /// Builds a discovery prompt for category taxonomy generation.
    /// </summary>
    public DiscoveryPrompt BuildDiscoveryPrompt(IReadOnlyList<CategorizationContextDto> sampleTransactions)
    {
        // Nearly the whole discovery prompt sits in the system message (instructions plus sample
        // list); the user message is only a short cue asking for the JSON array.
        var sb = new StringBuilder();
        sb.AppendLine("You are a financial data analyst. Analyze the sample transactions below and propose 8-12 standard accounting categories that would cover most personal/small business expenses.");
        sb.AppendLine();
        sb.AppendLine("### REQUIREMENTS");
        sb.AppendLine("- Use the format \"Parent:Child\" for subcategories (e.g., \"Food & Dining:Fast Food\")");
        sb.AppendLine("- Include common categories: Income, Transfer, Utilities, Shopping, Food & Dining");
        sb.AppendLine("- Keep categories practical for a freelancer or small business owner");
        sb.AppendLine("- Return JSON array of category strings");
        sb.AppendLine();
        sb.AppendLine("### SAMPLE TRANSACTIONS");

        // Only the first 50 samples are listed, to bound prompt length; a shorter list is used
        // whole, and an empty list leaves the sample section with just its header.
        foreach (var tx in sampleTransactions.Take(50))
        {
            // Zero counts as positive, so 0 prints as "+$0.00"; -12.5 prints as "-$12.50". The N2
            // format follows the current culture, so 1234.5 gives "1,234.50" under en-US.
            var sign = tx.Amount >= 0 ? "+$" : "-$";
            var amount = Math.Abs(tx.Amount);
            sb.AppendLine($"- {tx.PayeeName} | {sign}{amount:N2}");
        }

        var systemMessage = sb.ToString();
        var userMessage = "Output JSON array of category names:";

        return new DiscoveryPrompt(systemMessage, userMessage, DiscoveryMaxTokens, DiscoveryTemperature);
    }

    // --- Private Builder Methods ---

    private CategorizationPrompt BuildLocal3BPrompt(
        CategorizationContextDto context,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames)
    {
        // The Local3B system message depends only on the category and account lists, not on the
        // transaction, so it is identical for every transaction that shares those lists.
        var systemMessage = BuildLocal3BSystemMessage(categories, accountNames);
        var userMessage = BuildUserMessage(context);

        return new CategorizationPrompt(
            SystemMessage: systemMessage,
            UserMessage: userMessage,
            MaxTokens: Local3BMaxTokens,
            Temperature: Local3BTemperature,
            StopSequences: Local3BStopSequences
        );
    }

    /// <summary>
    /// Same as BuildLocal3BPrompt, except that the user message carries the supplied business
    /// description and leaves out the memo and account details.
    /// </summary>
    private CategorizationPrompt BuildLocal3BPromptWithDescription(
        CategorizationContextDto context,
        string payeeDescription,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames)
    {
        var systemMessage = BuildLocal3BSystemMessage(categories, accountNames);
        var userMessage = BuildUserMessageWithDescription(context, payeeDescription);

        return new CategorizationPrompt(
            SystemMessage: systemMessage,
            UserMessage: userMessage,
            MaxTokens: Local3BMaxTokens,
            Temperature: Local3BTemperature,
            StopSequences: Local3BStopSequences
        );
    }

    private BatchCategorizationPrompt BuildLocal3BBatchPrompt(
        IReadOnlyList<CategorizationContextDto> contexts,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames)
    {
        // The batch size goes into the system message as an exact object count, so the contexts
        // list must not change between building the two messages.
        var systemMessage = BuildLocal3BBatchSystemMessage(categories, accountNames, contexts.Count);
        var userMessage = BuildBatchUserMessage(contexts);

        // The token budget grows with the batch: 5 transactions get 64 × 5 = 320 tokens, and an
        // empty list still gets 64 through Math.Max. The only stop sequence is "]", so the array
        // may span several lines and generation ends once the array closes.
        return new BatchCategorizationPrompt(
            SystemMessage: systemMessage,
            UserMessage: userMessage,
            MaxTokens: Local3BMaxTokens * Math.Max(contexts.Count, 1), // Scale by batch size
            Temperature: Local3BTemperature,
            StopSequences: new[] { "]" },
            TransactionCount: contexts.Count
        );
    }

    // --- System Message Builders ---

    private static string BuildLocal3BSystemMessage(
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames)
    {
        // Assembled in a fixed order: role line, strict rules, the grouped category menu, fixed
        // payee hints, an optional accounts list, few-shot examples, and a trailing "### TASK"
        // header that the user message follows. The examples teach the keys "category",
        // "reasoning" and "confidence", and "isTransfer" with "transferAccountName" for transfers.
        var sb = new StringBuilder();

        sb.AppendLine("You are a strict financial data classifier.");
        sb.AppendLine("Output ONLY valid JSON.");
        sb.AppendLine();
        sb.AppendLine("### STRICT RULES (MUST FOLLOW)");
        sb.AppendLine("1. ONLY use categories from the list below - NEVER invent new ones");
        sb.AppendLine("2. If payee is unclear, abbreviated, or has random codes → category=null");
        sb.AppendLine("3. If NOT 90%+ certain the category is correct → category=null");
        sb.AppendLine("4. Copy the EXACT category name from the list (including Parent:Child format)");
        sb.AppendLine("5. When wrong is worse than blank → USE NULL");
        sb.AppendLine();
        sb.AppendLine("### ALLOWED CATEGORIES (pick ONLY from this list)");
        sb.AppendLine();
        // The grouped menu sorts categories into labeled sections, a structure meant to be easier
        // for the small model to scan than a flat list.
        sb.AppendLine(FormatCategoriesAsGroupedMenu(categories));
        sb.AppendLine();
        sb.AppendLine("### COMMON PAYEE PATTERNS (use as hints)");
        // The hint targets below are fixed text and are never checked against the categories
        // argument. If a hinted name such as "Pharmacy" is missing from the menu, only rule 1
        // keeps the model from using it.
        sb.AppendLine("- CVS, Walgreens, Rite Aid → Pharmacy");
        sb.AppendLine("- Amazon, Target, Walmart → Shopping");
        sb.AppendLine("- Netflix, Spotify, Hulu, Disney+, SiriusXM → Streaming Services");
        sb.AppendLine("- Shell, Exxon, Chevron, BP, Sheetz, gas station → Gas & Fuel");
        sb.AppendLine("- Uber, Lyft → Rideshare/Taxi");
        sb.AppendLine("- Starbucks, Dunkin, coffee, cafe → Coffee & Cafes");
        sb.AppendLine("- McDonald's, Wendy's, Chick-fil-A, Taco Bell, Subway, Chipotle → Fast Food");
        sb.AppendLine("- Duke Energy, Electric, Water, Gas bill, utility → Electric or Water & Sewer");
        sb.AppendLine("- Rent, Mortgage, PennyMac → Mortgage/Rent");
        sb.AppendLine("- Robinhood, Fidelity, Vanguard, Schwab → Financial");
        sb.AppendLine("- OpenAI, ChatGPT, Claude.ai, Anthropic, Twilio, LastPass → Software & Subscriptions");
        sb.AppendLine("- Apple (small amounts <$20 are usually subscriptions: iCloud, Apple Music) → Software & Subscriptions");
        sb.AppendLine("- Apple Store, Apple (large amounts >$100 are usually hardware) → Electronics");
        sb.AppendLine("- Apple Card, AppleCard → Credit Card Payment");
        sb.AppendLine("- Google One, iCloud, cloud storage → Software & Subscriptions");
        sb.AppendLine("- Transfer, Xfer, Zelle, Venmo, Cash App → Check accounts list for transfer");
        sb.AppendLine("- Five Below, Dollar Tree, Burlington, TJ Maxx → Shopping");
        sb.AppendLine("- Kroger, Publix, Whole Foods, Harris Teeter, Lowes Foods, grocery → Groceries");
        sb.AppendLine("- PlayStation, Xbox, Nintendo, Steam → Games & Apps");
        sb.AppendLine("- Chewy, pet food, pet supplies → Pet Supplies");
        sb.AppendLine("- AutoZone, O'Reilly, Advance Auto, car parts → Auto Maintenance");
        sb.AppendLine("- Best Buy, electronics → Electronics");
        sb.AppendLine("- Planet Fitness, gym, fitness → Fitness & Gym");
        sb.AppendLine("- AT&T, Verizon, T-Mobile, phone → Phone");
        sb.AppendLine("- Spectrum, Comcast, Xfinity, internet → Internet");
        sb.AppendLine("- DoorDash, Uber Eats, Grubhub → Food Delivery");
        sb.AppendLine("- Lowe's, Home Depot → Home Improvement");
        sb.AppendLine("- DIRECT DEPOSIT, paycheck, salary → Salary & Wages");
        sb.AppendLine("- Credit card payment, Bank of America, Chase → Credit Card Payment");
        sb.AppendLine();

        // The accounts section appears only when at least one account exists; the cloud builders,
        // by contrast, always print the accounts line, even as "[]".
        if (accountNames.Count > 0)
        {
            sb.AppendLine("### ACCOUNTS (for transfers)");
            sb.AppendLine($"[{string.Join(", ", accountNames.Select(a => $"\"{a}\""))}]");
            sb.AppendLine();
        }

        // Three of the six examples answer null with confidence 0.0, to push the model toward
        // leaving unclear payees blank instead of guessing.
        sb.AppendLine("### EXAMPLES (Follow this pattern)");
        sb.AppendLine();
        sb.AppendLine("Input: STARBUCKS COFFEE | -$5.25");
        sb.AppendLine("Output: { \"category\": \"Coffee & Cafes\", \"reasoning\": \"Coffee chain\", \"confidence\": 0.95 }");
        sb.AppendLine();
        sb.AppendLine("Input: WALMART STORE 1234 | -$64.12");
        sb.AppendLine("Output: { \"category\": \"Shopping\", \"reasoning\": \"Retail store\", \"confidence\": 0.90 }");
        sb.AppendLine();
        sb.AppendLine("Input: UNKNOWN VENDOR 999 | -$20.00");
        sb.AppendLine("Output: { \"category\": null, \"reasoning\": \"Unknown vendor\", \"confidence\": 0.0 }");
        sb.AppendLine();
        sb.AppendLine("Input: POS DEBIT 1847362 | -$45.00");
        sb.AppendLine("Output: { \"category\": null, \"reasoning\": \"No identifiable payee\", \"confidence\": 0.0 }");
        sb.AppendLine();
        sb.AppendLine("Input: ACH WITHDRAWAL | -$200.00");
        sb.AppendLine("Output: { \"category\": null, \"reasoning\": \"Generic ACH, unknown purpose\", \"confidence\": 0.0 }");
        sb.AppendLine();
        sb.AppendLine("Input: PAYMENT THANK YOU | +$500.00");
        // This example shows the transfer shape, which replaces "category" with "isTransfer" and
        // "transferAccountName".
        sb.AppendLine("Output: { \"isTransfer\": true, \"transferAccountName\": \"Checking\", \"reasoning\": \"Card payment\", \"confidence\": 0.90 }");
        sb.AppendLine();

        // The message ends on this header, so the user message that follows reads as the task
        // itself.
        sb.AppendLine("### TASK");

        return sb.ToString();
    }

    /// <summary>
    /// Shares the rules, menu, hints and accounts sections with BuildLocal3BSystemMessage, but asks
    /// for a single JSON array. Its examples pair numbered inputs with objects carrying a matching
    /// "index", and it ends by stating the exact object count.
    /// </summary>
    private static string BuildLocal3BBatchSystemMessage(
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames,
        int transactionCount)
    {
        var sb = new StringBuilder();

        sb.AppendLine("You are a strict financial data classifier.");
        sb.AppendLine("Output ONLY a JSON array. No explanations.");
        sb.AppendLine();
        sb.AppendLine("### STRICT RULES (MUST FOLLOW)");
        sb.AppendLine("1. ONLY use categories from the list below - NEVER invent new ones");
        sb.AppendLine("2. If payee is unclear, abbreviated, or has random codes → category=null");
        sb.AppendLine("3. If NOT 90%+ certain the category is correct → category=null");
        sb.AppendLine("4. Copy the EXACT category name from the list (including Parent:Child format)");
        sb.AppendLine("5. When wrong is worse than blank → USE NULL");
        sb.AppendLine();
        sb.AppendLine("### ALLOWED CATEGORIES (pick ONLY from this list)");
        sb.AppendLine();
        sb.AppendLine(FormatCategoriesAsGroupedMenu(categories));
        sb.AppendLine();
        sb.AppendLine("### COMMON PAYEE PATTERNS (use as hints)");
        sb.AppendLine("- CVS, Walgreens, Rite Aid → Pharmacy");
        sb.AppendLine("- Amazon, Target, Walmart → Shopping");
        sb.AppendLine("- Netflix, Spotify, Hulu, Disney+, SiriusXM → Streaming Services");
        sb.AppendLine("- Shell, Exxon, Chevron, BP, Sheetz, gas station → Gas & Fuel");
        sb.AppendLine("- Uber, Lyft → Rideshare/Taxi");
        sb.AppendLine("- Starbucks, Dunkin, coffee, cafe → Coffee & Cafes");
        sb.AppendLine("- McDonald's, Wendy's, Chick-fil-A, Taco Bell, Subway, Chipotle → Fast Food");
        sb.AppendLine("- Duke Energy, Electric, Water, Gas bill, utility → Electric or Water & Sewer");
        sb.AppendLine("- Rent, Mortgage, PennyMac → Mortgage/Rent");
        sb.AppendLine("- Robinhood, Fidelity, Vanguard, Schwab → Financial");
        sb.AppendLine("- OpenAI, ChatGPT, Claude.ai, Anthropic, Twilio, LastPass → Software & Subscriptions");
        sb.AppendLine("- Apple (small amounts <$20 are usually subscriptions: iCloud, Apple Music) → Software & Subscriptions");
        sb.AppendLine("- Apple Store, Apple (large amounts >$100 are usually hardware) → Electronics");
        sb.AppendLine("- Apple Card, AppleCard → Credit Card Payment");
        sb.AppendLine("- Google One, iCloud, cloud storage → Software & Subscriptions");
        sb.AppendLine("- Transfer, Xfer, Zelle, Venmo, Cash App → Check accounts list for transfer");
        sb.AppendLine("- Five Below, Dollar Tree, Burlington, TJ Maxx → Shopping");
        sb.AppendLine("- Kroger, Publix, Whole Foods, Harris Teeter, Lowes Foods, grocery → Groceries");
        sb.AppendLine("- PlayStation, Xbox, Nintendo, Steam → Games & Apps");
        sb.AppendLine("- Chewy, pet food, pet supplies → Pet Supplies");
        sb.AppendLine("- AutoZone, O'Reilly, Advance Auto, car parts → Auto Maintenance");
        sb.AppendLine("- Best Buy, electronics → Electronics");
        sb.AppendLine("- Planet Fitness, gym, fitness → Fitness & Gym");
        sb.AppendLine("- AT&T, Verizon, T-Mobile, phone → Phone");
        sb.AppendLine("- Spectrum, Comcast, Xfinity, internet → Internet");
        sb.AppendLine("- DoorDash, Uber Eats, Grubhub → Food Delivery");
        sb.AppendLine("- Lowe's, Home Depot → Home Improvement");
        sb.AppendLine("- DIRECT DEPOSIT, paycheck, salary → Salary & Wages");
        sb.AppendLine("- Credit card payment, Bank of America, Chase → Credit Card Payment");
        sb.AppendLine();

        if (accountNames.Count > 0)
        {
            sb.AppendLine("### ACCOUNTS (for transfers)");
            sb.AppendLine($"[{string.Join(", ", accountNames.Select(a => $"\"{a}\""))}]");
            sb.AppendLine();
        }

        sb.AppendLine("### EXAMPLES (Follow this pattern)");
        sb.AppendLine();
        // The example numbers start at 0, the same zero-based numbering BuildBatchUserMessage uses
        // in its "[i]" prefixes.
        sb.AppendLine("Input 0: WALMART STORE 1234 | -$64.12");
        sb.AppendLine("Input 1: STARBUCKS COFFEE | -$5.25");
        sb.AppendLine("Input 2: UNKNOWN VENDOR 999 | -$20.00");
        sb.AppendLine("Input 3: POS DEBIT 1847362 | -$45.00");
        sb.AppendLine("Input 4: ACH WITHDRAWAL | -$200.00");
        sb.AppendLine("Output: [");
        sb.AppendLine("  { \"index\": 0, \"category\": \"Shopping\", \"reasoning\": \"Retail store\", \"confidence\": 0.90 },");
        sb.AppendLine("  { \"index\": 1, \"category\": \"Coffee & Cafes\", \"reasoning\": \"Coffee chain\", \"confidence\": 0.95 },");
        sb.AppendLine("  { \"index\": 2, \"category\": null, \"reasoning\": \"Unknown vendor\", \"confidence\": 0.0 },");
        sb.AppendLine("  { \"index\": 3, \"category\": null, \"reasoning\": \"No identifiable payee\", \"confidence\": 0.0 },");
        sb.AppendLine("  { \"index\": 4, \"category\": null, \"reasoning\": \"Generic ACH, unknown purpose\", \"confidence\": 0.0 }");
        sb.AppendLine("]");
        sb.AppendLine();

        sb.AppendLine("### TASK");
        // For 3 contexts this line reads "Return a JSON array with exactly 3 objects.", which
        // gives the model a count to check its output against.
        sb.AppendLine($"Return a JSON array with exactly {transactionCount} objects.");

        return sb.ToString();
    }


    /// <summary>
    /// Formats a few-shot example for Local 3B prompts.
    /// </summary>
    private static string FormatExampleForLocal3B(CategorizationExample example)
    {
        // Renders one few-shot pair as an "Input:" line and an "Output:" line joined by "\n".
        // Doubled braces in the interpolated strings produce literal JSON braces, and the amount
        // uses the same sign and N2 formatting as the user messages.
        var sign = example.Amount >= 0 ? "+$" : "-$";
        var amount = Math.Abs(example.Amount);

        // The transfer check runs first, so an example marked as a transfer renders as a transfer
        // even if it also has a Category; its confidence is fixed at 0.90.
        if (example.IsTransfer)
        {
            return $"Input: {example.Description} | {sign}{amount:N2}\n" +
                   $"Output: {{\"isTransfer\": true, \"transferAccountName\": \"{example.TransferAccount}\", \"confidence\": 0.90, \"reasoning\": \"{example.Reasoning}\"}}";
        }

        // A null Category renders categoryName as a JSON null with confidence 0.0; a named
        // category falls through to the last shape with a fixed confidence of 0.85.
        if (example.Category == null)
        {
            return $"Input: {example.Description} | {sign}{amount:N2}\n" +
                   $"Output: {{\"categoryName\": null, \"confidence\": 0.0, \"reasoning\": \"{example.Reasoning}\"}}";
        }

        return $"Input: {example.Description} | {sign}{amount:N2}\n" +
               $"Output: {{\"categoryName\": \"{example.Category}\", \"confidence\": 0.85, \"reasoning\": \"{example.Reasoning}\"}}";
    }

    /// <summary>
    /// Unlike the local path, the cloud system message also takes the transaction's UserLocation,
    /// so it can change from one transaction to the next.
    /// </summary>
    private CategorizationPrompt BuildCloudPrompt(
        CategorizationContextDto context,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames)
    {
        // Same message content as BuildCloudPrompt; only the user message differs, through the
        // supplied payee description.
        var systemMessage = BuildCloudSystemMessage(categories, accountNames, context.UserLocation);
        var userMessage = BuildUserMessage(context);

        return new CategorizationPrompt(
            SystemMessage: systemMessage,
            UserMessage: userMessage,
            MaxTokens: CloudMaxTokens,
            Temperature: CloudTemperature,
            StopSequences: CloudStopSequences
        );
    }

    /// <summary>
    /// Pairs the cloud system message with the description-based user message, using cloud limits
    /// and no stop sequences.
    /// </summary>
    private CategorizationPrompt BuildCloudPromptWithDescription(
        CategorizationContextDto context,
        string payeeDescription,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames)
    {
        var systemMessage = BuildCloudSystemMessage(categories, accountNames, context.UserLocation);
        var userMessage = BuildUserMessageWithDescription(context, payeeDescription);

        return new CategorizationPrompt(
            SystemMessage: systemMessage,
            UserMessage: userMessage,
            MaxTokens: CloudMaxTokens,
            Temperature: CloudTemperature,
            StopSequences: CloudStopSequences
        );
    }

    /// <summary>
    /// Builds one cloud prompt for the whole list, with a token budget of 128 per transaction, for
    /// example 4 contexts give 512.
    /// </summary>
    private BatchCategorizationPrompt BuildCloudBatchPrompt(
        IReadOnlyList<CategorizationContextDto> contexts,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames)
    {
        // Use UserLocation from the first context
        var userLocation = contexts.FirstOrDefault()?.UserLocation;
        // The location comes only from the first context and is applied to the whole batch; an
        // empty list yields a null location, so the local-context section is left out.
        var systemMessage = BuildCloudBatchSystemMessage(categories, accountNames, contexts.Count, userLocation);
        var userMessage = BuildBatchUserMessage(contexts);

        return new BatchCategorizationPrompt(
            SystemMessage: systemMessage,
            UserMessage: userMessage,
            MaxTokens: CloudMaxTokens * Math.Max(contexts.Count, 1),
            Temperature: CloudTemperature,
            StopSequences: CloudStopSequences,
            TransactionCount: contexts.Count
        );
    }

    /// <summary>
    /// Lists categories as one flat, quoted array instead of the grouped menu. The accounts line is
    /// always printed, a location section is added only for a non-blank location, and rules and the
    /// JSON reply shape follow. The reply keys here are "categoryName", "confidence" and
    /// "reasoning".
    /// </summary>
    private static string BuildCloudSystemMessage(
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames,
        string? userLocation = null)
    {
        var sb = new StringBuilder();

        sb.AppendLine("Categorize transactions into these categories (all are leaf categories - most specific level):");
        sb.AppendLine($"[{string.Join(", ", categories.Select(c => $"\"{c}\""))}]");
        sb.AppendLine();
        sb.AppendLine($"Accounts for transfers: [{string.Join(", ", accountNames.Select(a => $"\"{a}\""))}]");
        sb.AppendLine();

        // Add location context if available
        if (!string.IsNullOrWhiteSpace(userLocation))
        {
            // Shown only when a location was supplied, so that unfamiliar names can be read as
            // local businesses instead of being left blank.
            sb.AppendLine("### LOCAL CONTEXT");
            sb.AppendLine($"The user is located in {userLocation}. Some payees may be local businesses.");
            sb.AppendLine();
        }

        sb.AppendLine("### CRITICAL RULES");
        sb.AppendLine("- categoryName MUST be an EXACT MATCH from the categories list above");
        sb.AppendLine("- NEVER invent categories - if no match exists, use categoryName=null");
        sb.AppendLine("- Use the FULL path exactly as shown (e.g., \"Pets:Pet Food\")");
        // These leaf-only rules assume the categories list holds full "Parent:Child" paths; a bare
        // parent name in the list would conflict with this instruction.
        sb.AppendLine("- NEVER return a parent category name alone (e.g., \"Shopping\", \"Housing\")");
        sb.AppendLine("- ALWAYS return the full path (e.g., \"Shopping:General Merchandise\", \"Housing:Mortgage/Rent\")");
        sb.AppendLine("- If unsure of the subcategory, return null rather than a parent name");
        sb.AppendLine();
        sb.AppendLine("### DISAMBIGUATION RULES");
        sb.AppendLine("- Always choose the MOST SPECIFIC subcategory");
        // Spells out that the word "Gas" can mean vehicle fuel or a natural gas utility bill, and
        // names a category for each.
        sb.AppendLine("- \"Gas & Fuel\" = vehicle fuel (under Transportation)");
        sb.AppendLine("- \"Gas (Utility)\" or \"Natural Gas\" = natural gas bill (under Housing)");
        sb.AppendLine("- When uncertain between two categories, prefer the one that describes the merchant's PRIMARY business");
        sb.AppendLine();
        // Two reply shapes are accepted: a categorized object, or a transfer object that names one
        // of the listed accounts.
        sb.AppendLine("Return JSON: {\"categoryName\": \"...\", \"confidence\": 0.0-1.0, \"reasoning\": \"...\"}");
        sb.AppendLine("For transfers: {\"isTransfer\": true, \"transferAccountName\": \"...\", \"confidence\": 0.0-1.0}");
        sb.AppendLine("If no exact match in list, use categoryName=null and confidence=0.0.");

        return sb.ToString();
    }

    /// <summary>
    /// A shorter version of BuildCloudSystemMessage for batches: it drops the parent-name and
    /// disambiguation rules and asks for an array whose objects carry an "index". It states the
    /// exact number of objects expected.
    /// </summary>
    private static string BuildCloudBatchSystemMessage(
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames,
        int transactionCount,
        string? userLocation = null)
    {
        var sb = new StringBuilder();

        sb.AppendLine("Categorize transactions into these categories (all are leaf categories - most specific level):");
        sb.AppendLine($"[{string.Join(", ", categories.Select(c => $"\"{c}\""))}]");
        sb.AppendLine();
        sb.AppendLine($"Accounts for transfers: [{string.Join(", ", accountNames.Select(a => $"\"{a}\""))}]");
        sb.AppendLine();

        // Add location context if available
        if (!string.IsNullOrWhiteSpace(userLocation))
        {
            sb.AppendLine("### LOCAL CONTEXT");
            sb.AppendLine($"The user is located in {userLocation}. Some payees may be local businesses.");
            sb.AppendLine();
        }

        sb.AppendLine("### CRITICAL RULES");
        sb.AppendLine("- categoryName MUST be an EXACT MATCH from the categories list above");
        sb.AppendLine("- NEVER invent categories - if no match exists, use categoryName=null");
        sb.AppendLine("- Use the FULL path exactly as shown (e.g., \"Pets:Pet Food\")");
        sb.AppendLine();
        // The count is interpolated, so for 10 contexts the model is asked for exactly 10 objects.
        sb.AppendLine($"Return JSON array with exactly {transactionCount} objects:");
        sb.AppendLine("[{\"index\": 0, \"categoryName\": \"...\", \"confidence\": 0.0-1.0}, ...]");
        sb.AppendLine("For transfers: {\"index\": N, \"isTransfer\": true, \"transferAccountName\": \"...\"}");
        sb.AppendLine("If no exact match in list, use categoryName=null and confidence=0.0.");

        return sb.ToString();
    }

    // --- Category Formatting ---

    /// <summary>
    /// Formats categories as a strictly grouped menu for Local 3B models.
    /// Groups categories into business, personal, income and transfer sections, each sorted.
    /// Output is structured and predictable for small model parsing.
    /// </summary>
    private static string FormatCategoriesAsGroupedMenu(IReadOnlyList<string> categories)
    {
        // Sorts each category into one bucket, checked in this order: business first, then income,
        // then transfer, then personal as the fallback. Business matching is a case-insensitive
        // substring test, while income matching needs a prefix. For example, "Income:Interest"
        // becomes income, "Salary & Wages" becomes income through the "Salary" prefix, "Software &
        // Subscriptions" stays personal because it lacks "Software:", and "Housing:Interest" stays
        // personal because "Interest:" is not its prefix.
        var sb = new StringBuilder();

        // Define priority section keywords (checked in order)
        var businessKeywords = new[] { "Business:", "Professional:", "Office:", "Software:", "Contractor" };
        // Income keywords are matched only at the start of the category name, so the same word in
        // a child part does not count.
        var incomeKeywords = new[] { "Income:", "Salary", "Revenue", "Dividend", "Interest:" };
        // "Transfer" as a prefix also catches "Transfers:Savings"; the exact-match test in the
        // loop adds nothing beyond the prefix test.
        var transferKeywords = new[] { "Transfer" };

        // Partition into priority buckets while preserving order
        var businessCategories = new List<string>();
        var incomeCategories = new List<string>();
        var transferCategories = new List<string>();
        var personalCategories = new List<string>();

        // Each category lands in exactly one bucket; duplicates in the input are kept and listed
        // twice.
        foreach (var category in categories)
        {
            // Contains already covers StartsWith here, so any category with a business keyword
            // anywhere in it, such as "Shopping:Office: Supplies", goes to business.
            if (businessKeywords.Any(p =>
                    category.StartsWith(p, StringComparison.OrdinalIgnoreCase) ||
                    category.Contains(p, StringComparison.OrdinalIgnoreCase)))
            {
                businessCategories.Add(category);
            }
            else if (incomeKeywords.Any(p =>
                    category.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
            {
                // Income is tested before transfer, so a name that matches both keyword sets is
                // listed under income.
                incomeCategories.Add(category);
            }
            else if (transferKeywords.Any(p =>
                    category.StartsWith(p, StringComparison.OrdinalIgnoreCase) ||
                    category.Equals(p, StringComparison.OrdinalIgnoreCase)))
            {
                // Only names not taken by the business or income tests reach this branch.
                transferCategories.Add(category);
            }
            else
            {
                // Everything else goes to personal bucket
                personalCategories.Add(category);
            }
        }

        // Output sections in priority order with header markers
        if (businessCategories.Count > 0)
        {
            // Sections print in the order business, personal, income, transfers, which is not the
            // order the buckets are tested in. Each section is sorted with the default
            // culture-aware string comparer, and empty sections are skipped.
            sb.AppendLine("[BUSINESS EXPENSES]");
            foreach (var cat in businessCategories.OrderBy(c => c))
                sb.AppendLine($"- {cat}");
            sb.AppendLine();
        }

        if (personalCategories.Count > 0)
        {
            sb.AppendLine("[PERSONAL EXPENSES]");
            foreach (var cat in personalCategories.OrderBy(c => c))
                sb.AppendLine($"- {cat}");
            sb.AppendLine();
        }

        if (incomeCategories.Count > 0)
        {
            sb.AppendLine("[INCOME]");
            foreach (var cat in incomeCategories.OrderBy(c => c))
                sb.AppendLine($"- {cat}");
            sb.AppendLine();
        }

        if (transferCategories.Count > 0)
        {
            sb.AppendLine("[TRANSFERS]");
            foreach (var cat in transferCategories.OrderBy(c => c))
                sb.AppendLine($"- {cat}");
        }

        // TrimEnd removes the blank line after the last section; an empty category list yields an
        // empty string.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Formats categories in a hierarchical tree structure.
    /// Top-level categories (no colon) appear first, then sub-categories grouped under their parents.
    /// </summary>
    private static string FormatCategoriesHierarchically(IReadOnlyList<string> categories)
    {
        // Group categories by parent
        var byParent = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        // Splits each name at its first colon only, so "A:B:C" becomes parent "A" with child
        // "B:C", and both parts are trimmed. Names without a colon are printed first in input
        // order, then each parent header with its children sorted, indented two spaces.
        var rootCategories = new List<string>();

        foreach (var category in categories)
        {
            // A name with no colon is a root entry; a root "Food" and children of "Food" both
            // appear, once as "- Food" and once as the "Food:" header.
            var colonIndex = category.IndexOf(':');
            if (colonIndex < 0)
            {
                rootCategories.Add(category);
            }
            else
            {
                // A leading colon gives an empty parent, which is printed as a header of just ":".
                var parent = category[..colonIndex].Trim();
                var child = category[(colonIndex + 1)..].Trim();

                // The dictionary ignores case, so "food" and "Food" share one group, and the
                // header keeps the casing seen first.
                if (!byParent.ContainsKey(parent))
                    byParent[parent] = new List<string>();

                byParent[parent].Add(child);
            }
        }

        var sb = new StringBuilder();

        // Output root-level categories first
        foreach (var root in rootCategories)
        {
            sb.AppendLine($"- {root}");
        }

        // Output categories grouped by parent
        foreach (var group in byParent.OrderBy(kvp => kvp.Key))
        {
            // Parent groups are ordered by key with the default comparer, so the order can depend
            // on the current culture.
            sb.AppendLine($"{group.Key}:");
            foreach (var child in group.Value.OrderBy(c => c))
            {
                sb.AppendLine($"  - {child}");
            }
        }

        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Formats categories as a JSON array string for inclusion in prompts.
    /// </summary>
    private static string FormatCategoriesAsJsonArray(IReadOnlyList<string> categories)
    {
        // Produces the same quoted, comma-separated form that the cloud system messages build
        // inline, for example ["Food & Dining:Fast Food", "Income"].
        return $"[{string.Join(", ", categories.Select(c => $"\"{c}\""))}]";
    }

    // --- User Message Builders ---

    private static string BuildUserMessage(CategorizationContextDto context)
    {
        // Builds the user message for one transaction, in this order: Payee, an optional Original
        // line, Amount, an optional Account line, an optional Memo line, and an optional
        // web-research block. It ends with "Output:" and no trailing newline, so the model's reply
        // continues straight after the cue.
        var sb = new StringBuilder();

        // Don't truncate payee name - preserve full transaction description
        // Amazon orders like "AMZN Mktp US*JY59G40K3" need the full string for accurate categorization
        var sign = context.Amount >= 0 ? "+$" : "-$";
        var amount = Math.Abs(context.Amount);

        // The payee is printed in full; only the original name and the memo pass through keyword
        // filters.
        sb.AppendLine($"Payee: {context.PayeeName}");

        // Add original payee name ONLY if it contains important context AND differs from payee
        if (!string.IsNullOrWhiteSpace(context.OriginalPayeeName) &&
            !string.Equals(context.OriginalPayeeName, context.PayeeName, StringComparison.OrdinalIgnoreCase) &&
            ContainsImportantContext(context.OriginalPayeeName))
        {
            // Printed only when the original name is non-blank, differs from the payee ignoring
            // case, and contains a keyword. For example, payee "Acme Corp" with original "ACH
            // DEBIT ACME CORP" is included through "ACH", while original "acme corp" is left out
            // as a case-insensitive duplicate.
            sb.AppendLine($"Original: {context.OriginalPayeeName}");
        }

        // Same sign convention as everywhere in this class: 0 and positive amounts get "+$",
        // negative amounts "-$" followed by their absolute value.
        sb.AppendLine($"Amount: {sign}{amount:N2}");

        // Add account type for context (e.g., Credit Card vs Bank account)
        if (!string.IsNullOrWhiteSpace(context.AccountType))
        {
            // The account type is passed through as given, with no filtering beyond the blank
            // check.
            sb.AppendLine($"Account: {context.AccountType}");
        }

        // Add memo ONLY if it contains useful categorization information
        if (!string.IsNullOrWhiteSpace(context.Memo) && ContainsUsefulMemoContext(context.Memo))
        {
            // A memo that has no keyword from ContainsUsefulMemoContext is dropped entirely, even
            // if it is long.
            sb.AppendLine($"Memo: {context.Memo}");
        }

        // Add web research hint if available
        if (context.HasWebResearch && !string.IsNullOrWhiteSpace(context.WebResearchBusinessType) &&
            context.WebResearchBusinessType != "Unknown")
        {
            // The block needs HasWebResearch plus a business type that is not blank and not
            // exactly "Unknown". The comparison is case-sensitive, so "unknown" still passes.
            // Industry gets the same filter, and Description only a blank check.
            sb.AppendLine();
            sb.AppendLine(">>> WEB RESEARCH FOUND <<<");
            sb.AppendLine($"Business Type: {context.WebResearchBusinessType}");
            if (!string.IsNullOrWhiteSpace(context.WebResearchIndustry) &&
                context.WebResearchIndustry != "Unknown")
            {
                sb.AppendLine($"Industry: {context.WebResearchIndustry}");
            }
            if (!string.IsNullOrWhiteSpace(context.WebResearchDescription))
            {
                sb.AppendLine($"Description: {context.WebResearchDescription}");
            }
            sb.AppendLine(">>> USE THIS INFO - Select category matching the Industry above <<<");
            sb.AppendLine();
        }

        // Append rather than AppendLine, so the prompt ends right at the cue.
        sb.Append("Output:");

        return sb.ToString();
    }

    /// <summary>
    /// Shorter than BuildUserMessage: it prints Payee, Amount and the supplied Business
    /// description, then an optional web-research block without the description line. A blank line
    /// comes before "Output:", and the original-payee, account and memo details are left out.
    /// </summary>
    private static string BuildUserMessageWithDescription(CategorizationContextDto context, string payeeDescription)
    {
        var sb = new StringBuilder();

        var sign = context.Amount >= 0 ? "+$" : "-$";
        var amount = Math.Abs(context.Amount);

        sb.AppendLine($"Payee: {context.PayeeName}");
        sb.AppendLine($"Amount: {sign}{amount:N2}");
        // The description is inserted as given, with no null or blank check, so an empty value
        // prints "Business: " with nothing after it.
        sb.AppendLine($"Business: {payeeDescription}");

        // Add web research hint if available
        if (context.HasWebResearch && !string.IsNullOrWhiteSpace(context.WebResearchBusinessType) &&
            context.WebResearchBusinessType != "Unknown")
        {
            // Same filters as the block in BuildUserMessage, including the case-sensitive
            // "Unknown" checks.
            sb.AppendLine();
            sb.AppendLine(">>> WEB RESEARCH CONFIRMED <<<");
            sb.AppendLine($"Type: {context.WebResearchBusinessType}");
            if (!string.IsNullOrWhiteSpace(context.WebResearchIndustry) &&
                context.WebResearchIndustry != "Unknown")
            {
                sb.AppendLine($"Industry: {context.WebResearchIndustry}");
            }
            sb.AppendLine(">>> Select category matching this Industry <<<");
        }

        sb.AppendLine();
        sb.Append("Output:");

        return sb.ToString();
    }

    /// <summary>
    /// Writes one line per transaction, prefixed with its zero-based position, for example "[0]
    /// Payee: Starbucks | Amount: -$5.25 | Account: Credit Card". Memo and hint lines follow it,
    /// indented four spaces. That position is the "index" both batch system messages ask the model
    /// to return, so reordering contexts changes the mapping. An empty list yields just a blank
    /// line and "Output:".
    /// </summary>
    private static string BuildBatchUserMessage(IReadOnlyList<CategorizationContextDto> contexts)
    {
        var sb = new StringBuilder();

        for (int i = 0; i < contexts.Count; i++)
        {
            var ctx = contexts[i];
            var sign = ctx.Amount >= 0 ? "+$" : "-$";
            var amount = Math.Abs(ctx.Amount);
            
            // Don't truncate payee name - preserve full transaction description
            // Amazon orders like "AMZN Mktp US*JY59G40K3" need the full string for accurate categorization
            // Include original payee name if it differs and contains important context
            var displayPayee = ctx.PayeeName;
            if (!string.IsNullOrWhiteSpace(ctx.OriginalPayeeName) &&
                !string.Equals(ctx.OriginalPayeeName, ctx.PayeeName, StringComparison.OrdinalIgnoreCase) &&
                ContainsImportantContext(ctx.OriginalPayeeName))
            {
                // Where the single-transaction message gives the original name its own line, here
                // it is folded into the payee text, for example "Acme Corp (from: ACH DEBIT ACME
                // CORP)".
                displayPayee = $"{ctx.PayeeName} (from: {ctx.OriginalPayeeName})";
            }

            var line = $"[{i}] Payee: {displayPayee} | Amount: {sign}{amount:N2}";

            // Add account type for context
            if (!string.IsNullOrWhiteSpace(ctx.AccountType))
            {
                // Appended to the same line so that each transaction's main facts stay on one
                // indexed line.
                line += $" | Account: {ctx.AccountType}";
            }

            sb.AppendLine(line);

            // Add memo ONLY if it contains useful categorization information
            if (!string.IsNullOrWhiteSpace(ctx.Memo) && ContainsUsefulMemoContext(ctx.Memo))
            {
                // Uses the same memo filter as BuildUserMessage, but prints the memo on its own
                // indented line under the transaction.
                sb.AppendLine($"    Memo: {ctx.Memo}");
            }

            // Add web research hint if available
            if (ctx.HasWebResearch && !string.IsNullOrWhiteSpace(ctx.WebResearchBusinessType) &&
                ctx.WebResearchBusinessType != "Unknown")
            {
                // Same "Unknown" filters as the single-transaction message; a passing industry is
                // joined with an arrow, for example "Restaurant → Food Service".
                var hint = ctx.WebResearchBusinessType;
                if (!string.IsNullOrWhiteSpace(ctx.WebResearchIndustry) &&
                    ctx.WebResearchIndustry != "Unknown")
                {
                    hint += " → " + ctx.WebResearchIndustry;
                }
                // The four-space indent ties the hint to the indexed line above it.
                sb.AppendLine($"    HINT: {hint} (USE THIS)");
            }
        }

        // A blank line separates the last transaction from the closing cue.
        sb.AppendLine();
        sb.Append("Output:");

        return sb.ToString();
    }

    /// <summary>
    /// Checks if a payee name contains important context that should be preserved.
    /// Examples: "DIRECT DEPOSIT EMPLOYER", "BILL PAY", "REFUND", "PAYMENT"
    /// </summary>
    private static bool ContainsImportantContext(string payeeName)
    {
        // Blank input returns false; otherwise the check passes if any keyword appears anywhere in
        // the uppercased name.
        if (string.IsNullOrWhiteSpace(payeeName))
            return false;

        // ToUpperInvariant makes the match case-insensitive without depending on the current
        // culture.
        var upperPayee = payeeName.ToUpperInvariant();

        // Include original payee name if it contains these meaningful context keywords
        var importantKeywords = new[]
        {
            "DIRECT DEPOSIT", "DIRECT DEP", "DEPOSIT", "PAYROLL", "SALARY", "REFUND",
            "PAYMENT", "AUTOPAY", "AUTO PAY", "ACH", "WIRE", "CHECK", "EXTERNAL",
            "TRANSFER", "DIVIDEND", "INTEREST", "FEE", "WITHDRAWAL", "ATM"
        };

        // Matching is by plain substring, so short keywords also match inside longer words: "FEE"
        // matches "COFFEE", and "CHECK" matches "CHECKING". "DEPOSIT" alone already covers both
        // "DIRECT" variants.
        return importantKeywords.Any(keyword => upperPayee.Contains(keyword));
    }

    /// <summary>
    /// Checks if a memo field contains useful categorization information.
    /// Avoids passing card IDs, account numbers, etc. that are just noise.
    /// </summary>
    private static bool ContainsUsefulMemoContext(string memo)
    {
        // Memos under 3 characters are rejected before any keyword check, so "AB" never appears
        // even if it were meaningful.
        if (string.IsNullOrWhiteSpace(memo) || memo.Length < 3)
            return false;

        // Uppercased with the invariant culture so that it matches the uppercase keyword list.
        var upperMemo = memo.ToUpperInvariant();

        // Useful keywords that help with categorization
        var usefulKeywords = new[]
        {
            // Refunds and credits
            "REFUND", "RETURN", "CREDIT", "REBATE", "CASHBACK",
            // Recurring payments
            "SUBSCRIPTION", "MONTHLY", "ANNUAL", "RECURRING",
            // Housing
            "INSURANCE", "PREMIUM", "POLICY", "RENT", "LEASE", "MORTGAGE",
            // Utilities
            "UTILITIES", "ELECTRIC", "GAS", "WATER", "INTERNET",
            // Food
            "GROCERIES", "FOOD", "RESTAURANT", "DINING",
            // Transportation and health
            "GAS STATION", "FUEL", "MEDICAL", "DOCTOR", "PHARMACY", "PRESCRIPTION",
            // Income/Salary
            "PAYROLL", "SALARY", "WAGES", "BONUS", "COMMISSION",
            // Investment
            "DIVIDEND", "INTEREST", "TRANSFER", "PAYMENT",
            // Coffee
            "COFFEE", "CAFE",
            // Streaming/Subscriptions
            "STREAMING", "NETFLIX", "SPOTIFY", "HULU",
            // Software/Tech
            "SOFTWARE", "LICENSE", "SAAS",
            // Fitness
            "GYM", "FITNESS", "MEMBERSHIP",
            // Pets
            "PET", "VET", "VETERINARY",
            // Car-related
            "AUTO", "CAR", "VEHICLE", "MAINTENANCE", "REPAIR"
        };

        // A memo is kept if any keyword occurs anywhere in it, so "GAS" already covers "GAS
        // STATION", and "CAR" also matches inside words such as "CARE".
        return usefulKeywords.Any(keyword => upperMemo.Contains(keyword));
    }
}
