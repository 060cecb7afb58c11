/*
 * Turns one stored payslip line and its payroll run into the report model for a single staff
 * member's payslip. Money comes from the line's frozen minor-unit figures, converted with
 * Money.ToMajor. Staff name and number come from the line's snapshots, and branding and contact
 * details come from the school row. Allowances and deductions are parsed from JSON columns, which
 * become empty lists when blank or malformed.
 */
using System.Text.Json;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Reports;

namespace RalleTo.Application.Payroll;

/// <summary>
/// Maps a persisted payslip (school + payroll run + one frozen <see cref="PayslipLine"/>)
/// to <see cref="PayslipModel"/>.
/// </summary>
internal static class PayslipModelFactory
{
    public static PayslipModel Build(School school, PayrollRun run, PayslipLine line, byte[]? logoBytes, string requestedByLabel)
    {
        // Day 1 only gives the month a valid date for formatting; Year 2024 and Month 3 give the
        // label "March 2024" under the current culture.
        var yearMonthDate = new DateOnly(run.Year, run.Month, 1);

        // The Hubtel transaction id is shown as the disbursement reference only for lines paid by
        // Hubtel disbursement; every other payment method gets null.
        return new PayslipModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = logoBytes,
            StaffName = line.StaffNameSnapshot,
            EmployeeNumber = line.EmployeeNumberSnapshot,
            PeriodLabel = yearMonthDate.ToString("MMMM yyyy"),
            PayDate = run.PayDate,
            BasicSalaryMajor = Money.ToMajor(line.BasicSalaryMinor),
            Allowances = DeserializeLineItems(line.AllowancesJson),
            Deductions = DeserializeLineItems(line.DeductionsJson),
            GrossMajor = Money.ToMajor(line.GrossMinor),
            SsnitEmployeeMajor = Money.ToMajor(line.SsnitEmployeeTier1Minor),
            Tier2EmployeeMajor = Money.ToMajor(line.Tier2EmployeeMinor),
            SsnitEmployerMajor = Money.ToMajor(line.SsnitEmployerMinor),
            PayeMajor = Money.ToMajor(line.PayeMinor),
            NetPayMajor = Money.ToMajor(line.NetPayMinor),
            PaymentMethod = line.PaymentMethod?.ToString(),
            PaidAt = line.PaidAt,
            DisbursementReference = line.PaymentMethod == PayslipPaymentMethod.HubtelDisbursement ? line.HubtelTransactionId : null,
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor,
            RequestedByLabel = requestedByLabel
        };
    }

    /// <summary>
    /// Reads the line's stored JSON list of <c>{Name, AmountMinor}</c> items into payslip line items.
    /// </summary>
    private static List<PayLineItem> DeserializeLineItems(string json)
    {
        // A blank or whitespace-only column means no items, so parsing is skipped.
        if (string.IsNullOrWhiteSpace(json)) return [];
        try
        {
            var stored = JsonSerializer.Deserialize<List<StoredItem>>(json) ?? [];
            // Each item's minor-unit amount is converted on its own, and the items keep their
            // stored order.
            return stored.Select(i => new PayLineItem(i.Name, Money.ToMajor(i.AmountMinor))).ToList();
        }
        catch (JsonException)
        {
            // A malformed column shouldn't blank the whole payslip -- show the gross/net that's still stored.
            return [];
        }
    }

    private record StoredItem(string Name, long AmountMinor);
}
