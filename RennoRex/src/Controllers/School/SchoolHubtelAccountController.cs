using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Payments;
using RennoRex.Authorization;

namespace RennoRex.Controllers.School;

/// <summary>
/// School-scoped Hubtel account registration (up to four uploaded
/// documents), fetch, and per-document download. Where the school
/// owner submits the KYC bundle Hubtel requires before a school can
/// move from the Paystack default onto its own Hubtel merchant
/// account — see <see cref="IHubtelAccountService"/> — plus the
/// school's own per-school provider-switch toggle
/// (<see cref="PaymentProvider"/>), which isn't really part of the
/// onboarding flow but lives next to the account it switches to or
/// from.
/// </summary>
[Route("school/{schoolId:guid}")]
[RequireFeature(RalleTo.Domain.Enums.SchoolFeature.FeeManagement)]
public class SchoolHubtelAccountController : SchoolScopedControllerBase
{
    private readonly IHubtelAccountService _hubtelAccounts;

    public SchoolHubtelAccountController(IHubtelAccountService hubtelAccounts)
    {
        _hubtelAccounts = hubtelAccounts;
    }

    // GET /school/{schoolId}/hubtel-account
    // No academic-year dependency — an account registration is one
    // per school, not per year.
    [HttpGet("hubtel-account")]
    [HasPermission("payments.manage")]
    public async Task<IActionResult> Get(Guid schoolId, CancellationToken cancellationToken)
    {
        // RequireFeature on the class gates every action here, including the provider switch and
        // document download, behind the Payments feature.
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        var dto = await _hubtelAccounts.GetForSchoolAsync(schoolId, cancellationToken);
        // A school that has never submitted a registration gets 404 rather than an empty object.
        return dto != null ? Ok(dto) : NotFound();
    }

    // POST /school/{schoolId}/hubtel-account
    [HttpPost("hubtel-account")]
    [Consumes("multipart/form-data")]
    [HasPermission("payments.manage")]
    public async Task<IActionResult> Submit(
        Guid schoolId, [FromForm] SubmitHubtelAccountRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // Submit is multipart because the request carries the uploaded documents alongside the
        // form fields.
        var result = await _hubtelAccounts.SubmitAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    // GET /school/{schoolId}/hubtel-account/documents/{docType}
    // Serves the saved file back for the frontend's "View" / "Open"
    // link — a plain <a href> can't carry the JWT the API requires, so the
    // frontend fetches this as a blob and turns it into an object URL
    // instead. Scoped to the school's own account: a docType the school's
    // account doesn't have just 404s.
    [HttpGet("hubtel-account/documents/{docType}")]
    [HasPermission("payments.manage")]
    public async Task<IActionResult> GetDocument(Guid schoolId, string docType, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // The lookup takes the school id as well as docType, so only documents on this school's
        // own account can be returned.
        var doc = await _hubtelAccounts.DownloadDocumentForSchoolAsync(schoolId, docType, cancellationToken);
        // Both an unknown docType and a school with no account come back as null and answer 404.
        if (doc == null) return NotFound();

        // Passing a file name makes File send it as a download with a Content-Disposition header;
        // the frontend reads it as a blob either way.
        return File(doc.Bytes, doc.ContentType, doc.FileName);
    }

    // PUT /school/{schoolId}/payment-provider
    // Partial update for the school's own provider toggle — defaults to
    // Paystack and can't be set to Hubtel until the school owner's account
    // registration has reached Approved (enforced in the service, not
    // here).
    [HttpPut("payment-provider")]
    [HasPermission("payments.manage")]
    public async Task<IActionResult> SwitchProvider(
        Guid schoolId, SwitchPaymentProviderRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // Only the provider value is sent; the rule that Hubtel needs an Approved registration is
        // enforced by the service, so a rejected switch arrives as a 400 with errors.
        var result = await _hubtelAccounts.SwitchProviderAsync(schoolId, request.Provider, cancellationToken);
        // Success returns 200 with no body, so the client must keep its own record of the new
        // provider.
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }
}
