/*
 * Immutable paging and filter settings for an audit search; left unset, it asks for page 1 with 20
 * items and no filters.
 */
using System;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.StudentBills
{
    public record GeneralAuditQuery
    {
        public int Page { get; init; } = 1;
        public int PageSize { get; init; } = 20;
        public Guid? StudentBillId { get; init; }
        public StudentSearchField? SearchField { get; init; }
        public string? Search { get; init; }
    }
}
