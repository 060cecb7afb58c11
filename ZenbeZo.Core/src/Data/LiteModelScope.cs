using RalleTo.Domain.Entities;

namespace ZenbeZo.Core.Data;

/// <summary>
/// The tables a school database keeps from the server's model. Anything not listed here and not reached
/// through a foreign key from a listed table is trimmed from the model.
/// </summary>
public static class LiteModelScope
{
    // School core, people and fees.
    public static readonly IReadOnlyList<Type> Release1 =
    [
        typeof(School), typeof(AcademicYear), typeof(Term), typeof(SubjectTemplate), typeof(SchoolUser),
        typeof(ActivityLog), typeof(StoredFile),
        typeof(ClassRoom), typeof(Subject), typeof(ClassSubject),
        typeof(Student), typeof(Parent), typeof(ParentStudent), typeof(Staff), typeof(Enrollment),
        typeof(FeeCategory), typeof(FeeTemplate), typeof(FeeTemplateClass),
        typeof(StudentBill), typeof(FeePayment), typeof(FeeAuditLog),
    ];

    /// <summary>
    /// These lists only choose the roots. Tables they reference through foreign keys are kept even
    /// when they aren't listed.
    /// </summary>
    public static readonly IReadOnlyList<Type> Release11 =
    [
        // Academic: grading, attendance, assessments and report cards.
        typeof(GradingSystem), typeof(GradingScale), typeof(GradingSystemTemplate), typeof(GradingScaleTemplate),
        typeof(AttendanceSubmission), typeof(AttendanceRecord),
        typeof(StudentAssessment), typeof(AssessmentWeight), typeof(StudentRemark), typeof(ClassReportCardBulkJob),
    ];

    public static readonly IReadOnlyList<Type> Release12 =
    [
        // Payroll, statutory payments, staff loans and expenses.
        typeof(StaffPayrollProfile), typeof(PayrollRun), typeof(PayslipLine),
        typeof(StatutoryRateTable), typeof(SchoolStatutoryRates), typeof(StatutoryPaymentRecord), typeof(StatutoryPaymentRecordRun),
        typeof(StaffLoan), typeof(StaffLoanRepayment),
        typeof(ExpenseCategory), typeof(Expense),
    ];

    public static readonly IReadOnlyList<Type> Release13 =
    [
        typeof(InventoryCategory), typeof(InventoryItem), typeof(InventoryItemVariant),
        typeof(InventoryStockAdjustment), typeof(InventoryDispersalRecord),
        // Timetable.
        typeof(TimetablePeriodGroup), typeof(TimetablePeriod), typeof(TimetableSlot),
    ];

    // Supporting tables.
    public static readonly IReadOnlyList<Type> Supporting =
    [
        typeof(Certificate), typeof(InventoryOrder), typeof(AdmissionApplication),
        typeof(PayrollScheduleSettings), typeof(PayrollActionCodeRequest),
        typeof(SchoolHubtelAccount),
    ];

    /// <summary>
    /// Joins the lists in order. A type listed twice causes no harm, because TrimToScope
    /// deduplicates through a HashSet.
    /// </summary>
    public static IReadOnlyList<Type> Current => [.. Release1, .. Release11, .. Release12, .. Release13, .. Supporting];
}
