/*
 * Looks up a per-mile rate by calendar year from a fixed table and applies it to miles, rounding
 * to cents. Dates, the current year and deduction math all go through GetRate(int).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenlaRa.Domain.Mileage;

public static class MileageRates
{
    public static readonly Dictionary<int, decimal> StandardRates = new()
    {
        { 2020, 0.575m },
        { 2021, 0.56m },
        { 2022, 0.585m },
        { 2023, 0.655m },
        { 2024, 0.67m },
        { 2025, 0.70m },
        { 2026, 0.70m },

// Future rates would be added here
    };

    public static decimal GetRate(int year)
    {
        if (StandardRates.TryGetValue(year, out var rate))
        {
            return rate;
        }

// Future rates beyond known data — returns the latest known rate
        var maxYear = StandardRates.Keys.Max();
        // Any year missing from the table, earlier or later, gets the highest year's rate. For
        // example, both 2019 and 2030 return 0.70, taken from 2026.
        return StandardRates[maxYear];
    }

    public static decimal GetRate(DateOnly date)
    {
        return GetRate(date.Year);
    }

    public static decimal CurrentRate => GetRate(DateTime.Today.Year);

    public static decimal CalculateDeduction(decimal miles, DateOnly date)
    {
        return Math.Round(miles * GetRate(date), 2);
    }
}
