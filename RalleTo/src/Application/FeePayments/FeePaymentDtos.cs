/*
 * Carries fee payments: a read model that joins each payment to its bill and student, a paged
 * query filter, and the request to record a payment against a bill.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.FeePayments;

public record FeePaymentDto
{
    public Guid Id { get; init; }
    public Guid StudentBillId { get; init; }
    public string BillNumber { get; init; } = string.Empty;
    public Guid StudentId { get; init; }
    public string StudentName { get; init; } = string.Empty;
    public string AdmissionNumber { get; init; } = string.Empty;
    public string? ImageUrl { get; init; }
    public decimal AmountPaid { get; init; }
    public DateOnly PaymentDate { get; init; }
    public string? ReferenceNo { get; init; }
    public string Method { get; init; } = string.Empty;
    public string? Note { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record FeePaymentQuery
{
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;
    public Guid? StudentBillId { get; init; }
    /// <summary>
    /// SearchField and Search are both optional and separate from the StudentBillId filter.
    /// </summary>
    public PaymentSearchField? SearchField { get; init; }
    public string? Search { get; init; }
}

public record RecordPaymentRequest
{
    public Guid StudentBillId { get; init; }
    public decimal AmountPaid { get; init; }
    /// <summary>
    /// PaymentDate is nullable here, unlike the PaymentDate on FeePaymentDto, which always has a
    /// value.
    /// </summary>
    public DateOnly? PaymentDate { get; init; }
    public string? ReferenceNo { get; init; }
    public PaymentMethod Method { get; init; }
    public string? Note { get; init; }
    public PaymentProvider? Provider { get; init; }
}
