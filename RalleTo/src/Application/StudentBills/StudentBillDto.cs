/*
 * Immutable record describing one student bill for display, with its identifiers, student and fee
 * labels, money amounts, exclusion and cancellation details, and status text.
 */
using System;

namespace RalleTo.Application.StudentBills
{
    public record StudentBillDto
    {
        public Guid Id { get; init; }
        public string BillNumber { get; init; } = string.Empty;
        public Guid StudentId { get; init; }
        public string StudentName { get; init; } = string.Empty;
        public string AdmissionNumber { get; init; } = string.Empty;
        public string? ImageUrl { get; init; }
        public string FeeCategoryName { get; init; } = string.Empty;
        public string ClassName { get; init; } = string.Empty;
        public string TermName { get; init; } = string.Empty;
        public decimal OriginalAmount { get; init; }
        public decimal ExclusionAmount { get; init; }
        public decimal AmountPaid { get; init; }
        /// <summary>
        /// AmountDue is not computed from the other amounts here; it holds whatever value the
        /// creator assigns.
        /// </summary>
        public decimal AmountDue { get; init; }
        public bool IsExcluded { get; init; }
        public string? ExclusionReason { get; init; }
        /// <summary>
        /// Nothing in this record ties this timestamp to IsExcluded, or CancelledAt to Status; each
        /// stays null unless set.
        /// </summary>
        public DateTimeOffset? ExcludedAt { get; init; }
        /// <summary>
        /// Status is free text that defaults to empty, so no set of allowed values is enforced
        /// here.
        /// </summary>
        public string Status { get; init; } = string.Empty;
        public string? CancellationReason { get; init; }
        public DateTimeOffset? CancelledAt { get; init; }
        public DateTimeOffset CreatedAt { get; init; }
    }
}
