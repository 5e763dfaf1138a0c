using Microsoft.Extensions.Logging;
using RenlaRa.Application.Import.Parsers.QboTransactionDetail;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using QboAccountCategory = RenlaRa.Application.Import.QboMigration.DTOs.QboAccountCategory;

namespace RenlaRa.Application.Import.QboMigration.Services;

/// <summary>
/// Analyzes a QBO Transaction Detail export to identify accounts, categories, and payees
/// that need to be created before importing transactions.
/// </summary>
public class QboTransactionDetailAnalyzer
{
	private readonly QboTransactionDetailReader _reader;
	private readonly QboAccountsExcelParser _accountsParser;
	private readonly QboTransactionDetailSchema _schema;
	private readonly ILogger<QboTransactionDetailAnalyzer> _logger;

	public QboTransactionDetailAnalyzer(ILogger<QboTransactionDetailAnalyzer> logger)
	{
		_reader = new QboTransactionDetailReader(logger);
		_accountsParser = new QboAccountsExcelParser(null); // Uses default schema
		_schema = QboTransactionDetailSchema.Default;
		_logger = logger;
	}

	/// <summary>
	/// Analyze both QBO export files:
	/// 1. Transaction Detail Excel - contains transaction data grouped by account
	/// 2. Chart of Accounts Excel - contains account types from QuickBooks
	/// </summary>
	/// <param name="transactionsFilePath">Path to the QBO Transaction Detail Excel file</param>
	/// <param name="accountsFilePath">Path to the QBO Chart of Accounts Excel file (required for proper categorization)</param>
	/// <param name="cancellationToken">Cancellation token</param>
	public async Task<QboMigrationAnalysisDto> AnalyzeFileAsync(
		string transactionsFilePath,
		string accountsFilePath,
		CancellationToken cancellationToken = default)
	{
		_logger.LogInformation("Starting analysis of QBO Transaction Detail file: {FilePath}", transactionsFilePath);

		try
		{
			var fileInfo = new FileInfo(transactionsFilePath);
			if (!fileInfo.Exists)
			{
				return CreateFailedAnalysis(transactionsFilePath, "File not found");
			}

			// Chart of Accounts is required for proper categorization
			if (string.IsNullOrWhiteSpace(accountsFilePath))
			{
				return CreateFailedAnalysis(transactionsFilePath, 
					"Chart of Accounts file (accounts.xlsx) is required");
			}

			if (!File.Exists(accountsFilePath))
			{
				return CreateFailedAnalysis(transactionsFilePath, $"Chart of Accounts file not found: {accountsFilePath}");
			}

			// Load account types from Chart of Accounts - this is required
			_logger.LogInformation("Loading account types from: {AccountsFile}", accountsFilePath);
			var accountsResult = await _accountsParser.ParseAsync(accountsFilePath, cancellationToken);
			
			if (!accountsResult.IsSuccess)
			{
				return CreateFailedAnalysis(transactionsFilePath, 
					$"Could not parse Chart of Accounts: {accountsResult.ErrorMessage}");
			}

			var typeLookup = accountsResult.ToLookup();
			_logger.LogInformation("Loaded {Count} account types from Chart of Accounts", typeLookup.Count);

			// Parse the transaction detail file
			var sections = await _reader.ReadSectionsAsync(transactionsFilePath, _schema, cancellationToken);

			_logger.LogInformation("Read {SectionCount} account sections from file", sections.Count);

			// The check is on sections, not transactions. A file with sections but no rows still
			// passes and gives null dates and zero counts.
			if (sections.Count == 0)
			{
				return CreateFailedAnalysis(transactionsFilePath, "No data found in file");
			}

			// Flatten all transactions
			var allTransactions = sections.SelectMany(s => s.Transactions).ToList();
			_logger.LogInformation("Found {TransactionCount} total transactions", allTransactions.Count);

			// Analyze unique accounts
			var accounts = AnalyzeAccounts(sections, typeLookup);
			_logger.LogInformation("Identified {AccountCount} accounts", accounts.Count);

			// Build a set of account names for filtering categories (O(1) lookups)
			var accountNames = accounts.Select(a => a.QboAccountName).ToHashSet(StringComparer.OrdinalIgnoreCase);

			// Analyze unique categories (filtering out account names and using QBO types)
			var categories = AnalyzeCategories(allTransactions, accountNames, typeLookup);
			_logger.LogInformation("Found {CategoryCount} unique categories", categories.Count);

			// Analyze unique payees
			var payees = AnalyzePayees(allTransactions);
			_logger.LogInformation("Found {PayeeCount} unique payees", payees.Count);

			// Calculate date range
			var startDate = allTransactions.MinBy(t => t.Date)?.Date;
			var endDate = allTransactions.MaxBy(t => t.Date)?.Date;

			// Transaction type breakdown
			var typeBreakdown = allTransactions
				.Where(t => !string.IsNullOrWhiteSpace(t.TransactionType))
				.GroupBy(t => t.TransactionType!)
				.ToDictionary(g => g.Key, g => g.Count());

			// Generate warnings
			var warnings = GenerateWarnings(accounts, sections);

			return new QboMigrationAnalysisDto
			{
				FilePath = transactionsFilePath,
				FileName = fileInfo.Name,
				FileSize = fileInfo.Length,
				StartDate = startDate,
				EndDate = endDate,
				TotalTransactionCount = allTransactions.Count,
				UniqueAccountCount = accounts.Count,
				UniqueCategoryCount = categories.Count,
				UniquePayeeCount = payees.Count,
				TransactionTypeBreakdown = typeBreakdown,
				Accounts = accounts,
				Categories = categories,
				Payees = payees,
				Warnings = warnings,
				IsValid = true
			};
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error analyzing QBO Transaction Detail file: {FilePath}", transactionsFilePath);
			return CreateFailedAnalysis(transactionsFilePath, $"Analysis failed: {ex.Message}");
		}
	}

