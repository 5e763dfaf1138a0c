/*
 * Builds loan amortization schedules. CalculateMonthlyPayment gives the level payment for a
 * principal, an annual percentage rate and a term. GenerateSchedule walks period by period from
 * the start date, splitting each payment into interest, principal, escrow and extra principal,
 * while tracking the balance and running totals. When rate periods are given,
 * GetActiveRateAndEscrow picks the one in force on each payment date; that can change the rate and
 * escrow and, without a fixed payment, re-amortize the remaining balance. Weekly and biweekly
 * schedules scale the monthly figures by 12/52 and 12/26.
 */
using RenlaRa.Domain.Accounts.TypeData;

namespace RenlaRa.Domain.Accounts.Services;

/// <summary>
/// One schedule row. PrincipalPortion already includes ExtraPayment, PaymentAmount adds interest
/// and escrow on top, and RemainingBalance is the balance after this row.
/// </summary>
public record AmortizationEntry(
    int PaymentNumber,
    DateOnly PaymentDate,
    decimal PaymentAmount,
    decimal PrincipalPortion,
    decimal InterestPortion,
    decimal EscrowPortion,
    decimal ExtraPayment,
    decimal RemainingBalance,
    decimal CumulativeInterest,
    decimal CumulativePrincipal);

public static class LoanAmortizationCalculator
{
    public static decimal CalculateMonthlyPayment(decimal principal, decimal annualRate, int termMonths)
    {
        if (termMonths <= 0) return 0;
        if (principal <= 0) return 0;

        if (annualRate == 0)
            return Math.Round(principal / termMonths, 2);

        // Math.Pow needs doubles, so the rate is converted and the result rounded to cents. For
        // example, 100000 at 6% over 360 months gives r = 0.005, factor ≈ 6.0226 and payment ≈
        // 599.55.
        var r = (double)annualRate / 100.0 / 12.0;
        var n = termMonths;
        var factor = Math.Pow(1 + r, n);
        var payment = (double)principal * (r * factor) / (factor - 1);
        return Math.Round((decimal)payment, 2);
    }

    public static (decimal Rate, decimal Escrow) GetActiveRateAndEscrow(
        List<LoanRatePeriod>? periods,
        decimal defaultRate,
        decimal defaultEscrow,
        DateOnly asOfDate)
    {
        if (periods is null || periods.Count == 0)
            return (defaultRate, defaultEscrow);

        // Picks the latest period effective on or before the date. If every period starts later,
        // the defaults apply.
        var active = periods
            .Where(p => p.EffectiveDate <= asOfDate)
            .OrderByDescending(p => p.EffectiveDate)
            .FirstOrDefault();

        if (active is null)
            return (defaultRate, defaultEscrow);

        return (active.InterestRate, active.MonthlyEscrow);
    }

    public static List<AmortizationEntry> GenerateSchedule(
        decimal principal,
        decimal annualRate,
        int termMonths,
        DateOnly startDate,
        string frequency = "Monthly",
        decimal? fixedPayment = null)
    {
        // Convenience overload with no rate periods, no escrow and no extra payment.
        return GenerateSchedule(principal, annualRate, termMonths, startDate, frequency, fixedPayment, null, 0, 0);
    }

