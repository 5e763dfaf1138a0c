/*
 * Checks that editing a disabled category rule that is limited to one account keeps that account
 * list and can turn the rule back on. Two accounts are created so the editor offers more accounts
 * than the rule uses. The rule is created for checking only and then disabled through the
 * mediator. The test opens the rule from the rules manager's edit command, sets it active and
 * saves. It then reads the stored rule back with disabled rules included.
 */
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Categorization.Commands.CreateCategoryRule;
using RenlaRa.Application.Categorization.Commands.ToggleCategoryRule;
using RenlaRa.Application.Categorization.Queries.GetAllCategoryRules;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class RuleEditorTests
{
    [Fact]
    public async Task Editing_a_disabled_account_rule_keeps_its_accounts_and_can_enable_it()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var checking = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Checking",
            Type = AccountType.Checking,
            FinancialClass = AccountType.Checking.GetDefaultFinancialClass(),
            InstitutionName = "First Bank"
        }));
        await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Savings",
            Type = AccountType.Savings,
            FinancialClass = AccountType.Savings.GetDefaultFinancialClass(),
            InstitutionName = "First Bank"
        }));
        // The rule applies only to checking. Savings exists so that a save which dropped or
        // widened the list would show in the final assertion.
        var ruleId = await mediator.Send(new CreateCategoryRuleCommand(
            "Rule: contains 'COFFEE'", CategoryRuleType.PayeePattern,
            PayeePattern: "COFFEE", RequiresManualReview: true,
            ApplicableAccountIds: [checking]));
        // Passing false disables the rule before the manager or editor ever loads it.
        await mediator.Send(new ToggleCategoryRuleCommand(ruleId, false));

        // The rules manager lists the rule, and its edit button opens the editor on it.
        var manager = new RulesManagerViewModel(mediator);
        await Until(() => !manager.IsLoading && manager.Rules.Count == 1);
        manager.Rules[0].EditCommand.Execute(null);
        var editor = manager.EditorViewModel!;
        editor.IsActive = true;
        // Waits until both accounts have loaded into the editor before saving, so the save runs
        // with the full set of choices present.
        await Until(() => editor.AvailableAccounts.Count == 2);
        await editor.SaveCommand.ExecuteAsync(null);

        // ErrorMessage is passed as the assertion's message, so a failed save reports its reason.
        Assert.False(editor.HasError, editor.ErrorMessage);
        var rule = Assert.Single(await mediator.Send(new GetAllCategoryRulesQuery(IncludeDisabled: true)));
        Assert.True(rule.IsEnabled);
        // The saved rule must list only checking, exactly as it was created.
        Assert.Equal([checking], rule.ApplicableAccountIds);
    }

    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
            await Task.Delay(25);
        Assert.True(done());
    }
}
