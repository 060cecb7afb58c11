using System.Text.Json;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public class AssessTemplateDto
{
    public string Id { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public string Kind { get; init; } = "Survey";
    public string Category { get; init; } = string.Empty;
    public bool IsBuiltIn { get; init; }
    public bool IsConditional { get; init; }
    public int QuestionCount { get; init; }
    public IReadOnlyList<string> QuestionPreview { get; init; } = [];
}

public class AssessTemplateListDto
{
    public IReadOnlyList<AssessTemplateDto> Templates { get; init; } = [];
}

public class CreateFormFromTemplateRequest
{
    public string TemplateId { get; init; } = string.Empty;
    public string? Title { get; init; }
}

public class SaveAsTemplateRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
}

public class SaveAsTemplateRequestValidator : FluentValidation.AbstractValidator<SaveAsTemplateRequest>
{
    public SaveAsTemplateRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(200);
        RuleFor(x => x.Description).MaximumLength(1000);
    }
}

public class AssessTemplateService : IAssessTemplateService
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>Keeps a workspace's saved templates from growing without bound and makes sense in a picker.</summary>
    public const int MaxTemplatesPerOrganization = 50;

    private readonly IApplicationDbContext _db;
    private readonly IAssessPaperService _papers;

    public AssessTemplateService(IApplicationDbContext db, IAssessPaperService papers)
    {
        _db = db;
        _papers = papers;
    }

    public async Task<AssessTemplateListDto> ListAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var saved = await _db.AssessFormTemplates.AsNoTracking()
            .Where(t => t.OrganizationId == organizationId)
            .OrderByDescending(t => t.CreatedAt)
            .ToListAsync(cancellationToken);

        // Built-in ids carry a "builtin:" prefix, which keeps them apart from saved templates,
        // whose ids are GUID strings.
        var builtIn = AssessBuiltInTemplates.All.Select(t => new AssessTemplateDto
        {
            Id = $"builtin:{t.Slug}",
            Name = t.Name,
            Description = t.Description,
            Kind = t.Kind.ToString(),
            Category = t.Category,
            IsBuiltIn = true,
            IsConditional = t.Questions.Any(q => q.ShowIfPosition is not null),
            QuestionCount = t.Questions.Count,
            QuestionPreview = t.Questions.Take(5).Select(q => RichText.Plain(q.Text)).ToList(),
        });

        // Saved templates come first, newest first, and the built-in catalogue follows them, so a
        // workspace's own work stays at the top of the picker.
        return new AssessTemplateListDto { Templates = saved.Select(ToDto).Concat(builtIn).ToList() };
    }

    /// <summary>
    /// Creates a new draft form pre-filled from a template — built in or one of the
    /// workspace's own. The result is an ordinary draft, so it gets all the usual
    /// editing, versioning, and publishing behaviour for free.
    /// </summary>
    public async Task<Result<AssessPaperDto>> CreateFormAsync(
        Guid organizationId,
        Guid userId,
        CreateFormFromTemplateRequest request,
        CancellationToken cancellationToken = default)
    {
        string name, description, kind, instructions;
        List<AssessQuestionDto> questions;
        string? completionMessage;

        // Built-in templates are looked up first. Anything that does not match goes on to be
        // parsed as the GUID of a saved template.
        var builtIn = AssessBuiltInTemplates.Find(request.TemplateId);
        if (builtIn is not null)
        {
            name = builtIn.Name;
            description = builtIn.Description;
            kind = builtIn.Kind.ToString();
            instructions = builtIn.Instructions;
            completionMessage = builtIn.CompletionMessage;
            // The questions in the catalogue are static; copying the list for each new
            // form keeps them unattached to any one of them.
            questions = builtIn.Questions.ToList();
        }
        else
        {
            // An id that is not a GUID is reported in the same way as a missing template, so the
            // caller gets a single "not found" case.
            if (!Guid.TryParse(request.TemplateId, out var templateId))
                return Result<AssessPaperDto>.Failure("Template not found.");

            var template = await _db.AssessFormTemplates.AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == templateId && t.OrganizationId == organizationId, cancellationToken);
            if (template is null) return Result<AssessPaperDto>.Failure("Template not found.");

            name = template.Name;
            description = template.Description;
            kind = template.Kind.ToString();
            instructions = template.Instructions;
            completionMessage = template.CompletionMessage;
            questions = Read(template.QuestionsJson);
        }

        // A blank or whitespace-only title falls back to the template name. A supplied title is
        // trimmed first.
        var title = string.IsNullOrWhiteSpace(request.Title) ? name : request.Title.Trim();
        return await _papers.CreateAsync(organizationId, userId, new SaveAssessPaperRequest
        {
            Title = title.Length > 200 ? title[..200] : title,
            Kind = kind,
            Description = description,
            Instructions = instructions,
            CompletionMessage = completionMessage,
            Questions = questions,
        }, cancellationToken);
    }

    /// <summary>
    /// Saves a form's current questions as a reusable template. The form itself is
    /// untouched, so it can keep changing — or be deleted — without affecting the copy
    /// already in the template. Questions are copied in their stored shape, so a
    /// scoring rule or a skip condition comes along too.
    /// </summary>
    public async Task<Result<AssessTemplateDto>> SaveFormAsTemplateAsync(
        Guid organizationId,
        Guid userId,
        Guid paperId,
        SaveAsTemplateRequest request,
        CancellationToken cancellationToken = default)
    {
        var paper = await _papers.GetAsync(organizationId, paperId, cancellationToken);
        if (paper is null) return Result<AssessTemplateDto>.Failure("Form not found.");
        // A form with no questions cannot be saved as a template.
        if (paper.Questions.Count == 0)
            return Result<AssessTemplateDto>.Failure("Add at least one question before saving it as a template.");

        // The limit is checked against the current count before the insert. At 50 saved templates
        // the request is refused until one is deleted.
        var count = await _db.AssessFormTemplates
            .CountAsync(t => t.OrganizationId == organizationId, cancellationToken);
        if (count >= MaxTemplatesPerOrganization)
            return Result<AssessTemplateDto>.Failure($"You can keep up to {MaxTemplatesPerOrganization} templates. Delete one first.");

        var template = new AssessFormTemplate
        {
            OrganizationId = organizationId,
            CreatedByUserId = userId,
            Name = request.Name.Trim(),
            Description = string.IsNullOrWhiteSpace(request.Description) ? paper.Description : request.Description.Trim(),
            Kind = Enum.Parse<AssessFormKind>(paper.Kind),
            Instructions = paper.Instructions,
            CompletionMessage = paper.CompletionMessage,
            QuestionsJson = JsonSerializer.Serialize(paper.Questions.Select(Strip).ToList(), Json),
        };

        _db.AssessFormTemplates.Add(template);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessTemplateDto>.Success(ToDto(template));
    }

    public async Task<Result> DeleteAsync(Guid organizationId, Guid templateId, CancellationToken cancellationToken = default)
    {
        // The organisation filter limits deletion to the workspace's own templates. Built-in ids
        // do not parse as GUIDs, so they never reach this method.
        var template = await _db.AssessFormTemplates
            .FirstOrDefaultAsync(t => t.Id == templateId && t.OrganizationId == organizationId, cancellationToken);
        if (template is null) return Result.Failure("Template not found.");

        _db.AssessFormTemplates.Remove(template);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Copies a question but drops its stored id. The id only has to be stable within the
    /// paper it belongs to (skip conditions point at it), and with it removed the
    /// application mints a fresh one when the template is copied into a new form.
    /// </summary>
    private static AssessQuestionDto Strip(AssessQuestionDto q) => q.Detached(true);

    /// <summary>
    /// Stored JSON that deserialises to null is read as an empty question list.
    /// </summary>
    private static List<AssessQuestionDto> Read(string json) =>
        JsonSerializer.Deserialize<List<AssessQuestionDto>>(json, Json) ?? [];

    private static AssessTemplateDto ToDto(AssessFormTemplate t)
    {
        var questions = Read(t.QuestionsJson);
        return new AssessTemplateDto
        {
            Id = t.Id.ToString(),
            Name = t.Name,
            Description = t.Description,
            Kind = t.Kind.ToString(),
            Category = "Yours",
            IsBuiltIn = false,
            IsConditional = questions.Any(q => q.ShowIfPosition is not null),
            QuestionCount = questions.Count,
            QuestionPreview = questions.Take(5).Select(q => RichText.Plain(q.Text)).ToList(),
        };
    }
}
