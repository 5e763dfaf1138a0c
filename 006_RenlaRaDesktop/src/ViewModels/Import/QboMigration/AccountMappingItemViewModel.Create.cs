using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

public partial class AccountMappingItemViewModel
{
    /// <summary>
    /// Wraps one account mapping of the migration plan; the editable state starts from the
    /// mapping, except the opening date, which stays unset until the user picks one.
    /// </summary>
    public AccountMappingItemViewModel(AccountMappingDto mapping)
    {
        _original = mapping;

        var info = mapping.AccountInfo;
        QboAccountName = mapping.QboAccountName;
        Category = info.InferredCategory;
        TransactionCount = mapping.TransactionCountToImport;
        TotalDebits = info.TotalDebits;
        TotalCredits = info.TotalCredits;
        SignCorrectedBalance = info.SignCorrectedBalance;
        CanSkip = info.CanSkip;
        SkipReason = info.SkipReason;
        MappingActions = Enum.GetValues<AccountMappingAction>();
        AccountTypes = Enum.GetValues<AccountType>();

        IsSelected = mapping.IsSelected;
        Action = mapping.Action;
        NewAccountName = mapping.NewAccountName;
        NewAccountType = mapping.NewAccountType;
        OpeningBalance = mapping.OpeningBalance;
        ExistingAccountId = mapping.ExistingAccountId;
        ExistingAccountName = mapping.ExistingAccountName;
        FlipSign = mapping.FlipSign;
    }
}