	/// <summary>
	/// Analyze accounts from the transaction detail file, using typeLookup for accurate categorization.
	/// Sections that aren't found in the type lookup (e.g., expense/income categories) are skipped.
	/// </summary>
	private List<QboAccountInfo> AnalyzeAccounts(
		IReadOnlyList<QboTransactionDetailSection> sections,
		Dictionary<string, QboExportedAccountInfo> typeLookup)
	{
		var accounts = new List<QboAccountInfo>();
		var skippedSections = new List<(string Name, int TxnCount, string Reason)>();

		foreach (var section in sections)
		{
			var accountName = section.AccountName;

			// Get category and suggested type from Chart of Accounts
			// If the section isn't in the type lookup, it's not a real account (it's likely an expense/income category)
			RenlaRa.Application.Import.QboMigration.DTOs.QboAccountCategory category;
			AccountType suggestedType;
			decimal? exportedBalance = null;

			// A section becomes an account only if its name is in the Chart of Accounts and its
			// category is neither ExpenseOrIncome nor Other. Every other section is logged and
			// left out of the result.
			if (typeLookup != null && typeLookup.TryGetValue(accountName, out var coaEntry))
			{
				// Use the type from Chart of Accounts export
				category = coaEntry.GetCategory();
				suggestedType = coaEntry.GetSuggestedAccountType();
				exportedBalance = coaEntry.Balance;
				_logger.LogDebug("Account '{Account}' type from COA: {Type} ({Category})",
					accountName, coaEntry.QboType, category);

				// If the type is ExpenseOrIncome or Other, this isn't a real account
				// (it's likely an expense/income category that appears in account groupings)
				if (category == RenlaRa.Application.Import.QboMigration.DTOs.QboAccountCategory.ExpenseOrIncome
					|| category == RenlaRa.Application.Import.QboMigration.DTOs.QboAccountCategory.Other)
				{
					skippedSections.Add((accountName, section.TransactionCount,
						$"Type '{coaEntry.QboType}' is {category}, not a real account"));
					continue;
				}
			}
			else
			{
				// Not in COA - likely an expense/income category, not a real account
				skippedSections.Add((accountName, section.TransactionCount,
					"Not found in accounts.xlsx - likely an expense/income category"));
				continue;
			}

			var totalDebits = section.TotalDeposits;
			var totalCredits = section.TotalWithdrawals;

			// Deposits are reported as debits and withdrawals as credits, whatever the account
			// type.
			var debit = totalDebits;
			var credit = totalCredits;

			// Determine if this is a primary account (has actual money movement)
			var isPrimaryAccount = category == RenlaRa.Application.Import.QboMigration.DTOs.QboAccountCategory.BankAccount ||
				category == RenlaRa.Application.Import.QboMigration.DTOs.QboAccountCategory.CreditCard ||
				category == RenlaRa.Application.Import.QboMigration.DTOs.QboAccountCategory.Loan;

			// Receivable and payable accounts can be skipped
			var canSkip = category == RenlaRa.Application.Import.QboMigration.DTOs.QboAccountCategory.AccountsReceivable ||
				category == RenlaRa.Application.Import.QboMigration.DTOs.QboAccountCategory.AccountsPayable;

			string? skipReason = null;
			if (canSkip)
			{
				skipReason = category == RenlaRa.Application.Import.QboMigration.DTOs.QboAccountCategory.AccountsReceivable
					? "Accounts Receivable - use Invoicing module instead"
					: "Accounts Payable - use Bills module instead";
			}

			accounts.Add(new QboAccountInfo
			{
				QboAccountName = accountName,
				InferredCategory = category,
				SuggestedAccountType = suggestedType,
				TransactionCount = section.TransactionCount,
				TotalDebits = debit,
				TotalCredits = credit,
				FirstTransactionDate = section.FirstDate,
				LastTransactionDate = section.LastDate,
				IsPrimaryAccount = isPrimaryAccount,
				AppearsInAccountColumn = true,
				AppearsInDistributionColumn = false,
				TransactionsInAccountColumn = section.TransactionCount,
				TransactionsInDistributionColumn = 0,
				CanSkip = canSkip,
				SkipReason = skipReason,
				// Prefer the balance from the Chart of Accounts export over the section's final balance.
				ExportedBalance = exportedBalance ?? section.FinalBalance
			});
		}

		// Log skipped sections
		if (skippedSections.Count > 0)
		{
			var skippedTxns = skippedSections.Sum(s => s.TxnCount);
			_logger.LogWarning(
				"Skipped {Count} sections ({TxnCount} transactions) that are not valid accounts: {Sections}",
				skippedSections.Count,
				skippedTxns,
				string.Join(", ", skippedSections.Select(s => $"'{s.Name}' ({s.TxnCount} txns: {s.Reason})")));
		}

		// Bank, credit card and loan accounts are listed first, then the rest by name, so the
		// accounts that carry money movement head the list.
		return accounts.OrderByDescending(a => a.IsPrimaryAccount)
			.ThenBy(a => a.QboAccountName)
			.ToList();
	}

