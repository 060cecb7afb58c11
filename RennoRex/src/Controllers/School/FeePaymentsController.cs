/*
 * Records and reads fee payments for one school, and only while fee management is enabled. Each
 * action first runs CheckSchoolAccess and returns its denial response when it is non-null, before
 * the payment service is called. Recording passes the current actor and answers 200 on success or
 * 400 on failure. Listing builds a query object from the query string. Single-payment lookups and
 * receipt requests map any failure to 404.
 */
using RalleTo.Application.Common;
using RalleTo.Application.FeePayments;
using RalleTo.Domain.Enums;
using RennoRex.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.Controllers.School;

/// <summary>
/// Payments have no update or delete endpoints here; once recorded they can only be read.
/// </summary>
[Route("school/{schoolId:guid}/payments")]
[RequireFeature(SchoolFeature.FeeManagement)]
public class FeePaymentsController : SchoolScopedControllerBase
{
    private readonly IFeePaymentService _payments;

    public FeePaymentsController(IFeePaymentService payments)
    {
        _payments = payments;
    }

    [HttpPost]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> Record(Guid schoolId, RecordPaymentRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // CurrentActor is handed to the service so the payment can be tied to whoever recorded it.
        var result = await _payments.RecordAsync(schoolId, request, CurrentActor, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // Returns 200 rather than 201, so no Location header points at the new payment.
        return Ok(result.Data);
    }

    [HttpGet]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] Guid? studentBillId = null,
        [FromQuery] PaymentSearchField? searchField = null,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // Page and page size go into the query unchecked, and how SearchField and Search combine
        // is left to the service. A null StudentBillId leaves the list unfiltered by bill.
        var query = new FeePaymentQuery
        {
            Page = page,
            PageSize = pageSize,
            StudentBillId = studentBillId,
            SearchField = searchField,
            Search = search
        };

        var result = await _payments.GetAllAsync(schoolId, query, cancellationToken);
        // The list result is returned as Ok with no success check, so any failure shape comes from
        // the service.
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        var result = await _payments.GetByIdAsync(schoolId, id, cancellationToken);

        // Every failed lookup becomes 404, whatever the service's reason.
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpGet("{id:guid}/receipt")]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetReceipt(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        var result = await _payments.GenerateReceiptAsync(schoolId, id, cancellationToken);

        // Receipt generation failures are all reported as 404 with the service's errors.
        return result.Succeeded
            ? Ok(result.Data)
            : NotFound(new { errors = result.Errors });
    }
}
