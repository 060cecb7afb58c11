using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Collections.Generic;

namespace EvvoRix.Reports;

/// <summary>
/// One invoice row; all amounts arrive as display strings, so no arithmetic is done here.
/// </summary>
public class AssessInvoiceLineModel
{
    public string Description { get; init; } = string.Empty;
    public string Quantity { get; init; } = string.Empty;
    public string UnitPrice { get; init; } = string.Empty;
    public string LineTotal { get; init; } = string.Empty;
}

/// <summary>
/// A named tax line with its already formatted amount.
/// </summary>
public class AssessInvoiceTaxModel
{
    public string Label { get; init; } = string.Empty;
    public string Amount { get; init; } = string.Empty;
}

/// <summary>
/// Invoice display data; every figure is a preformatted string, so Subtotal, Taxes, Discount and
/// Total are never checked against each other.
/// </summary>
public class AssessInvoiceModel
{
    public string OrganisationName { get; init; } = string.Empty;
    public string? PrimaryColor { get; init; }
    public string? ContactLine { get; init; }

    public string Reference { get; init; } = string.Empty;
    public string StatusLabel { get; init; } = string.Empty;

    public string BillToName { get; init; } = string.Empty;
    public string BillToEmail { get; init; } = string.Empty;
    public string? BillToPhone { get; init; }
    public string? BillToAddress { get; init; }

    public string IssueDate { get; init; } = string.Empty;
    public string DueDate { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to an empty list rather than null, as does Taxes.
    /// </summary>
    public IReadOnlyList<AssessInvoiceLineModel> Lines { get; init; } = [];

    public string Subtotal { get; init; } = string.Empty;
    public IReadOnlyList<AssessInvoiceTaxModel> Taxes { get; init; } = [];
    public string? Discount { get; init; }
    public string Total { get; init; } = string.Empty;
    public string? Paid { get; init; }
    public string? Balance { get; init; }

    public string? Note { get; init; }
    public string? Terms { get; init; }
    public string? PayUrl { get; init; }
}
