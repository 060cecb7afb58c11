/*
 * Read models and requests for managing parents from the school side and for the parent's own
 * portal session. The school lists parents with a student count, views one parent with linked
 * students, and creates or updates parents. A one-time code request returns whether confirmation
 * is needed and when the code expires. The code then goes back in the Code field of the create or
 * update request.
 */
using RalleTo.Application.Accounts;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Parents;

public record ParentDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public string? Email { get; init; }
    public bool IsActive { get; init; }
    public ParentSource Source { get; init; }
    /// <summary>
    /// Actor is a display string, not an id.
    /// </summary>
    public string Actor { get; init; } = string.Empty;
    public List<ParentLinkedStudentDto> Students { get; init; } = [];
    public DateTimeOffset CreatedAt { get; init; }
}

public record ParentLinkedStudentDto
{
    public Guid StudentId { get; init; }
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public string AdmissionNumber { get; init; } = string.Empty;
    public string? Relationship { get; init; }
    public string? ImageUrl { get; init; }
    public string? ClassName { get; init; }
    public bool IsArchived { get; init; }
}

public record ParentListItemDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public string? Email { get; init; }
    public bool IsActive { get; init; }
    public ParentSource Source { get; init; }
    public string Actor { get; init; } = string.Empty;
    public int StudentCount { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record CreateParentRequest
{
    public string Name { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public string? Email { get; init; }
    public string? Relationship { get; init; }
    /// <summary>
    /// A parent is created with a list of student ids and one Relationship shared by all of them.
    /// The update request instead sets a relationship for each student.
    /// </summary>
    public List<Guid> StudentIds { get; init; } = [];
    /// <summary>
    /// EnablePasswordLogin is a plain flag, and the request carries no password.
    /// </summary>
    public bool EnablePasswordLogin { get; init; }
    /// <summary>
    /// The confirmation code sent to a parent already registered at another school.
    /// </summary>
    public string? Code { get; init; }
}

public record UpdateParentRequest
{
    public string Name { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public string? Email { get; init; }
    /// <summary>
    /// The confirmation code sent to the new number when the phone number changes.
    /// </summary>
    public string? Code { get; init; }
    public List<ParentStudentLinkRequest> Students { get; init; } = [];
}

public record ParentStudentLinkRequest
{
    public Guid StudentId { get; init; }
    public string? Relationship { get; init; }
}

public record RequestParentLinkOtpRequest
{
    public string PhoneNumber { get; init; } = string.Empty;
}

public record RequestParentPhoneChangeOtpRequest
{
    public string PhoneNumber { get; init; } = string.Empty;
}

public record ParentLinkOtpResultDto
{
    /// <summary>
    /// ExpiresAt is nullable alongside RequiresConfirmation, so a result may carry no expiry.
    /// </summary>
    public bool RequiresConfirmation { get; init; }
    public DateTimeOffset? ExpiresAt { get; init; }
}

public record ParentPasswordLoginRequest
{
    public string PhoneNumber { get; init; } = string.Empty;
    public string Password { get; init; } = string.Empty;
    public bool RememberMe { get; init; }
}

public record ParentLoginStartResultDto
{
    public ParentLoginStartOutcome Outcome { get; init; }
    public DateTimeOffset? ExpiresAt { get; init; }
    /// <summary>
    /// Besides the outcome, a result may carry an expiry time, a number of seconds to wait before
    /// retrying, both or neither, since both fields are nullable.
    /// </summary>
    public int? RetryAfterSeconds { get; init; }
}

public record ParentMeDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public string? Email { get; init; }
    public bool IsPasswordEnabled { get; init; }
    /// <summary>
    /// Each linked student brings its own school, so one parent can see children at different
    /// schools in a single response.
    /// </summary>
    public List<ParentMeStudentDto> Students { get; init; } = [];
    /// <summary>
    /// Set only on a mobile sign-in; web sessions use the cookie.
    /// </summary>
    public AuthTokensDto? Tokens { get; init; }
}

public record ParentMeStudentDto
{
    public Guid StudentId { get; init; }
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public string AdmissionNumber { get; init; } = string.Empty;
    public string? Relationship { get; init; }
    public string Gender { get; init; } = string.Empty;
    public string? ImageUrl { get; init; }
    public string? CurrentClassName { get; init; }
    /// <summary>
    /// School defaults to an empty instance, so it is not null unless explicitly set to null.
    /// </summary>
    public ParentMeStudentSchoolDto School { get; init; } = new();
}

public record ParentMeStudentSchoolDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public string? LogoUrl { get; init; }
    /// <summary>
    /// Fee collection and portal switches are sent per school, so a client can treat each child
    /// according to that child's own school.
    /// </summary>
    public bool CollectFees { get; init; }
    public bool PassCollectionFeesTaxToParent { get; init; }
    public bool PortalAvailable { get; init; }
    public bool PortalEnabled { get; init; }
}
