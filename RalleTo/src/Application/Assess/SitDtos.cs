/*
 * Request and response shapes for a candidate checking a code or admission details and then
 * entering an assessment, with FluentValidation limits on the entry request.
 */
using FluentValidation;
using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

public class SitEnterRequest
{
    public string? Code { get; init; }

    public string? AdmissionNumber { get; init; }

    public DateOnly? DateOfBirth { get; init; }

    public string? Name { get; init; }

    /// <summary>ว่างถ้าโรงเรียนไม่ได้เปิด "อีเมล"</summary>
    public string? Email { get; init; }

    /// <summary>ฟิลด์กรอกเพิ่มที่โรงเรียนตั้งไว้ — คีย์เป็น <c>AssessSettingField.Id</c></summary>
    public List<SitDetailInput> Details { get; init; } = [];

    /// <summary>
    /// Defaults to empty, so a request without it fails the validator's NotEmpty rule.
    /// </summary>
    public string TabId { get; init; } = string.Empty;
}

public class SitDetailInput
{
    public Guid FieldId { get; init; }
    public string Value { get; init; } = null!;
}

public class SitCheckRequest
{
    public string? Code { get; init; }

    public string? AdmissionNumber { get; init; }

    public DateOnly? DateOfBirth { get; init; }
}

public class SitCheckResultDto
{
    public string? GreetingName { get; init; }
    public bool NeedsName { get; init; }
    public bool NeedsEmail { get; init; }

    public bool HasAttempt { get; init; }

    public bool Submitted { get; init; }
}

public class SitEnterRequestValidator : AbstractValidator<SitEnterRequest>
{
    public SitEnterRequestValidator()
    {
        RuleFor(x => x.Code).MaximumLength(8);
        RuleFor(x => x.AdmissionNumber).MaximumLength(50);
        RuleFor(x => x.Name).MaximumLength(200);
        RuleFor(x => x.Email).MaximumLength(256);
        // Null optional fields pass MaximumLength, so TabId is the only required field.
        RuleFor(x => x.TabId).NotEmpty().MaximumLength(64);
        // Caps the number of entries at 20; the individual Value strings have no length rule here.
        RuleFor(x => x.Details).Must(d => d.Count <= 20);
    }
}
