/*
 * Holds the values the mortgage wizard gathers, grouped by step, as one mutable object that the
 * step view models share. FirstStatementStepViewModel reads it in its constructor to restore
 * earlier input. It writes it back in SaveStateAsync, or clears the statement fields in SkipAsync.
 * No property here is validated or kept in step with another.
 */
using System;
using System.Collections.Generic;
using RenlaRa.Application.DTOs.Loans;

namespace RenlaRa.Desktop.Services.Loans;

/// <summary>
/// Shared state that flows through all mortgage wizard steps.
/// </summary>
public class MortgageWizardState
{
    // Step 1: Statement
    public bool HasStatement { get; set; }
    /// <summary>
    /// Null means no statement balance; step 1 restores its statement inputs only when HasStatement
    /// is true and this has a value.
    /// </summary>
    public decimal? StatementUPB { get; set; }
    /// <summary>
    /// Step 1 sets this to statement UPB minus LoanAmount when adjusting and the two differ by a
    /// cent or more, else 0; 200,150 against 200,000 gives 150.
    /// </summary>
    public decimal StatementAdjustment { get; set; }
    public bool AdjustToMatchStatement { get; set; }
    public DateTime? StatementDate { get; set; }
    /// <summary>
    /// Step 1 sets this to null after a successful parse and on skip, so the uploaded bytes are not
    /// kept here.
    /// </summary>
    public byte[]? StatementPdfBytes { get; set; }
    public string? StatementFilename { get; set; }

    // Step 2: Loan Details
    public string LoanName { get; set; } = string.Empty;
    public string? LoanNickname { get; set; }
    public decimal LoanAmount { get; set; }
    public decimal InterestRate { get; set; }
    public int TermMonths { get; set; } = 360;
    public decimal MonthlyPayment { get; set; }
    public decimal EscrowAmount { get; set; }
    public DateTime? MaturityDate { get; set; }
    public MortgageLoanDetailsDto? ExtractedLoanDetails { get; set; }

    // Step 3: Events
    public List<TitleEventDto> Events { get; set; } = new();

    // Step 4: Balance Check
    public DateTime? BalanceDate { get; set; }
    public decimal? UserReportedBalance { get; set; }
    public decimal CalculatedBalance { get; set; }

    // Step 5: Breakdown
    public decimal PrincipalPaid { get; set; }
    public decimal InterestPaidLtd { get; set; }
    public decimal EscrowBalance { get; set; }
    public decimal TotalPaid { get; set; }

    // Step 6: Plan (optional)
    public string? RepaymentPlanType { get; set; }
    public decimal ExtraPaymentAmount { get; set; }
    public decimal BiweeklyExtra { get; set; }

    // Step 7: Review
    public bool StatementVerified { get; set; }

    // Prior Servicer Payment
    public bool IsPriorServicerPayment { get; set; }
    public string? PriorServicerName { get; set; }
    public DateTime? PriorPaymentDate { get; set; }

    // Statement Date Window (populated by the statement parser)
    public DateTime? StatementStartDate { get; set; }
    /// <summary>
    /// When a parse returns both dates, step 1 also copies the end date into StatementDate.
    /// </summary>
    public DateTime? StatementEndDate { get; set; }
}
