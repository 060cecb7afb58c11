/*
 * Exposes a school's parent records over HTTP: creation, OTP requests for linking or changing a
 * phone number, paged listing, lookup, update and activation toggling, all delegated to the
 * injected parent service. Every action runs the base class school-access check first and returns
 * its denial unchanged if one is produced. Service failures map to 400 for create, update and
 * phone-change requests and to 404 for lookup and activation changes, and successful results
 * return the service data.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Parents;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

/// <summary>
/// School parents: create (admin), list, get, update, activate/deactivate. Tenant: /school/{schoolId}/parents*
/// </summary>
[Route("school/{schoolId:guid}/parents")]
[RequireFeature(SchoolFeature.ParentPortal)]
public class ParentsController : SchoolScopedControllerBase
{
    /// <summary>
    /// Set once by the constructor and used by every action.
    /// </summary>
    private readonly IParentService _parents;

    public ParentsController(IParentService parents)
    {
        _parents = parents;
    }

    /// <summary>Create a parent (admin-only).</summary>
    [HttpPost]
    [HasPermission("parents.manage")]
    public async Task<IActionResult> Create(Guid schoolId, CreateParentRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        // The Name claim is passed to the service as the creator; when the claim is absent the
        // literal "Admin" is used instead, so the service never receives null here.
        var creatingAdminEmail = User.FindFirstValue(ClaimTypes.Name) ?? "Admin";
        var result = await _parents.CreateAsync(schoolId, request, creatingAdminEmail, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });
        // Responds 201 with a Location pointing at GetById for the new parent, built from schoolId
        // and the created id; Data is assumed non-null whenever Succeeded is true.
        return CreatedAtAction(nameof(GetById), new { schoolId, id = result.Data!.Id }, result.Data);
    }

    /// <summary>Request a one-time OTP to link a phone number to a parent for this school (admin only).</summary>
    [HttpPost("link-otp")]
    [HasPermission("parents.manage")]
    public async Task<IActionResult> RequestLinkOtp(Guid schoolId, RequestParentLinkOtpRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // A blank phone number is rejected here with the same errors shape that service failures
        // use, before any OTP request is made.
        if (string.IsNullOrWhiteSpace(request.PhoneNumber))
            return BadRequest(new { errors = new[] { "Phone number is required." } });

        var result = await _parents.RequestLinkOtpAsync(schoolId, request.PhoneNumber, cancellationToken);
        // The whole service result is returned with 200, without checking whether it succeeded.
        return Ok(result);
    }

    [HttpPost("{id:guid}/phone-change-otp")]
    [HasPermission("parents.manage")]
    public async Task<IActionResult> RequestPhoneChangeOtp(Guid schoolId, Guid id, RequestParentPhoneChangeOtpRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // There is no local blank check here; validation of the new number is left to the service,
        // whose failures become 400.
        var result = await _parents.RequestPhoneChangeOtpAsync(schoolId, id, request.PhoneNumber, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    /// <summary>List parents in the school with pagination and optional search.</summary>
    [HttpGet]
    [HasPermission("parents.view")]
    public async Task<IActionResult> GetAll(Guid schoolId, [FromQuery] int page = 1, [FromQuery] int pageSize = 20, [FromQuery] string? search = null, [FromQuery] ParentSearchCategory? searchCategory = null, [FromQuery] ParentSource? source = null, CancellationToken cancellationToken = default)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        // page, pageSize and the filters go to the service unchanged, with no clamping in this
        // action.
        var result = await _parents.GetAllAsync(schoolId, page, pageSize, search, searchCategory, source, cancellationToken);
        return Ok(result);
    }

    /// <summary>Get one parent by ID. Must belong to the school.</summary>
    [HttpGet("{id:guid}")]
    [HasPermission("parents.view")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        var result = await _parents.GetByIdAsync(schoolId, id, cancellationToken);
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });
        return Ok(result.Data);
    }

    /// <summary>Update parent (admin-only).</summary>
    [HttpPut("{id:guid}")]
    [HasPermission("parents.manage")]
    public async Task<IActionResult> Update(Guid schoolId, Guid id, UpdateParentRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        var result = await _parents.UpdateAsync(schoolId, id, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });
        return Ok(result.Data);
    }

    /// <summary>Activate parent (admin-only).</summary>
    [HttpPost("{id:guid}/activate")]
    [HasPermission("parents.manage")]
    public async Task<IActionResult> Activate(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        // Activate and Deactivate share SetActiveAsync and differ only in this flag; a failure is
        // reported as 404.
        var result = await _parents.SetActiveAsync(schoolId, id, true, cancellationToken);
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });
        return Ok(result.Data);
    }

    /// <summary>Deactivate parent (admin-only).</summary>
    [HttpPost("{id:guid}/deactivate")]
    [HasPermission("parents.manage")]
    public async Task<IActionResult> Deactivate(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;
        var result = await _parents.SetActiveAsync(schoolId, id, false, cancellationToken);
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });
        return Ok(result.Data);
    }
}
