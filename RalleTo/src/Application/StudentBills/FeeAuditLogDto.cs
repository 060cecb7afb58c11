/*
 * Immutable record holding one fee audit log entry: the action, who performed it and when, plus an
 * optional bill reference, optional amounts and an optional note.
 */
using System;

namespace RalleTo.Application.StudentBills
{
    public record FeeAuditLogDto
    {
        public Guid Id { get; init; }
        public string Action { get; init; } = string.Empty;
        /// <summary>
        /// This is nullable, so an entry need not point at any student bill.
        /// </summary>
        public Guid? StudentBillId { get; init; }
        public string? BillNumber { get; init; }
        public string Actor { get; init; } = string.Empty;
        public string ActorName { get; init; } = string.Empty;
        public decimal? Amount { get; init; }
        public decimal? OldAmount { get; init; }
        public string? Note { get; init; }
        public DateTimeOffset CreatedAt { get; init; }
    }
}