    public static List<AmortizationEntry> GenerateSchedule(
        decimal principal,
        decimal annualRate,
        int termMonths,
        DateOnly startDate,
        string frequency,
        decimal? fixedPayment,
        List<LoanRatePeriod>? ratePeriods,
        decimal defaultEscrow,
        decimal extraPayment)
    {
        if (principal <= 0 || termMonths <= 0)
            return new List<AmortizationEntry>();

        var entries = new List<AmortizationEntry>();
        var balance = principal;
        var cumulativeInterest = 0m;
        var cumulativePrincipal = 0m;

        // The first payment falls one period after the start date. Any frequency other than
        // exactly "BiWeekly" or "Weekly" is treated as monthly.
        var currentDate = frequency switch
        {
            "BiWeekly" => startDate.AddDays(14),
            "Weekly" => startDate.AddDays(7),
            _ => startDate.AddMonths(1)
        };

        // Integer division truncates; for example, 5 months biweekly gives 130 / 12 = 10 periods.
        var periodsCount = frequency switch
        {
            "BiWeekly" => termMonths * 26 / 12,
            "Weekly" => termMonths * 52 / 12,
            _ => termMonths
        };

        var hasPeriodChanges = ratePeriods is not null && ratePeriods.Count > 0;
        var activeRate = annualRate;
        var activeEscrow = defaultEscrow;
        var activePayment = fixedPayment ?? CalculateMonthlyPayment(principal, activeRate, termMonths);

        for (int i = 1; i <= periodsCount && balance > 0; i++)
        {
            if (hasPeriodChanges)
            {
                var (rate, escrow) = GetActiveRateAndEscrow(ratePeriods!, annualRate, defaultEscrow, currentDate);

                if (rate != activeRate)
                {
                    activeRate = rate;
                    // Converts the periods left into months for re-amortizing. For example,
                    // biweekly with 780 periods at i = 261 leaves 520 periods, which is 240
                    // months.
                    var remainingPeriods = periodsCount - i + 1;
                    var remainingMonths = frequency switch
                    {
                        "BiWeekly" => (int)Math.Round(remainingPeriods * 12m / 26),
                        "Weekly" => (int)Math.Round(remainingPeriods * 12m / 52),
                        _ => remainingPeriods
                    };
                    if (fixedPayment is null && remainingMonths > 0)
                        activePayment = CalculateMonthlyPayment(balance, activeRate, remainingMonths);
                }

                activeEscrow = escrow;

                var periodChange = ratePeriods!
                    .Where(p => p.EffectiveDate <= currentDate)
                    .OrderByDescending(p => p.EffectiveDate)
                    .FirstOrDefault();

                // A balance override applies only on the exact payment date the period takes
                // effect.
                if (periodChange?.Balance is not null && periodChange.EffectiveDate == currentDate)
                {
                    balance = periodChange.Balance.Value;
                }
            }

            var periodRate = frequency switch
            {
                "BiWeekly" => activeRate / 100m / 26,
                "Weekly" => activeRate / 100m / 52,
                _ => activeRate / 100m / 12
            };

            // Scales the monthly payment per period; for example, 599.55 × 12 / 26 = 276.72
            // biweekly.
            var periodPayment = frequency switch
            {
                "BiWeekly" => Math.Round(activePayment * 12 / 26, 2),
                "Weekly" => Math.Round(activePayment * 12 / 52, 2),
                _ => activePayment
            };

            var interest = Math.Round(balance * periodRate, 2);
            // Caps the payment at the payoff amount, so the last payment is not overpaid.
            var principalPaid = Math.Min(periodPayment, balance + interest);
            var principalPortion = principalPaid - interest;
            // Extra principal never exceeds what remains after the regular principal and is never
            // negative.
            var extra = Math.Min(extraPayment, Math.Max(0, balance - principalPortion));

            // On payoff, or on the last scheduled period, the row takes the whole remaining
            // balance and drops extra. The final payment can therefore differ from the regular
            // one, and rounding leftovers are cleared.
            if (principalPortion + extra >= balance || i >= periodsCount)
            {
                principalPortion = balance;
                extra = 0;
                principalPaid = principalPortion + interest;
                balance = 0;
            }
            else
            {
                balance -= (principalPortion + extra);
            }

            // Escrow is added to what is paid but never reduces the balance.
            var totalPayment = principalPaid + extra + activeEscrow;

            cumulativeInterest += interest;
            cumulativePrincipal += (principalPortion + extra);

            entries.Add(new AmortizationEntry(
                i,
                currentDate,
                totalPayment,
                principalPortion + extra,
                interest,
                activeEscrow,
                extra,
                balance,
                cumulativeInterest,
                cumulativePrincipal
            ));

            // Stops once the loan is paid off, so no dates are generated past payoff.
            if (balance <= 0) break;

            currentDate = frequency switch
            {
                "BiWeekly" => currentDate.AddDays(14),
                "Weekly" => currentDate.AddDays(7),
                _ => currentDate.AddMonths(1)
            };
        }

        return entries;
    }
}