	/// <summary>
	/// Analyze categories, using Chart of Accounts lookup to filter out non-category items.
	/// </summary>
	private List<QboCategoryInfo> AnalyzeCategories(
		IReadOnlyList<QboTransactionDetailRow> transactions,
		HashSet<string> accountNames,
		Dictionary<string, QboExportedAccountInfo>? typeLookup)
	{
		var categoryData = new Dictionary<string, (
			int Count,
			decimal TotalAmount,
			List<string> Payees,
			string? QboType)>(StringComparer.OrdinalIgnoreCase);

		foreach (var txn in transactions)
		{
			var categoryName = txn.Category;
			if (string.IsNullOrWhiteSpace(categoryName))
				continue;

			// Check if this "category" is actually an account in the Chart of Accounts
			// If so, skip it - it's not a real category
			if (typeLookup != null && typeLookup.TryGetValue(categoryName, out var coaEntry))
			{
				var accountCategory = coaEntry.GetCategory();
				if (accountCategory != RenlaRa.Application.Import.QboMigration.DTOs.QboAccountCategory.ExpenseOrIncome)
				{
					// This is an account (bank, credit card, asset, etc.), not a category
					_logger.LogDebug(
						"Skipping '{Category}' - QBO type '{Type}' is {AccountCategory}, not a category",
						categoryName, coaEntry.QboType, accountCategory);
					continue;
				}
			}
			else if (accountNames.Contains(categoryName))
			{
				// Not in type lookup but is a known account name - skip as category
				_logger.LogDebug(
					"Skipping '{Category}' as category - it matches an account name being imported",
					categoryName);
				continue;
			}

			// Tuples are value types. The changed copy is written back to the dictionary at the
			// end of the loop. Without that write-back the counts would be lost, although the
			// payee list is shared by reference.
			if (!categoryData.TryGetValue(categoryName, out var data))
			{
				// Get QBO type from Chart of Accounts for better categorization
				string? qboType = null;
				if (typeLookup != null && typeLookup.TryGetValue(categoryName, out var coaData))
				{
					qboType = coaData.QboType;
				}
				data = (0, 0m, new List<string>(), qboType);
			}

			data.Count++;
			// Amounts are added as absolute values, so refunds add to the total instead of
			// cancelling charges. For example, 100 and -30 give 130, not 70.
			data.TotalAmount += Math.Abs(txn.Amount);

			if (!string.IsNullOrWhiteSpace(txn.Payee))
			{
				data.Payees.Add(txn.Payee);
			}

			categoryData[categoryName] = data;
		}

		return categoryData.Select(kvp => new QboCategoryInfo
		{
			QboCategoryName = kvp.Key,
			InferredType = DetermineCategoryType(kvp.Key, kvp.Value.QboType, typeLookup),
			UsageCount = kvp.Value.Count,
			TotalAmount = kvp.Value.TotalAmount,
			TopPayees = kvp.Value.Payees.GroupBy(p => p, StringComparer.OrdinalIgnoreCase)
				.OrderByDescending(g => g.Count())
				.Take(3)
				.Select(g => g.Key)
				.ToList()
		}).OrderByDescending(c => c.UsageCount).ToList();
	}

