namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// The kind of work the user does, chosen on the first setup step.
/// </summary>
public enum BusinessType
{
    Freelancer,
    SmallBusiness,
    SideHustle,
    PersonalOnly
}

/// <summary>
/// How transactions get categorized; None until the AI step is saved.
/// </summary>
public enum AICategorization
{
    None,
    RulesOnly,
    Local,
    Cloud
}

/// <summary>
/// Whether the user buys on Amazon often enough to want order matching; None until chosen.
/// </summary>
public enum AmazonUsageOption
{
    None,
    UseFrequently
}

/// <summary>
/// How far an Amazon order total may differ from the bank amount; the slider's 0, 1 and 2.
/// </summary>
public enum AmazonMatchSensitivity
{
    Strict,
    Default,
    Loose
}

/// <summary>
/// Where the user's existing data comes from on the import step.
/// </summary>
public enum ImportSource
{
    StartFresh,
    QuickBooks,
    BankFiles
}

/// <summary>
/// The two QuickBooks export kinds the import step's file picker takes (*.xlsx, *.csv).
/// </summary>
public enum QuickBooksFileType
{
    Excel,
    Csv
}

/// <summary>
/// What the user chose to do when the setup wizard ends.
/// </summary>
public enum WizardNextAction
{
    Dashboard,
    SyncBank,
    StartTour
}

/// <summary>
/// The AI setup dialog's phases, from hardware detection to the end.
/// </summary>
public enum AISetupState
{
    DetectingHardware,
    ShowingRecommendation,
    Downloading,
    Complete,
    Skipped,
    Error
}
