/*
 * Checks account mappings before a migration import and returns the resulting errors and warnings
 * as one list. Validate runs five checks in a fixed order, and each appends to the same shared
 * list, so issues come back grouped by check in that order. No check stops the others. An empty
 * mappings list yields both the no-selection error and the missing accounts file error.
 */
using RenlaRa.Application.Import.QboMigration.DTOs;

namespace RenlaRa.Application.Import.QboMigration.Services;

public class QboMigrationValidator : IQboMigrationValidator
{
    /// <summary>
    /// Returns an empty list when every check passes, and callers tell blocking errors from
    /// warnings by Severity.
    /// </summary>
    public IReadOnlyList<ValidationIssueDto> Validate(
        IReadOnlyList<AccountMappingDto> accountMappings,
        IReadOnlyList<CategoryMappingDto> categoryMappings,
        QboMigrationAnalysisDto analysis)
    {
        List<ValidationIssueDto> issues = new List<ValidationIssueDto>();

        ValidateAccountsSelected(accountMappings, issues);
        ValidateDuplicateAccountNames(accountMappings, issues);
        ValidateAccountsReceivableWarning(accountMappings, issues);
        ValidateBalanceMismatches(accountMappings, issues);
        ValidateAccountsFileProvided(accountMappings, issues);

        return issues;
    }

    /// <summary>
    /// Adds one error when no mapping is selected, which includes an empty list.
    /// </summary>
    private static void ValidateAccountsSelected(
        IReadOnlyList<AccountMappingDto> accountMappings,
        List<ValidationIssueDto> issues)
    {
        bool anySelected = accountMappings.Any(m => m.IsSelected);
        if (!anySelected)
        {
            issues.Add(new ValidationIssueDto
            {
                Message = "No accounts selected for import",
                Severity = ValidationSeverity.Error
            });
        }
    }

    private static void ValidateDuplicateAccountNames(
        IReadOnlyList<AccountMappingDto> accountMappings,
        List<ValidationIssueDto> issues)
    {
        // Only selected mappings that create new accounts are compared, so mappings into existing
        // accounts never clash here. Names are grouped ignoring case, so "Cash" and "cash" count
        // as one duplicate and produce a single error that uses the first-seen spelling.
        IEnumerable<string?> duplicateNewNames = accountMappings
            .Where(m => m.IsSelected && m.Action == AccountMappingAction.CreateNew)
            .GroupBy(m => m.NewAccountName, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1)
            .Select(g => g.Key);

        foreach (string? duplicateName in duplicateNewNames)
        {
            issues.Add(new ValidationIssueDto
            {
                Message = $"Duplicate account name: {duplicateName}",
                Severity = ValidationSeverity.Error,
                AccountName = duplicateName
            });
        }
    }

    private static void ValidateAccountsReceivableWarning(
        IReadOnlyList<AccountMappingDto> accountMappings,
        List<ValidationIssueDto> issues)
    {
        // Only the first selected receivable account is reported, so several such accounts still
        // yield one warning.
        AccountMappingDto? arAccount = accountMappings
            .FirstOrDefault(m => m.IsSelected && m.AccountInfo.InferredCategory == QboAccountCategory.AccountsReceivable);

        if (arAccount != null)
        {
            issues.Add(new ValidationIssueDto
            {
                Message = "Accounts Receivable transactions may not import correctly. Consider using the Invoicing module.",
                Severity = ValidationSeverity.Warning,
                AccountName = arAccount.QboAccountName
            });
        }
    }

    private static void ValidateBalanceMismatches(
        IReadOnlyList<AccountMappingDto> accountMappings,
        List<ValidationIssueDto> issues)
    {
        // Accounts without an exported balance are skipped because there is nothing to compare,
        // and this filter is what lets the later read of ExportedBalance use the null-forgiving
        // operator.
        List<AccountMappingDto> selectedWithBalance = accountMappings
            .Where(m => m.IsSelected && m.AccountInfo.ExportedBalance.HasValue)
            .ToList();

        foreach (AccountMappingDto? mapping in selectedWithBalance)
        {
            if (!mapping.AccountInfo.BalanceMatches)
            {
                decimal calculated = mapping.AccountInfo.SignCorrectedBalance;
                decimal exported = mapping.AccountInfo.ExportedBalance!.Value;
                decimal diff = mapping.AccountInfo.BalanceDifference!.Value;

                issues.Add(new ValidationIssueDto
                {
                    Message = $"Balance mismatch: calculated {calculated:C} vs exported {exported:C} (difference: {diff:C}). " +
                              "This may indicate missing transactions or incorrect data.",
                    Severity = ValidationSeverity.Error,
                    AccountName = mapping.QboAccountName
                });
            }
        }
    }

    private static void ValidateAccountsFileProvided(
        IReadOnlyList<AccountMappingDto> accountMappings,
        List<ValidationIssueDto> issues)
    {
        // Any mapping with an exported balance is taken as a sign that the accounts export was
        // supplied. With none, an error is added.
        bool hasAccountsFile = accountMappings.Any(m => m.AccountInfo.ExportedBalance.HasValue);
        if (!hasAccountsFile)
        {
            issues.Add(new ValidationIssueDto
            {
                Message = "Accounts.xlsx file is required. Please go back and select the Chart of Accounts export file.",
                Severity = ValidationSeverity.Error
            });
        }
    }
}
