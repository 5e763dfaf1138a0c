namespace RenlaRa.Domain.Tax;

/// <summary>
/// Standard Schedule C (Form 1040) line items for Profit or Loss from Business.
/// </summary>
public enum ScheduleCLine
{
    // Part I: Income
    /// <summary>Line 1 — Gross receipts or sales.</summary>
    Line1_GrossReceipts = 1,

    /// <summary>Line 2 — Returns and allowances.</summary>
    Line2_ReturnsAndAllowances = 2,

    /// <summary>Line 3 — Subtract line 2 from line 1 (calculated).</summary>
    Line3_SubtractLine2FromLine1 = 3,

    /// <summary>Line 4 — Cost of goods sold (COGS).</summary>
    Line4_CostOfGoodsSold = 4,

    /// <summary>Line 5 — Gross profit (calculated: line 3 minus line 4).</summary>
    Line5_GrossProfit = 5,

    /// <summary>Line 6 — Other income.</summary>
    Line6_OtherIncome = 6,

    /// <summary>Line 7 — Gross income (calculated: line 5 plus line 6).</summary>
    Line7_GrossIncome = 7,

    // Part II: Expenses
    /// <summary>Line 8 — Advertising.</summary>
    Line8_Advertising = 8,

    /// <summary>Line 9 — Car and truck expenses.</summary>
    Line9_CarAndTruck = 9,

    /// <summary>Line 10 — Commissions and fees.</summary>
    Line10_CommissionsAndFees = 10,

    /// <summary>Line 11 — Contract labor.</summary>
    Line11_ContractLabor = 11,

    /// <summary>Line 12 — Depletion.</summary>
    Line12_Depletion = 12,

    /// <summary>Line 13 — Depreciation and section 179 expense.</summary>
    Line13_Depreciation = 13,

    /// <summary>Line 14 — Employee benefit programs (other than line 15).</summary>
    Line14_EmployeeBenefitPrograms = 14,

    /// <summary>Line 15 — Insurance (other than health).</summary>
    Line15_Insurance = 15,

    /// <summary>Line 16 — Interest: mortgage (paid to banks, etc.).</summary>
    Line16_InterestMortgage = 16,

    /// <summary>Line 17 — Interest: other.</summary>
    Line17_InterestOther = 17,

    /// <summary>Line 18 — Legal and professional services.</summary>
    Line18_LegalAndProfessional = 18,

    /// <summary>Line 19 — Office expense.</summary>
    Line19_OfficeExpense = 19,

    /// <summary>Line 20 — Pension and profit-sharing plans.</summary>
    Line20_PensionAndProfitSharing = 20,

    /// <summary>Line 21 — Rent or lease (vehicles, machinery and equipment).</summary>
    Line21_RentVehiclesEquipment = 21,

    /// <summary>Line 22 — Rent or lease (other business property).</summary>
    Line22_RentBusinessProperty = 22,

    /// <summary>Line 23 — Repairs and maintenance.</summary>
    Line23_RepairsAndMaintenance = 23,

    /// <summary>Line 24 — Supplies (not included in line 4).</summary>
    Line24_Supplies = 24,

    /// <summary>Line 25 — Taxes and licenses.</summary>
    Line25_TaxesAndLicenses = 25,

    /// <summary>Line 26 — Travel (not meals; line 27).</summary>
    Line26_Travel = 26,

    /// <summary>Line 27 — Deductible meals (see instructions).</summary>
    Line27_Meals = 27,

    /// <summary>Line 28 — Utilities.</summary>
    Line28_Utilities = 28,

    /// <summary>Line 29 — Wages (less employment credits).</summary>
    Line29_Wages = 29,

    /// <summary>Line 30 — Other expenses (from line 48).</summary>
    Line30_OtherExpenses = 30,

    /// <summary>Line 31 — Total expenses (calculated: sum of lines 8-30).</summary>
    Line31_TotalExpenses = 31,

    /// <summary>Line 32 — Net profit or (loss) (calculated: line 7 minus line 31).</summary>
    Line32_NetProfit = 32
}