	/// <summary>
	/// Determines category type, preferring the QBO account type from the Chart of Accounts
	/// lookup over inference from category name alone.
	/// </summary>
	private CategoryType DetermineCategoryType(
		string categoryName,
		string? qboType,
		Dictionary<string, QboExportedAccountInfo>? typeLookup)
	{
		// Priority 1: Use QBO Type from Account List directly (most authoritative)
		if (!string.IsNullOrWhiteSpace(qboType))
		{
			var typeFromAccountList = QboCategoryTypeInferrer.InferFromQboAccountType(qboType);
			if (typeFromAccountList.HasValue)
			{
				_logger.LogDebug("Category '{Category}' type from Account List '{QboType}': {CategoryType}",
					categoryName, qboType, typeFromAccountList.Value);
				return typeFromAccountList.Value;
			}
		}

		// Priority 2: Fallback - check Chart of Accounts lookup if qboType was null but account exists
		if (typeLookup != null && typeLookup.TryGetValue(categoryName, out var exportedAccount))
		{
			var typeFromLookup = QboCategoryTypeInferrer.InferFromQboAccountType(exportedAccount.QboType);
			if (typeFromLookup.HasValue)
			{
				_logger.LogDebug("Category '{Category}' type from Account List lookup '{QboType}': {CategoryType}",
					categoryName, exportedAccount.QboType, typeFromLookup.Value);
				return typeFromLookup.Value;
			}
		}

		// Priority 3: Fall back to name-based inference (last resort)
		_logger.LogDebug("Category '{Category}' not found in Account List, using name-based inference", categoryName);
		return QboCategoryTypeInferrer.Infer(categoryName);
	}

