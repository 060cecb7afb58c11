/*
 * Request and result records for student operations: bulk delete, bulk data fetch, create and
 * update. They hold no logic; every property is init-only, so values are fixed once binding or an
 * initializer sets them. Collections and the non-nullable strings default to empty values, so an
 * omitted field reads as empty rather than null.
 */
using Microsoft.AspNetCore.Http;

namespace RalleTo.Application.Students;

// ─── Bulk ops ─────────────────────────────────────────────

/// <summary>Request to bulk delete students.</summary>
public record BulkDeleteStudentsRequest
{
    /// <summary>
    /// Defaults to an empty list, so a body without ids gives an empty list, not null; nothing here
    /// removes duplicate ids.
    /// </summary>
    public List<Guid> Ids { get; init; } = [];
}

/// <summary>Request to fetch full data for multiple students.</summary>
public record BulkStudentDataRequest
{
    /// <summary>
    /// A read-only list, unlike the mutable List used by the delete request.
    /// </summary>
    public IReadOnlyList<Guid> Ids { get; init; } = [];
}

/// <summary>Result of a bulk delete operation.</summary>
public record BulkDeleteResult
{
    /// <summary>
    /// A count of successful deletions, held apart from the failure entries below.
    /// </summary>
    public int                    Deleted { get; init; }
    /// <summary>
    /// Each entry pairs a student id with a reason; starts empty.
    /// </summary>
    public List<BulkDeleteFailure> Failed { get; init; } = [];
}

/// <summary>A single failure entry within a bulk delete result.</summary>
public record BulkDeleteFailure
{
    public Guid   Id     { get; init; }
    /// <summary>
    /// Defaults to empty, so a failure created without a reason has a blank string rather than
    /// null.
    /// </summary>
    public string Reason { get; init; } = string.Empty;
}

// ─── Create ───────────────────────────────────────────────

public record CreateStudentRequest
{
    /// <summary>
    /// Non-nullable strings default to empty, while nullable ones such as OtherNames stay null when
    /// omitted.
    /// </summary>
    public string    FirstName             { get; init; } = string.Empty;
    public string    LastName              { get; init; } = string.Empty;
    public string?   OtherNames            { get; init; }
    public DateTime  DateOfBirth           { get; init; }
    /// <summary>
    /// IFormFile is an uploaded file, so this record is bound from form data; it is null when no
    /// file is sent.
    /// </summary>
    public IFormFile? Photo                { get; init; }
    public string    Gender                { get; init; } = string.Empty;
    public string?   Religion              { get; init; }
    public string?   PreviousSchool        { get; init; }
    public string?   BloodGroup            { get; init; }
    public string?   MotherName            { get; init; }
    public string?   MotherNumber          { get; init; }
    public string?   FatherName            { get; init; }
    public string?   FatherNumber          { get; init; }
    public string    Address               { get; init; } = string.Empty;
    public string    EmergencyName         { get; init; } = string.Empty;
    public string    EmergencyNumber       { get; init; } = string.Empty;
    public string    EmergencyRelationship { get; init; } = string.Empty;
    public string?   EmergencyAddress      { get; init; }
    public string?   WhatsAppNumber        { get; init; }
    public string?   Notes                 { get; init; }
    /// <summary>
    /// Only the create request carries a class id; the update record has none, so it cannot set the
    /// class.
    /// </summary>
    public Guid      CurrentClassId        { get; init; }
}

/// <summary>
/// Same fields as the create request, apart from CurrentClassId.
/// </summary>
public record UpdateStudentRequest
{
    public string    FirstName             { get; init; } = string.Empty;
    public string    LastName              { get; init; } = string.Empty;
    public string?   OtherNames            { get; init; }
    public DateTime  DateOfBirth           { get; init; }
    public IFormFile? Photo                { get; init; }
    public string    Gender                { get; init; } = string.Empty;
    public string?   Religion              { get; init; }
    public string?   PreviousSchool        { get; init; }
    public string?   BloodGroup            { get; init; }
    public string?   MotherName            { get; init; }
    public string?   MotherNumber          { get; init; }
    public string?   FatherName            { get; init; }
    public string?   FatherNumber          { get; init; }
    public string    Address               { get; init; } = string.Empty;
    public string    EmergencyName         { get; init; } = string.Empty;
    public string    EmergencyNumber       { get; init; } = string.Empty;
    public string    EmergencyRelationship { get; init; } = string.Empty;
    public string?   EmergencyAddress      { get; init; }
    public string?   WhatsAppNumber        { get; init; }
    public string?   Notes                 { get; init; }
}
