namespace RenlaRa.Domain.Budgeting.ValueObjects;

/// <summary>
/// Value Object representing expense priority/classification.
/// 
/// Organizes expenses into tiers to guide budget allocation decisions.
/// </summary>
public sealed record ExpensePriority
{
    /// <summary>
    /// Priority tier (lower number = higher importance).
    /// </summary>
    public ExpenseTier Tier { get; }
    
    /// <summary>
    /// Order within the tier (1 = highest within tier).
    /// </summary>
    public int OrderWithinTier { get; }
    
    /// <summary>
    /// True for fixed expenses (predictable), false for variable.
    /// </summary>
    public bool IsFixed { get; }
    
    /// <summary>
    /// Private so instances come only from the tier factories, which fix the tier and the
    /// fixed/variable default.
    /// </summary>
    private ExpensePriority(ExpenseTier tier, int orderWithinTier, bool isFixed)
    {
        Tier = tier;
        OrderWithinTier = orderWithinTier;
        IsFixed = isFixed;
    }
    
    /// <summary>
    /// True if this is an essential/fundamental expense.
    /// </summary>
    public bool IsEssential => Tier == ExpenseTier.Essential;
    
    /// <summary>
    /// True if this is an important expense.
    /// </summary>
    public bool IsImportant => Tier == ExpenseTier.Important;
    
    /// <summary>
    /// True if this is a savings/investment expense.
    /// </summary>
    public bool IsSavings => Tier == ExpenseTier.Savings;
    
    /// <summary>
    /// True if this is discretionary spending.
    /// </summary>
    public bool IsDiscretionary => Tier == ExpenseTier.Discretionary;
    
    /// <summary>
    /// Priority score for sorting (lower = more important).
    /// Combines tier and order for sorting.
    /// </summary>
    public int PriorityScore => (int)Tier * 100 + OrderWithinTier;
    
    /// <summary>
    /// Creates an Essential priority (fixed expense like rent, utilities).
    /// </summary>
    public static ExpensePriority Essential(int order, bool isFixed = true) 
        => new(ExpenseTier.Essential, order, isFixed);
    
    /// <summary>
    /// Creates an Important priority (mortgage, car payment, medical).
    /// </summary>
    public static ExpensePriority Important(int order, bool isFixed = false) 
        => new(ExpenseTier.Important, order, isFixed);
    
    /// <summary>
    /// Creates a Savings priority.
    /// </summary>
    public static ExpensePriority Savings(int order) 
        => new(ExpenseTier.Savings, order, false);
    
    /// <summary>
    /// Creates a Discretionary priority (entertainment, dining out).
    /// </summary>
    public static ExpensePriority Discretionary(int order) 
        => new(ExpenseTier.Discretionary, order, false);
    
    /// <summary>
    /// Default priority for uncategorized expenses.
    /// </summary>
    public static ExpensePriority Default => Discretionary(99);
}