	/// <summary>
	/// Analyze payees from transactions
	/// </summary>
	private List<QboPayeeInfo> AnalyzePayees(IReadOnlyList<QboTransactionDetailRow> transactions)
	{
		var payeeData = new Dictionary<string, (int Count, decimal TotalAmount, Dictionary<string, int> Categories)>(StringComparer.OrdinalIgnoreCase);

		foreach (var txn in transactions)
		{
			var payeeName = txn.Payee;
			if (string.IsNullOrWhiteSpace(payeeName))
				continue;

			if (!payeeData.TryGetValue(payeeName, out var data))
			{
				data = (0, 0m, new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase));
			}

			data.Count++;
			data.TotalAmount += Math.Abs(txn.Amount);

			if (!string.IsNullOrWhiteSpace(txn.Category))
			{
				data.Categories.TryGetValue(txn.Category, out var catCount);
				data.Categories[txn.Category] = catCount + 1;
			}

			payeeData[payeeName] = data;
		}

		return payeeData.Select(kvp =>
		{
			// FirstOrDefault on an empty dictionary returns a default pair with a null Key, so the
			// null check below stands in for "no categories".
			var topCategory = kvp.Value.Categories.OrderByDescending(c => c.Value).FirstOrDefault();
			// The share of a payee's transactions that fall in its most common category. For
			// example, 6 of 8 gives 75.0. Transactions with no category still count in the
			// denominator. A payee with no categories gets 0.
			var consistencyPercent = kvp.Value.Count > 0 && topCategory.Key != null
				? (double)topCategory.Value / kvp.Value.Count * 100
				: 0;

			return new QboPayeeInfo
			{
				PayeeName = kvp.Key,
				TransactionCount = kvp.Value.Count,
				TotalAmount = kvp.Value.TotalAmount,
				MostCommonCategory = topCategory.Key,
				CategoryConsistencyPercent = consistencyPercent
			};
		}).OrderByDescending(p => p.TransactionCount).ToList();
	}

	/// <summary>
	/// Infer account category from account name using configurable patterns.
	/// </summary>
	private QboAccountCategory InferAccountCategoryFromName(string accountName)
	{
		// Patterns are compared in lower case, and the first matching group wins in this order:
		// bank, credit card, receivable, payable, loan. A name that contains both a bank pattern
		// and a loan pattern is treated as a bank account.
		var nameLower = accountName.ToLowerInvariant();

		if (_schema.BankAccountPatterns.Any(p => nameLower.Contains(p.ToLowerInvariant())))
			return QboAccountCategory.BankAccount;

		if (_schema.CreditCardPatterns.Any(p => nameLower.Contains(p.ToLowerInvariant())))
			return QboAccountCategory.CreditCard;

		if (_schema.ReceivablePatterns.Any(p => nameLower.Contains(p.ToLowerInvariant())))
			return QboAccountCategory.AccountsReceivable;

		if (_schema.PayablePatterns.Any(p => nameLower.Contains(p.ToLowerInvariant())))
			return QboAccountCategory.AccountsPayable;

		if (_schema.LoanPatterns.Any(p => nameLower.Contains(p.ToLowerInvariant())))
			return QboAccountCategory.Loan;

		// Check for expense/income indicators
		if (nameLower.Contains("expense") || nameLower.Contains("income") ||
			nameLower.Contains("revenue") || nameLower.Contains("cost of"))
			return QboAccountCategory.ExpenseOrIncome;

		return QboAccountCategory.Other;
	}

	/// <summary>
	/// Map QBO account category to RenlaRa account type
	/// </summary>
	private static AccountType MapToAccountType(QboAccountCategory category)
	{
		// Any category not listed here, including ExpenseOrIncome and Other, maps to Checking.
		return category switch
		{
			QboAccountCategory.BankAccount => AccountType.Checking,
			QboAccountCategory.CreditCard => AccountType.CreditCard,
			QboAccountCategory.AccountsReceivable => AccountType.AccountsReceivable,
			QboAccountCategory.AccountsPayable => AccountType.AccountsPayable,
			QboAccountCategory.Loan => AccountType.OtherLiability,
			QboAccountCategory.HoldingAccount => AccountType.Cash,
			_ => AccountType.Checking
		};
	}

	/// <summary>
	/// Generate warnings about the imported data
	/// </summary>
	private List<string> GenerateWarnings(
		IReadOnlyList<QboAccountInfo> accounts,
		IReadOnlyList<QboTransactionDetailSection> sections)
	{
		var warnings = new List<string>();

		// Check for balance mismatches
		foreach (var account in accounts)
		{
			// Only the first section with a matching name (ignoring case) is compared. Later
			// sections with the same name are ignored here.
			var section = sections.FirstOrDefault(s =>
				s.AccountName.Equals(account.QboAccountName, StringComparison.OrdinalIgnoreCase));

			// No warning is raised when either balance is missing.
			if (section?.FinalBalance != null)
			{
				if (account.ExportedBalance is { } exportedBalance)
				{
					var calculatedBalance = section.FinalBalance.Value;
					// Liability balances are exported with the opposite sign, so flip them before comparing
					var isLiability = account.InferredCategory == QboAccountCategory.CreditCard
						|| account.InferredCategory == QboAccountCategory.Loan;
					// Credit card and loan balances are negated before comparing, so an exported
					// 500.00 on a card matches a calculated -500.00. The warning text shows the
					// raw exported value, not the flipped one.
					var exportedForComparison = isLiability ? -exportedBalance : exportedBalance;
					var diff = calculatedBalance - exportedForComparison;
					// A tolerance of one cent lets rounding differences pass. A difference of
					// exactly 0.01 raises no warning; 0.02 does.
					if (Math.Abs(diff) > 0.01m)
					{
						warnings.Add(
							$"Balance mismatch for '{account.QboAccountName}': " +
							$"Calculated {calculatedBalance:C} vs Exported {exportedBalance:C} " +
							$"(difference: {diff:C})");

						_logger.LogWarning(
							"Balance mismatch for '{Account}': Calculated={Calculated:C}, Exported={Exported:C} (normalized={Normalized:C}), Diff={Diff:C}",
							account.QboAccountName, calculatedBalance, exportedBalance, exportedForComparison, diff);
					}
				}
			}
		}

		// Check for receivable/payable accounts
		var receivables = accounts.FirstOrDefault(a => a.InferredCategory == QboAccountCategory.AccountsReceivable);
		if (receivables != null)
		{
			warnings.Add(
				$"Accounts Receivable found ({receivables.TransactionCount} transactions). " +
				"Consider using the Invoicing module for A/R tracking instead of importing.");
		}

		var payables = accounts.FirstOrDefault(a => a.InferredCategory == QboAccountCategory.AccountsPayable);
		if (payables != null)
		{
			warnings.Add(
				$"Accounts Payable found ({payables.TransactionCount} transactions). " +
				"Consider using the Bills module for A/P tracking instead of importing.");
		}

		// Check for transactions without payee or category
		var noPayee = sections.SelectMany(s => s.Transactions).Count(t => string.IsNullOrWhiteSpace(t.Payee));
		if (noPayee > 0)
		{
			warnings.Add($"{noPayee} transactions have no payee and will need manual review.");
		}

		var noCategory = sections.SelectMany(s => s.Transactions).Count(t => string.IsNullOrWhiteSpace(t.Category));
		if (noCategory > 0)
		{
			warnings.Add($"{noCategory} transactions have no category. Consider using AI categorization after import.");
		}

		// Calculate and log grand total for validation
		var grandTotal = sections.Sum(s => s.FinalBalance ?? 0);
		_logger.LogInformation("Grand total across all accounts: {Total:C}", grandTotal);

		return warnings;
	}

	private static QboMigrationAnalysisDto CreateFailedAnalysis(string filePath, string errorMessage)
	{
		return new QboMigrationAnalysisDto
		{
			FilePath = filePath,
			FileName = Path.GetFileName(filePath),
			FileSize = 0,
			IsValid = false,
			ErrorMessage = errorMessage
		};
	}
}
