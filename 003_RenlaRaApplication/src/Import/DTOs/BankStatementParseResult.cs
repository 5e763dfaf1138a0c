namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// Holds one parsed statement. Build it through Successful or Failed, because Successful also
/// derives the balance-check fields.
/// </summary>
public record BankStatementParseResult
{
	public DateOnly? StatementStartDate { get; init; }
	public DateOnly? StatementEndDate { get; init; }
	public decimal? BeginningBalance { get; init; }
	public decimal? EndingBalance { get; init; }
	public string? AccountNumber { get; init; }
	public string? AccountType { get; init; }
	public string? BankName { get; init; }
	public IReadOnlyList<ParsedTransaction> Transactions { get; init; } = [];
	public bool Success { get; init; }
	public string? ErrorMessage { get; init; }
	public decimal Confidence { get; init; }
	public string? RawExtractedText { get; init; }

	/// <summary>Name of the OCR provider that produced this result.</summary>
	public string? ProviderName { get; init; }

	/// <summary>
	/// Indicates whether the beginning balance + transactions = ending balance.
	/// Null if validation couldn't be performed (missing balances).
	/// </summary>
	public bool? BalanceValidationPassed { get; init; }

	/// <summary>The calculated ending balance (BeginningBalance + sum of transactions).</summary>
	public decimal? CalculatedEndingBalance { get; init; }

	/// <summary>
	/// Warning message if balance validation failed.
	/// Contains details about the discrepancy to help identify extraction errors.
	/// </summary>
	public string? ValidationWarning { get; init; }

	/// <summary>
	/// Principal / interest / escrow breakdowns extracted from a mortgage statement
	/// "Payment Breakdown" panel. Null when the statement isn't a mortgage statement
	/// or no breakdown rows were captured. One entry per payment in the panel,
	/// keyed by PaymentDate.
	/// </summary>
	public IReadOnlyList<LoanStatementPaymentBreakdown>? LoanPaymentBreakdowns { get; init; }

	public IReadOnlyList<InstallmentPurchase>? InstallmentPurchases { get; init; }

	public static BankStatementParseResult Successful(
		IReadOnlyList<ParsedTransaction> transactions,
		decimal confidence,
		string providerName,
		DateOnly? startDate = null,
		DateOnly? endDate = null,
		decimal? beginningBalance = null,
		decimal? endingBalance = null,
		string? accountNumber = null,
		string? accountType = null,
		string? bankName = null,
		string? rawText = null,
		IReadOnlyList<LoanStatementPaymentBreakdown>? loanPaymentBreakdowns = null,
		IReadOnlyList<InstallmentPurchase>? installmentPurchases = null)
	{
		// Perform balance validation
		bool? balanceValidationPassed = null;
		decimal? calculatedEndingBalance = null;
		string? validationWarning = null;

		// Validation needs both balances and at least one transaction. With an empty transaction
		// list all three check fields stay null and no warning is produced.
		if (beginningBalance.HasValue && endingBalance.HasValue && transactions.Count > 0)
		{
			// Calculate sum of all transaction amounts
			// By convention: positive = money IN (deposits), negative = money OUT (charges/payments to others)
			// Outgoing payments are already negative, so simply SUM everything
			var sumOfTransactions = transactions
				.Where(t => t.Amount.HasValue)
				.Sum(t => t.Amount!.Value);

			// Example: a beginning balance of 1,000.00 with +500.00 and -200.00 gives 1,300.00,
			// which is then compared to the stated ending balance.
			calculatedEndingBalance = beginningBalance.Value + sumOfTransactions;

			// Allow a small tolerance for rounding (1 cent)
			var difference = Math.Abs(calculatedEndingBalance.Value - endingBalance.Value);
			// Passes when the gap is at most one cent, inclusive. 0.01 passes and 0.02 fails.
			balanceValidationPassed = difference <= 0.01m;

			if (!balanceValidationPassed.Value)
			{
				validationWarning = $"Balance mismatch detected: Beginning ({beginningBalance:C}) + Transactions ({sumOfTransactions:C}) = {calculatedEndingBalance:C}, but statement shows ending balance of {endingBalance:C}. Difference: {difference:C}. Please verify the amounts are correct - the AI may have confused columns (e.g., running balance vs. amount).";
			}
		}
		else if (transactions.Count > 0 && !beginningBalance.HasValue && !endingBalance.HasValue)
		{
			// No balances available - can't validate
			validationWarning = "Could not validate transaction amounts because beginning/ending balances were not extracted. Please review the amounts carefully.";
		}

		return new BankStatementParseResult
		{
			Success = true,
			Transactions = transactions,
			Confidence = confidence,
			ProviderName = providerName,
			StatementStartDate = startDate,
			StatementEndDate = endDate,
			BeginningBalance = beginningBalance,
			EndingBalance = endingBalance,
			AccountNumber = accountNumber,
			AccountType = accountType,
			BankName = bankName,
			RawExtractedText = rawText,
			BalanceValidationPassed = balanceValidationPassed,
			CalculatedEndingBalance = calculatedEndingBalance,
			ValidationWarning = validationWarning,
			LoanPaymentBreakdowns = loanPaymentBreakdowns,
			InstallmentPurchases = installmentPurchases
		};
	}

	/// <summary>
	/// Failed leaves Confidence at 0 and every balance-check field null. Transactions is set to an
	/// empty list rather than null, so callers can enumerate it without a check.
	/// </summary>
	public static BankStatementParseResult Failed(string errorMessage, string? rawText = null)
	{
		return new BankStatementParseResult
		{
			Success = false,
			ErrorMessage = errorMessage,
			Transactions = [],
			RawExtractedText = rawText
		};
	}
}

/// <summary>
/// One row in a mortgage statement's "Payment Breakdown" panel, e.g.:
/// <c>07/26/2025  $ 1,015.14  $ 249.14  $ 614.83  $ 149.17</c>.
/// Describes exactly how the total payment was allocated at the statement's servicer.
/// </summary>
public record LoanStatementPaymentBreakdown(
	DateOnly PaymentDate,
	decimal TotalPayment,
	decimal PrincipalPortion,
	decimal InterestPortion,
	decimal EscrowPortion);
