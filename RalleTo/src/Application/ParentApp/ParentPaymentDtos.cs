/*
 * Requests and responses for payments a parent starts from the portal: paying an amount, checking
 * a payment's status, browsing store variants, buying a quantity of one, and reading past orders.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.ParentApp;

public record InitiatePaymentRequest
{
    public decimal Amount { get; init; }
}

public record InitiatePaymentDto
{
    /// <summary>
    /// The caller gets back a URL and a reference that identifies the payment.
    /// </summary>
    public string PaymentUrl { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
}

public record PaymentStatusDto
{
    public string Status { get; init; } = string.Empty;
}

public record InitiateInventoryPurchaseRequest
{
    public Guid VariantId { get; init; }
    public int Quantity { get; init; }
}

public record InventoryStoreVariantDto
{
    public Guid ItemId { get; init; }
    public string ItemName { get; init; } = string.Empty;
    public string? ItemDescription { get; init; }
    public Guid VariantId { get; init; }
    public string VariantLabel { get; init; } = string.Empty;
    public string? Size { get; init; }
    public string? Color { get; init; }
    /// <summary>
    /// Unlike on InventoryItemVariantDto, the sale price here is not nullable.
    /// </summary>
    public decimal SalePriceMajor { get; init; }
    public int QuantityOnHand { get; init; }
}

public record ParentInventoryOrderDto
{
    public Guid Id { get; init; }
    public string ItemName { get; init; } = string.Empty;
    public string VariantLabel { get; init; } = string.Empty;
    public int Quantity { get; init; }
    /// <summary>
    /// The order carries its own unit price and total rather than pointing back to the variant's
    /// current price.
    /// </summary>
    public decimal UnitPriceMajorAtPurchase { get; init; }
    public decimal TotalMajor { get; init; }
    public InventoryOrderStatus Status { get; init; }
    public string ReferenceNo { get; init; } = string.Empty;
    public DateTimeOffset? PaidAt { get; init; }
    public DateTimeOffset? FulfilledAt { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}
