/*
 * Manages practice questions through the application database context: filtered paging, editing,
 * publishing one or many, retiring, deleting, and rendering chosen published questions into
 * worksheet or answer-key PDFs. Status moves from Draft to Published to Retired. Each mutating
 * method loads the tracked entity, checks its current status, applies the changes and saves once.
 * ValidateForPublish is the shared rule set used when updating a published question, publishing
 * one question and bulk publishing. Both PDF methods go through BuildSetModelAsync, which gathers
 * school branding (the logo via the cache, then the file proxy) and numbered rows, and they log an
 * activity entry after the PDF bytes are built.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Reports;

namespace RalleTo.Application.PracticeQuestions;

public class PracticeQuestionService : IPracticeQuestionService
{
    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly IAppCache _cache;
    private readonly IActivityLogger _activity;

    public PracticeQuestionService(IApplicationDbContext db, IFileProxyService files, IAppCache cache, IActivityLogger activity)
    {
        _db = db;
        _files = files;
        _cache = cache;
        _activity = activity;
    }

    public async Task<PagedResult<PracticeQuestionDto>> GetAsync(PracticeQuestionQuery query, CancellationToken cancellationToken = default)
    {
        // A page below 1 becomes 1, and the page size is forced into 1..100, so page 0 with size
        // 500 reads as page 1 with size 100.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        // Read-only, so no change tracking is needed. Each filter below is optional and is ANDed
        // onto the query.
        var questions = _db.PracticeQuestions.AsNoTracking().AsQueryable();
        if (!string.IsNullOrWhiteSpace(query.Subject))
        {
            questions = questions.Where(q => q.Subject == query.Subject);
        }
        if (query.Level.HasValue)
        {
            questions = questions.Where(q => q.Level == query.Level.Value);
        }
        if (!string.IsNullOrWhiteSpace(query.Topic))
        {
            // Topic is matched with a case-insensitive PostgreSQL ILIKE against the pattern from
            // SearchPattern.Contains, with backslash declared as the escape character for that
            // pattern.
            questions = questions.Where(q => EF.Functions.ILike(q.Topic, SearchPattern.Contains(query.Topic), "\\"));
        }
        if (query.Status.HasValue)
        {
            questions = questions.Where(q => q.Status == query.Status.Value);
        }

        // The total is counted on the filtered query before paging, so it covers every match
        // rather than just the current page.
        var totalCount = await questions.CountAsync(cancellationToken);
        // Results are ordered newest first, so page 3 of size 20 skips 40 rows. Map runs in memory
        // after the rows are fetched, not inside the SQL.
        var items = (await questions.OrderByDescending(q => q.CreatedAt)
                .Skip((page - 1) * pageSize).Take(pageSize)
                .ToListAsync(cancellationToken))
            .Select(Map)
            .ToList();

        return new PagedResult<PracticeQuestionDto> { Items = items, Page = page, PageSize = pageSize, TotalCount = totalCount };
    }

    /// <summary>
    /// Draft and Published questions can both be edited. A published question is re-validated
    /// here, and an edit that would leave it failing the publish rules is refused.
    /// </summary>
    public async Task<Result<PracticeQuestionDto>> UpdateAsync(Guid id, UpdatePracticeQuestionRequest request, CancellationToken cancellationToken = default)
    {
        // The entity is loaded with tracking so that the assignments below are persisted by
        // SaveChangesAsync.
        var question = await _db.PracticeQuestions.FirstOrDefaultAsync(q => q.Id == id, cancellationToken);
        if (question == null)
        {
            return Result<PracticeQuestionDto>.Failure("Question not found.");
        }
        // Retired is final for edits; Draft and Published questions both pass this check.
        if (question.Status == PracticeQuestionStatus.Retired)
        {
            return Result<PracticeQuestionDto>.Failure("A retired question can't be edited.");
        }

        var subject = request.Subject.Trim();
        var topic = request.Topic.Trim();
        var text = request.QuestionText.Trim();
        // The trimmed values are checked, so input made only of spaces is refused.
        if (string.IsNullOrWhiteSpace(subject) || string.IsNullOrWhiteSpace(topic) || string.IsNullOrWhiteSpace(text))
        {
            return Result<PracticeQuestionDto>.Failure("Subject, topic, and question text are required.");
        }

        if (question.Status == PracticeQuestionStatus.Published)
        {
            // The request's values are normalised exactly as they are stored below (trimmed, blank
            // options dropped, blank answer or guide turned to null), so the check sees what would
            // be saved. Drafts skip this check and are validated only when published.
            var publishError = ValidateForPublish(request.Type,
                request.Options?.Select(o => o.Trim()).Where(o => o.Length > 0).ToList(),
                string.IsNullOrWhiteSpace(request.CorrectAnswer) ? null : request.CorrectAnswer.Trim(),
                string.IsNullOrWhiteSpace(request.MarkingGuide) ? null : request.MarkingGuide.Trim());
            if (publishError != null)
            {
                return Result<PracticeQuestionDto>.Failure(publishError);
            }
        }

        question.Subject = subject;
        question.Level = request.Level;
        question.Topic = topic;
        question.Type = request.Type;
        question.QuestionText = text;
        // Blank entries are dropped after trimming, so ["A ", " ", "B"] is stored as ["A", "B"]; a
        // null list stays null.
        question.Options = request.Options?.Select(o => o.Trim()).Where(o => o.Length > 0).ToList();
        question.CorrectAnswer = string.IsNullOrWhiteSpace(request.CorrectAnswer) ? null : request.CorrectAnswer.Trim();
        question.MarkingGuide = string.IsNullOrWhiteSpace(request.MarkingGuide) ? null : request.MarkingGuide.Trim();
        // Status is not touched here, so an edit never changes a question's publish state.
        question.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        return Result<PracticeQuestionDto>.Success(Map(question));
    }

    public async Task<Result<PracticeQuestionDto>> PublishAsync(Guid id, string? actor, CancellationToken cancellationToken = default)
    {
        var question = await _db.PracticeQuestions.FirstOrDefaultAsync(q => q.Id == id, cancellationToken);
        if (question == null)
        {
            return Result<PracticeQuestionDto>.Failure("Question not found.");
        }
        // Published and Retired questions are both refused, so a second publish can't overwrite
        // PublishedAt.
        if (question.Status != PracticeQuestionStatus.Draft)
        {
            return Result<PracticeQuestionDto>.Failure("Only a draft question can be published.");
        }

        // The stored values are validated as they are, not the values of any request.
        var validationError = ValidateForPublish(question.Type, question.Options, question.CorrectAnswer, question.MarkingGuide);
        if (validationError != null)
        {
            return Result<PracticeQuestionDto>.Failure(validationError);
        }

        question.Status = PracticeQuestionStatus.Published;
        question.PublishedAt = DateTimeOffset.UtcNow;
        // The actor is stored as given and may be null.
        question.PublishedBy = actor;
        question.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        return Result<PracticeQuestionDto>.Success(Map(question));
    }

    public async Task<Result<BulkPublishResultDto>> BulkPublishAsync(List<Guid> ids, string? actor, CancellationToken cancellationToken = default)
    {
        if (ids == null || ids.Count == 0)
        {
            return Result<BulkPublishResultDto>.Failure("Choose at least one question.");
        }

        // One query loads every requested question as tracked entities. The loop then walks the
        // ids in the caller's order, so both result lists keep that order.
        var questions = await _db.PracticeQuestions.Where(q => ids.Contains(q.Id)).ToListAsync(cancellationToken);
        var published = new List<PracticeQuestionDto>();
        var failures = new List<BulkPublishFailureDto>();
        // A single timestamp is shared by every question published in this call.
        var now = DateTimeOffset.UtcNow;

        foreach (var id in ids)
        {
            // If an id appears twice, its second pass finds the same entity already set to
            // Published, and that pass is reported as a failure.
            var question = questions.FirstOrDefault(q => q.Id == id);
            if (question == null)
            {
                failures.Add(new BulkPublishFailureDto { Id = id, Error = "Question not found." });
                continue;
            }
            if (question.Status != PracticeQuestionStatus.Draft)
            {
                failures.Add(new BulkPublishFailureDto { Id = id, Error = "Only a draft question can be published." });
                continue;
            }

            var validationError = ValidateForPublish(question.Type, question.Options, question.CorrectAnswer, question.MarkingGuide);
            if (validationError != null)
            {
                failures.Add(new BulkPublishFailureDto { Id = id, Error = validationError });
                continue;
            }

            question.Status = PracticeQuestionStatus.Published;
            question.PublishedAt = now;
            question.PublishedBy = actor;
            question.UpdatedAt = now;
            // The status change exists only on the tracked entity until the single save below.
            published.Add(Map(question));
        }

        // Only hits the database if at least one question validated - failures alone leave nothing to save.
        if (published.Count > 0)
        {
            await _db.SaveChangesAsync(cancellationToken);
        }

        // This succeeds even when every id failed; callers read Failures for the reason given for
        // each id.
        return Result<BulkPublishResultDto>.Success(new BulkPublishResultDto { Published = published, Failures = failures });
    }

    public async Task<Result<PracticeQuestionDto>> RetireAsync(Guid id, string? actor, CancellationToken cancellationToken = default)
    {
        var question = await _db.PracticeQuestions.FirstOrDefaultAsync(q => q.Id == id, cancellationToken);
        if (question == null)
        {
            return Result<PracticeQuestionDto>.Failure("Question not found.");
        }
        // Only Published moves to Retired. PublishedAt and PublishedBy are left in place on
        // retirement.
        if (question.Status != PracticeQuestionStatus.Published)
        {
            return Result<PracticeQuestionDto>.Failure("Only a published question can be retired.");
        }

        question.Status = PracticeQuestionStatus.Retired;
        question.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        return Result<PracticeQuestionDto>.Success(Map(question));
    }

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var question = await _db.PracticeQuestions.FirstOrDefaultAsync(q => q.Id == id, cancellationToken);
        if (question == null)
        {
            return Result.Failure("Question not found.");
        }
        // This is a hard delete, so it is limited to drafts; published or retired rows stay.
        if (question.Status != PracticeQuestionStatus.Draft)
        {
            return Result.Failure("Only a draft question can be deleted - retire a published one instead.");
        }

        _db.PracticeQuestions.Remove(question);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<Result<PracticeQuestionPdfDto>> GetWorksheetPdfAsync(Guid schoolId, List<Guid> questionIds, string? actor, CancellationToken cancellationToken = default)
    {
        // Errors from the shared set builder, such as an empty selection, an unknown school or no
        // published questions, are passed through unchanged.
        var setResult = await BuildSetModelAsync(schoolId, questionIds, cancellationToken);
        if (!setResult.Succeeded)
        {
            return Result<PracticeQuestionPdfDto>.Failure(setResult.Errors);
        }

        var pdfBytes = PracticeQuestionsWorksheetPdfBuilder.Build(setResult.Data!);
        var count = setResult.Data!.Questions.Count;
        // The entry is logged only after the PDF is built. A count of 1 gives "1 question", and
        // any other count takes the plural.
        await _activity.LogAsync(schoolId, actor, "practice_question_worksheet.downloaded",
            $"downloaded a practice worksheet ({count} question{(count == 1 ? "" : "s")})", null, cancellationToken);

        return Result<PracticeQuestionPdfDto>.Success(new PracticeQuestionPdfDto
        {
            Content = pdfBytes,
            FileName = "Practice Questions Worksheet.pdf"
        });
    }

    public async Task<Result<PracticeQuestionPdfDto>> GetAnswerKeyPdfAsync(Guid schoolId, List<Guid> questionIds, string? actor, CancellationToken cancellationToken = default)
    {
        var setResult = await BuildSetModelAsync(schoolId, questionIds, cancellationToken);
        if (!setResult.Succeeded)
        {
            return Result<PracticeQuestionPdfDto>.Failure(setResult.Errors);
        }

        // This uses the same set model as the worksheet, whose rows carry correct answers and
        // marking guides, passed to the answer-key builder instead.
        var pdfBytes = PracticeQuestionsAnswerKeyPdfBuilder.Build(setResult.Data!);
        var count = setResult.Data!.Questions.Count;
        await _activity.LogAsync(schoolId, actor, "practice_question_answer_key.downloaded",
            $"downloaded a practice question marking scheme ({count} question{(count == 1 ? "" : "s")})", null, cancellationToken);

        return Result<PracticeQuestionPdfDto>.Success(new PracticeQuestionPdfDto
        {
            Content = pdfBytes,
            FileName = "Practice Questions Answer Key.pdf"
        });
    }

    // Builds the school's name/logo/colours and an ordered list of question rows - only questions that still exist AND are still
    // Published at the moment of the call are included. A chosen question that is no longer published is silently dropped instead
    // of leaking unpublished content into a downloaded or printed file. Shared by both PDFs above so the two can never disagree
    // about what set of questions was chosen.
    private async Task<Result<PracticeQuestionsSetModel>> BuildSetModelAsync(Guid schoolId, List<Guid> questionIds, CancellationToken cancellationToken)
    {
        if (questionIds == null || questionIds.Count == 0)
        {
            return Result<PracticeQuestionsSetModel>.Failure("Choose at least one question.");
        }

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null)
        {
            return Result<PracticeQuestionsSetModel>.Failure("School not found.");
        }

        // The status filter runs in the query, so the check below fails only when none of the
        // chosen ids is currently published.
        var questions = await _db.PracticeQuestions.Where(q => questionIds.Contains(q.Id) && q.Status == PracticeQuestionStatus.Published).ToListAsync(cancellationToken);
        if (questions.Count == 0)
        {
            return Result<PracticeQuestionsSetModel>.Failure("None of the chosen questions are available to download.");
        }

        // Rows follow the order of questionIds, not database order. Numbers are assigned after
        // unavailable ids are filtered out, so ids [A, B, C] with B unpublished become A=1 and
        // C=2. An id listed twice yields two rows.
        var ordered = questionIds
            .Select(id => questions.FirstOrDefault(q => q.Id == id))
            .Where(q => q != null)
            .Select((q, index) => new PracticeQuestionsSetRow
            {
                Number = index + 1,
                Subject = q!.Subject,
                Level = q.Level.ToString(),
                Topic = q.Topic,
                Type = q.Type.ToString(),
                QuestionText = q.QuestionText,
                Options = q.Options,
                CorrectAnswer = q.CorrectAnswer,
                MarkingGuide = q.MarkingGuide
            })
            .ToList();

        // A missing or unfetchable logo gives null and does not fail the set.
        var schoolLogo = await GetSchoolLogoAsync(school, cancellationToken);

        return Result<PracticeQuestionsSetModel>.Success(new PracticeQuestionsSetModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = schoolLogo,
            Questions = ordered,
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor
        });
    }

    // Cache-aside the school's logo bytes. A school without a logo, or a logo that can't be fetched, yields null.
    private async Task<byte[]?> GetSchoolLogoAsync(School school, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(school.LogoUrl))
        {
            return null;
        }

        // The key includes the school id, so each school's logo is cached separately.
        var cacheKey = $"practice-questions-pdf-logo:{school.Id}";
        var cached = await _cache.GetAsync<byte[]?>(cacheKey, cancellationToken);
        if (cached != null)
        {
            return cached;
        }

        var logo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);
        if (logo != null)
        {
            // Only a successful download is cached, for five minutes; a null result is tried again
            // on the next call.
            await _cache.SetAsync(cacheKey, logo, TimeSpan.FromMinutes(5), cancellationToken);
        }

        return logo;
    }

    // Returns null when valid, or a user-facing message when not - kept as a plain static (not tied to Result<PracticeQuestionDto>)
    // so PublishAsync and BulkPublishAsync can each wrap it in their own result shape.
    internal static string? ValidateForPublish(PracticeQuestionType type, List<string>? options, string? correctAnswer, string? markingGuide)
    {
        switch (type)
        {
            case PracticeQuestionType.MultipleChoice:
                // Multiple choice needs exactly four options, counted after UpdateAsync has
                // dropped blank entries.
                if (options == null || options.Count != 4)
                {
                    return "A multiple-choice question needs exactly four options.";
                }
                // The match is exact and case-sensitive and must hit exactly one option. With
                // options [A, B, B, C], the answer B fails because it appears twice, and the
                // answer b fails because nothing matches.
                if (string.IsNullOrWhiteSpace(correctAnswer) || options.Count(o => o == correctAnswer) != 1)
                {
                    return "A multiple-choice question needs exactly one correct answer that matches one of its options exactly.";
                }
                break;
            case PracticeQuestionType.ShortAnswer:
                // Options are not checked for short-answer questions; only a non-blank answer is
                // required.
                if (string.IsNullOrWhiteSpace(correctAnswer))
                {
                    return "A short-answer question needs a correct answer.";
                }
                break;
            case PracticeQuestionType.Essay:
                if (string.IsNullOrWhiteSpace(markingGuide))
                {
                    return "An essay question needs a marking guide.";
                }
                break;
        }
        // Any type not listed above, and any listed type that passed its checks, is valid.
        return null;
    }

    /// <summary>
    /// A field-for-field projection of the entity to the DTO, used by every method here that
    /// returns a question.
    /// </summary>
    internal static PracticeQuestionDto Map(PracticeQuestion q) => new()
    {
        Id = q.Id,
        Subject = q.Subject,
        Level = q.Level,
        Topic = q.Topic,
        Type = q.Type,
        QuestionText = q.QuestionText,
        Options = q.Options,
        CorrectAnswer = q.CorrectAnswer,
        MarkingGuide = q.MarkingGuide,
        Status = q.Status,
        IsAiGenerated = q.IsAiGenerated,
        CreatedBy = q.CreatedBy,
        CreatedAt = q.CreatedAt,
        PublishedAt = q.PublishedAt,
        PublishedBy = q.PublishedBy
    };
}
