/*
 * Builds a fee statement for one student in one school: it selects the student's bills, optionally
 * narrowed by academic year and term, loads them sorted, and maps them to row objects. It then
 * loads the student's payments under the same narrowing, sorts and maps them, and totals the bill
 * amounts. The bills query is built once and reused as a subquery for payments, so both lists
 * cover the same period. Money.ToMajor is applied to each amount and to each total only after
 * summing.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;
using EvvoRix.Reports;

namespace RalleTo.Application.Students;

public static class StudentBillsQuery
{
    public record Result(
        List<StudentBillsBillRow> Bills,
        List<StudentBillsPaymentRow> Payments,
        decimal TotalBilled,
        decimal TotalPaid,
        decimal TotalOutstanding);

    /// <summary>
    /// Bills and payments for one student, optionally narrowed to an
    /// academic year and/or term. Most recent first within each list.
    /// </summary>
    public static async Task<Result> GetAsync(
        IApplicationDbContext db, Guid schoolId, Guid studentId,
        Guid? academicYearId = null, Guid? termId = null,
        CancellationToken cancellationToken = default)
    {
        // Kept as an unexecuted query so the same filters can be reused when narrowing payments.
        var billsQ = db.StudentBills
            .Where(b => b.SchoolId == schoolId && b.StudentId == studentId);
        if (academicYearId.HasValue)
            billsQ = billsQ.Where(b => b.Enrollment!.AcademicYearId == academicYearId.Value);
        if (termId.HasValue)
            billsQ = billsQ.Where(b => b.TermId == termId.Value);

        // Years come newest first by StartYear, but terms run in ascending Order within a year,
        // then fee category name alphabetically.
        var bills = await billsQ
            .OrderByDescending(b => b.Enrollment!.AcademicYear!.StartYear)
            .ThenBy(b => b.Term!.Order)
            .ThenBy(b => b.FeeCategoryName)
            .Select(b => new
            {
                b.Id, b.BillNumber, b.FeeCategoryName,
                AcademicYearName = b.Enrollment!.AcademicYear!.Name,
                TermName = b.Term!.Name,
                b.OriginalAmount, b.AmountPaid, b.AmountDue, b.Status
            })
            .ToListAsync(cancellationToken);
        var billRows = bills.Select(b => new StudentBillsBillRow
        {
            Id = b.Id,
            BillNumber = b.BillNumber,
            FeeCategoryName = b.FeeCategoryName,
            TermName = b.TermName,
            AcademicYearName = b.AcademicYearName,
            OriginalAmount = Money.ToMajor(b.OriginalAmount),
            AmountPaid = Money.ToMajor(b.AmountPaid),
            Balance = Money.ToMajor(b.AmountDue),
            Status = b.Status.ToString()
        }).ToList();

        var paymentsQ = db.FeePayments
            .Where(p => p.SchoolId == schoolId && p.StudentId == studentId);
        if (academicYearId.HasValue || termId.HasValue)
        {
            // Narrow payments by joining through the filtered bills'
            // terms — a payment is "in" a period if it was applied to
            // a bill in that period.
            var filteredBillIds = billsQ.Select(b => b.Id);
            // Because filteredBillIds is still a query, Contains becomes a subquery carrying the
            // year and term filters, so payments on bills outside the period are dropped. With
            // neither filter set, every payment of the student is kept.
            paymentsQ = paymentsQ.Where(p => filteredBillIds.Contains(p.StudentBillId));
        }
        // Payments on the same date are ordered by CreatedAt, newest first.
        var payments = await paymentsQ
            .OrderByDescending(p => p.PaymentDate)
            .ThenByDescending(p => p.CreatedAt)
            .Select(p => new
            {
                p.Id,
                p.PaymentDate,
                p.ReferenceNo,
                BillNumber = p.StudentBill!.BillNumber,
                p.Method,
                p.AmountPaid
            })
            .ToListAsync(cancellationToken);
        var paymentRows = payments.Select(p => new StudentBillsPaymentRow
        {
            Id = p.Id,
            PaymentDate = p.PaymentDate,
            ReferenceNo = p.ReferenceNo,
            BillNumber = p.BillNumber,
            Method = p.Method.ToString(),
            AmountPaid = Money.ToMajor(p.AmountPaid)
        }).ToList();

        // Totals come from the loaded bills only, so TotalPaid sums the bills' AmountPaid rather
        // than the payment rows. An empty bill list gives zero for each total.
        return new Result(
            billRows,
            paymentRows,
            Money.ToMajor(bills.Sum(b => b.OriginalAmount)),
            Money.ToMajor(bills.Sum(b => b.AmountPaid)),
            Money.ToMajor(bills.Sum(b => b.AmountDue)));
    }
}
