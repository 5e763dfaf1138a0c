namespace RenlaRa.Domain.Tax;

/// <summary>
/// Extension methods for ScheduleCLine enum.
/// </summary>
public static class ScheduleCLineExtensions
{
    /// <summary>
    /// Gets the official short label for UI display (e.g., "Gross receipts or sales").
    /// </summary>
    public static string GetDisplayName(this ScheduleCLine line)
    {
        // Values outside the named members fall to the default arm, and ToString on an undefined
        // enum value yields its number, so (ScheduleCLine)40 displays as "40".
        return line switch
        {
            ScheduleCLine.Line1_GrossReceipts => "Gross receipts or sales",
            ScheduleCLine.Line2_ReturnsAndAllowances => "Returns and allowances",
            ScheduleCLine.Line3_SubtractLine2FromLine1 => "Subtract line 2 from line 1",
            ScheduleCLine.Line4_CostOfGoodsSold => "Cost of goods sold",
            ScheduleCLine.Line5_GrossProfit => "Gross profit",
            ScheduleCLine.Line6_OtherIncome => "Other income",
            ScheduleCLine.Line7_GrossIncome => "Gross income (add lines 5 and 6)",
            ScheduleCLine.Line8_Advertising => "Advertising",
            ScheduleCLine.Line9_CarAndTruck => "Car and truck expenses",
            ScheduleCLine.Line10_CommissionsAndFees => "Commissions and fees",
            ScheduleCLine.Line11_ContractLabor => "Contract labor",
            ScheduleCLine.Line12_Depletion => "Depletion",
            ScheduleCLine.Line13_Depreciation => "Depreciation and section 179 expense",
            ScheduleCLine.Line14_EmployeeBenefitPrograms => "Employee benefit programs",
            ScheduleCLine.Line15_Insurance => "Insurance (other than health)",
            ScheduleCLine.Line16_InterestMortgage => "Interest (mortgage paid to banks, etc.)",
            ScheduleCLine.Line17_InterestOther => "Interest (other)",
            ScheduleCLine.Line18_LegalAndProfessional => "Legal and professional services",
            ScheduleCLine.Line19_OfficeExpense => "Office expense",
            ScheduleCLine.Line20_PensionAndProfitSharing => "Pension and profit-sharing plans",
            ScheduleCLine.Line21_RentVehiclesEquipment => "Rent or lease (vehicles, machinery, equipment)",
            ScheduleCLine.Line22_RentBusinessProperty => "Rent or lease (other business property)",
            ScheduleCLine.Line23_RepairsAndMaintenance => "Repairs and maintenance",
            ScheduleCLine.Line24_Supplies => "Supplies",
            ScheduleCLine.Line25_TaxesAndLicenses => "Taxes and licenses",
            ScheduleCLine.Line26_Travel => "Travel",
            ScheduleCLine.Line27_Meals => "Deductible meals (see instructions)",
            ScheduleCLine.Line28_Utilities => "Utilities",
            ScheduleCLine.Line29_Wages => "Wages",
            ScheduleCLine.Line30_OtherExpenses => "Other expenses (from line 48)",
            ScheduleCLine.Line31_TotalExpenses => "Total expenses (add lines 8-30)",
            ScheduleCLine.Line32_NetProfit => "Net profit or (loss)",
            _ => line.ToString()
        };
    }

    /// <summary>
    /// Gets the numeric line number.
    /// </summary>
    public static int GetLineNumber(this ScheduleCLine line) => (int)line;

    /// <summary>
    /// Determines if this line is an income line (lines 1-7).
    /// </summary>
    public static bool IsIncomeLine(this ScheduleCLine line) =>
        (int)line >= 1 && (int)line <= 7;

    /// <summary>
    /// Determines if this line is an expense line (lines 8-30).
    /// </summary>
    public static bool IsExpenseLine(this ScheduleCLine line) =>
        (int)line >= 8 && (int)line <= 30;

    /// <summary>
    /// Determines if this line is a calculated (non-user-entered) line.
    /// </summary>
    public static bool IsCalculatedLine(this ScheduleCLine line) => line switch
    {
        ScheduleCLine.Line3_SubtractLine2FromLine1 => true,
        ScheduleCLine.Line5_GrossProfit => true,
        ScheduleCLine.Line7_GrossIncome => true,
        ScheduleCLine.Line31_TotalExpenses => true,
        ScheduleCLine.Line32_NetProfit => true,
        _ => false
    };

    /// <summary>
    /// Determines if this line is a summary/aggregation line.
    /// </summary>
    public static bool IsSummaryLine(this ScheduleCLine line) =>
        line.IsCalculatedLine();
}
