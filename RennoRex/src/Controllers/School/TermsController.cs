/*
 * Provides endpoints for a school's terms: a paged list, a selection list per academic year, two
 * change operations and per-term attendance settings, all delegating to the injected term service.
 * Each action runs the base class's school access check first and returns its result unchanged
 * when it is non-null. Every action except the selection list carries the academics.manage
 * permission attribute. Write operations answer 200 with the service's data on success and 400
 * with its errors otherwise.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Common;
using RalleTo.Application.Terms;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/terms")]
public class TermsController : SchoolScopedControllerBase
{
   private readonly ITermService _terms;

   public TermsController(ITermService terms)
   {
      _terms = terms;
   }

   /// <summary>Paginated terms of the school.</summary>
   [HttpGet]
   [HasPermission("academics.manage")]
   public async Task<IActionResult> GetAll(
         Guid schoolId,
         [FromQuery] int page = 1,
         [FromQuery] int pageSize = 20,
         CancellationToken cancellationToken = default)
   {
      var access = CheckSchoolAccess(schoolId);
      if (access != null) return access;

      // page and pageSize reach the service as given; with neither in the query the request asks
      // for page 1 of 20, and ?page=3 asks for page 3 of 20.
      var result = await _terms.GetAllAsync(schoolId, page, pageSize, cancellationToken);
      return Ok(result);
   }

   /// <summary>Terms of an academic year for selection lists. academicYearId is optional.</summary>
   [HttpGet("select")]
   public async Task<IActionResult> GetSelect(Guid schoolId, [FromQuery] Guid? academicYearId, CancellationToken cancellationToken)
   {
      var access = CheckSchoolAccess(schoolId);
      if (access != null) return access;

      // An absent academicYearId arrives as null and is passed on unchanged.
      var result = await _terms.GetForAcademicYearAsync(schoolId, academicYearId, cancellationToken);
      return Ok(result);
   }

   /// <summary>Changes the school's terms.</summary>
   [HttpPost("change")]
   [HasPermission("academics.manage")]
   public async Task<IActionResult> Change(
         Guid schoolId, ChangeTermsRequest request, CancellationToken cancellationToken)
   {
      var access = CheckSchoolAccess(schoolId);
      if (access != null) return access;

      var result = await _terms.ChangeAsync(schoolId, request, cancellationToken);

      return result.Succeeded
         ? Ok(result.Data)
         : BadRequest(new { errors = result.Errors });
   }

   /// <summary>
   /// Changes the school's term structure.
   /// </summary>
   [HttpPost("change-structure")]
   [HasPermission("academics.manage")]
   public async Task<IActionResult> ChangeStructure(
         Guid schoolId, ChangeTermStructureRequest request, CancellationToken cancellationToken)
   {
      var access = CheckSchoolAccess(schoolId);
      if (access != null) return access;

      // Unlike Change, the structure change also passes CurrentActor to the service.
      var result = await _terms.ChangeStructureAsync(schoolId, request, CurrentActor, cancellationToken);

      return result.Succeeded
         ? Ok(result.Data)
         : BadRequest(new { errors = result.Errors });
   }

    /// <summary>Configure attendance behavior for a term.</summary>
    [HttpPut("{termId:guid}/attendance-settings")]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> UpdateAttendanceSettings(
       Guid schoolId, Guid termId, UpdateTermAttendanceSettingsRequest request,
       CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        // The term is identified by the route's termId, separately from the request body.
        var result = await _terms.UpdateAttendanceSettingsAsync(schoolId, termId, request, cancellationToken);

        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }
}
