namespace RenlaRa.Domain.Tax;

/// <summary>
/// IRS Schedule C (Form 1040) line items for business expenses
/// </summary>
public enum ScheduleCLine
{
    // Part I - Income
    /// <summary>1. Gross receipts or sales</summary>
    Line1_GrossReceipts = 1,

    /// <summary>2. Returns and allowances</summary>
    Line2_ReturnsAndAllowances = 2,

    /// <summary>3. Subtract line 2 from line 1</summary>
    Line3_SubtractLine2FromLine1 = 3,

    /// <summary>4. Cost of goods sold (from Part III)</summary>
    Line4_CostOfGoodsSold = 4,

    /// <summary>5. Gross profit (line 3 minus line 4)</summary>
    Line5_GrossProfit = 5,

    /// <summary>6. Other income</summary>
    Line6_OtherIncome = 6,

    /// <summary>7. Gross income (line 5 plus line 6)</summary>
    Line7_GrossIncome = 7,

    // Part II - Expenses
    /// <summary>8. Advertising</summary>
    Line8_Advertising = 8,

    /// <summary>9. Car and truck expenses</summary>
    Line9_CarAndTruck = 9,

    /// <summary>10. Commissions and fees</summary>
    Line10_CommissionsAndFees = 10,

    /// <summary>11. Contract labor</summary>
    Line11_ContractLabor = 11,

    /// <summary>12. Depletion</summary>
    Line12_Depletion = 12,

    /// <summary>13. Depreciation and section 179 expense</summary>
    Line13_Depreciation = 13,

    /// <summary>14. Employee benefit programs</summary>
    Line14_EmployeeBenefitPrograms = 14,

    /// <summary>15. Insurance (other than health)</summary>
    Line15_Insurance = 15,

    /// <summary>16a. Mortgage interest</summary>
    Line16_InterestMortgage = 16,

    /// <summary>16b. Other interest</summary>
    Line17_InterestOther = 17,

    /// <summary>17. Legal and professional services</summary>
    Line18_LegalAndProfessional = 18,

    /// <summary>18. Office expense</summary>
    Line19_OfficeExpense = 19,

    /// <summary>19. Pension and profit-sharing plans</summary>
    Line20_PensionAndProfitSharing = 20,

    /// <summary>20. Rent: vehicles, machinery, equipment</summary>
    Line21_RentVehiclesEquipment = 21,

    /// <summary>20b. Rent: other business property</summary>
    Line22_RentBusinessProperty = 22,

    /// <summary>21. Repairs and maintenance</summary>
    Line23_RepairsAndMaintenance = 23,

    /// <summary>22. Supplies</summary>
    Line24_Supplies = 24,

    /// <summary>23. Taxes and licenses</summary>
    Line25_TaxesAndLicenses = 25,

    /// <summary>24a. Travel</summary>
    Line26_Travel = 26,

    /// <summary>24b. Deductible meals</summary>
    Line27_Meals = 27,

    /// <summary>25. Utilities</summary>
    Line28_Utilities = 28,

    /// <summary>26. Wages (less employment credits)</summary>
    Line29_Wages = 29,

    /// <summary>27a. Other expenses (from line 48)</summary>
    Line30_OtherExpenses = 30,

    /// <summary>28. Total expenses</summary>
    Line31_TotalExpenses = 31,

    /// <summary>31. Net profit or loss (line 7 minus line 28)</summary>
    Line32_NetProfit = 32
}
