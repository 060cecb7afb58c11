using System.Net.Mime;
using System.Text.Json;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Reports;

namespace RalleTo.Application.Assess;

/// <summary>
/// The question bank. One service covers every paper type because the model is the same for all of
/// them; the paper's Kind is what tells surveys apart from quizzes and exams.
///
/// Editing a paper that somebody is sitting would change the scoring under them, so as soon as a
/// candidate has started a sitting the paper stops accepting edits. The answer is to copy it - a new
/// paper you can change freely - which is also what teachers do when a result rages and they need to adjust it.
/// </summary>
public class AssessPaperService : IAssessPaperService
{
    public const string StaleMessage = "Someone else has changed this form since you opened it. Reload to see their changes.";

    private const long MaxImageBytes = 2 * 1024 * 1024;
    private const int MaxVersions = 40;

    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService? _files;

    public AssessPaperService(IApplicationDbContext db, IFileProxyService? files = null)
    {
        _db = db;
        _files = files;
    }

    public async Task<AssessPaperListDto> ListAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var papers = await _db.AssessPapers.AsNoTracking()
            .Where(p => p.OrganizationId == organizationId)
            .OrderByDescending(p => p.UpdatedAt ?? p.CreatedAt)
            .Select(p => new
            {
                p.Id, p.Title, p.Kind, p.Description, p.CompletionMessage, p.CreatedByUserId,
                p.CreatedAt, p.UpdatedAt,
                QuestionCount = p.Questions.Count,
                TotalMarks = p.Questions.Sum(q => (decimal?)q.Marks) ?? 0,
                HasImages = p.Questions.Any(q => q.ImageUrl != null),
                p.IsPublished, p.IsArchived, p.LastEditedByUserId,
            })
            .ToListAsync(cancellationToken);

        // Who created each paper and who last changed it, in one query instead of two per paper.
        var authorIds = papers.SelectMany(r => new Guid?[] { r.CreatedByUserId, r.LastEditedByUserId })
            .Where(id => id.HasValue)
            .Select(id => id!.Value)
            .Distinct()
            .ToList();

        var authors = await _db.AssessOrgUsers.AsNoTracking()
            .Where(u => authorIds.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id, u => u.Name, cancellationToken);

        // How many sittings each paper has, and whether one of those is live or due. One query rather
        // than a sittings-per-paper rounde, and computed on the server so the list does not need to
        // load anything it is not showing.
        var now = DateTimeOffset.UtcNow;
        var usage = await _db.AssessSittings.AsNoTracking()
            .Where(s => s.OrganizationId == organizationId && s.DeletedAt == null)
            .GroupBy(s => s.PaperId)
            .Select(g => new
            {
                PaperId = g.Key,
                Count = g.Count(),
                Live = g.Count(s => s.Status == AssessSittingStatus.Published
                    && (s.ClosesAt == null || s.ClosesAt > now)),
                Last = g.Max(s => s.OpensAt ?? s.CreatedAt),
            })
            .ToDictionaryAsync(x => x.PaperId, cancellationToken);

        return new AssessPaperListDto
        {
            MaxPapers = await MaxPapersAsync(organizationId, cancellationToken),
            Papers = papers.Select(p => new AssessPaperSummaryDto
            {
                Id = p.Id,
                Title = p.Title,
                Kind = p.Kind.ToString(),
                Description = p.Description,
                CompletionMessage = p.CompletionMessage,
                QuestionCount = p.QuestionCount,
                TotalMarks = p.TotalMarks,
                HasImages = p.HasImages,
                IsPublished = p.IsPublished,
                IsArchived = p.IsArchived,
                CreatedByName = p.CreatedByUserId.HasValue
                    ? authors.GetValueOrDefault(p.CreatedByUserId.Value) : null,
                LastEditedByName = p.LastEditedByUserId.HasValue
                    ? authors.GetValueOrDefault(p.LastEditedByUserId.Value) : null,
                UpdatedAt = p.UpdatedAt ?? p.CreatedAt,
                SittingCount = usage.TryGetValue(p.Id, out var u) ? u.Count : 0,
                LiveSittingCount = u?.Live ?? 0,
                LastSittingAt = u?.Last,
            }).ToList(),
        };
    }

    /// <summary>The .docx of the form - questions, options, marks, instructions - for editing offline.</summary>
    public async Task<Result<byte[]>> DocxAsync(Guid organizationId, Guid paperId, bool withAnswers, CancellationToken cancellationToken = default)
    {
        var paper = await GetAsync(organizationId, paperId, cancellationToken);
        return paper is null ? Result<byte[]>.Failure(["Form not found."]) : Result<byte[]>.Success(AssessDocxWriter.ForPaper(paper, withAnswers));
    }

    /// <summary>
    /// Add a picture to a question. The file is stored against the organisation like any other
    /// upload in this product; the returned URL is what the question stores and what the sitting
    /// serves to candidates.
    /// </summary>
    public async Task<Result<string>> UploadQuestionImageAsync(
        Guid organizationId, Stream content, string fileName, string contentType, long length,
        CancellationToken cancellationToken = default)
    {
        if (_files is null)
        {
            return Result<string>.Failure(["Pictures can't be stored right now."]);
        }

        // The content type is lowercased before the lookup, so "IMAGE/PNG" is accepted. The file
        // contents are not inspected.
        if (!ImageTypes.Contains(contentType.ToLowerInvariant()))
        {
            return Result<string>.Failure(["Use a PNG, JPEG or WebP image."]);
        }

        // Rejects a zero or negative length as well as anything over 2 × 1024 × 1024 = 2,097,152
        // bytes. The length is what the caller reports; the stream itself is not measured.
        if (length <= 0 || length > MaxImageBytes)
        {
            return Result<string>.Failure(["Keep the picture under 2 MB."]);
        }

        return Result<string>.Success(
            await _files.UploadAsync(organizationId, content, "assess-question", fileName, contentType, null, cancellationToken));
    }

    private static bool StartsGroup(IReadOnlyList<AssessQuestionDto> questions, int index)
        // A group's instructions are taken from its first question; later members of the
        // group repeat them and must not print them a second time on the paper.
        => questions[index].GroupId is { } group && (index == 0 || questions[index - 1].GroupId != group);

    /// <summary>The form as a printable PDF, optionally with the answer key.</summary>
    public async Task<Result<byte[]>> PdfAsync(Guid organizationId, Guid paperId, bool answerKey, CancellationToken cancellationToken = default)
    {
        var paper = await GetAsync(organizationId, paperId, cancellationToken);
        if (paper is null) return Result<byte[]>.Failure(["Form not found."]);
        // Compares against the enum name that ToDto writes into Kind.
        var survey = paper.Kind == "Survey";
        var organisationName = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == organizationId)
            .Select(o => o.Name)
            .FirstOrDefaultAsync(cancellationToken) ?? string.Empty;
        var model = new AssessPaperPdfModel
        {
            OrganisationName = organisationName,
            Title = paper.Title,
            Instructions = RichText.Plain(paper.Instructions),
            IsSurvey = survey,
            TotalMarks = Mark(paper.TotalMarks),
            AnswerKey = answerKey && !survey,
            Questions = await Task.WhenAll(paper.Questions.Select(async (q, i) => new AssessPaperPdfQuestion
            {
                Number = i + 1,
                Text = RichText.Plain(q.Text),
                Type = q.Type,
                Marks = survey ? string.Empty : $"{Mark(q.Marks)} {(q.Marks == 1 ? "mark" : "marks")}",
                Options = q.Options.Select(RichText.Plain).ToList(),
                MatchTargets = q.MatchTargets,
                CorrectOptions = q.CorrectIndexes.Length == 0
                    ? (q.CorrectOptionIndex is { } correct ? new[] { correct } : Array.Empty<int>()) : q.CorrectIndexes,
                AcceptedAnswers = q.AcceptedAnswers,
                CorrectText = AssessAnswerText.Correct(new AssessQuestion
                {
                    Type = Enum.Parse<AssessQuestionType>(q.Type),
                    Options = q.Options, MatchTargets = q.MatchTargets,
                    CorrectOptionIndex = q.CorrectOptionIndex, CorrectIndexes = q.CorrectIndexes,
                    AcceptedAnswers = q.AcceptedAnswers, NumberAnswer = q.NumberAnswer, NumberTolerance = q.NumberTolerance,
                }),
                Explanation = q.Explanation,
                SectionTitle = q.SectionTitle,
                GroupTitle = StartsGroup(paper.Questions, i) ? q.GroupTitle : null,
                GroupInstructions = StartsGroup(paper.Questions, i) ? RichText.Plain(q.GroupInstructions) : null,
                Image = _files is not null && !string.IsNullOrEmpty(q.ImageUrl)
                    ? await _files.DownloadAsync(q.ImageUrl, cancellationToken) : null,
            })),
        };
        return Result<byte[]>.Success(AssessPaperPdfBuilder.Build(model));
    }

    /// <summary>
    /// Whole marks print without decimals, and everything else with one decimal place. For example,
    /// 2 prints "2", 1.5 prints "1.5", and 1.25 rounds to one place.
    /// </summary>
    internal static string Mark(decimal mark) => mark % 1 == 0 ? $"{mark:0}" : $"{mark:0.#}";

    public async Task<AssessPaperDto?> GetAsync(Guid organizationId, Guid paperId, CancellationToken cancellationToken = default)
    {
        var paper = await _db.AssessPapers.AsNoTracking()
            .Include(p => p.Questions)
            .FirstOrDefaultAsync(p => p.Id == paperId && p.OrganizationId == organizationId, cancellationToken);
        if (paper is null)
        {
            return null;
        }

        return ToDto(paper, await EditorNameAsync(paper.LastEditedByUserId, cancellationToken));
    }

    private async Task<string?> EditorNameAsync(Guid? userId, CancellationToken cancellationToken)
        => userId is null
            ? null
            : await _db.AssessOrgUsers.AsNoTracking()
                .Where(u => u.Id == userId)
                .Select(u => u.Name)
                .FirstOrDefaultAsync(cancellationToken);

    public async Task<Result<AssessPaperDto>> CreateAsync(Guid organizationId, Guid userId,
        SaveAssessPaperRequest request, CancellationToken cancellationToken = default)
    {
        if (await CheckPaperCapAsync(organizationId, cancellationToken) is { } capProblem)
        {
            return Result<AssessPaperDto>.Failure([capProblem]);
        }

        if (!Enum.TryParse<AssessFormKind>(request.Kind, true, out var kind))
        {
            return Result<AssessPaperDto>.Failure(["Choose whether this is a quiz or a survey."]);
        }

        var paper = new AssessPaper { OrganizationId = organizationId, CreatedByUserId = userId, Kind = kind };

        if (await FileUploadsProblemAsync(organizationId, request, cancellationToken) is { } problem)
        {
            return Result<AssessPaperDto>.Failure([problem]);
        }

        if (await HeaderImageProblemAsync(organizationId, null, request, cancellationToken) is { } plan)
        {
            return Result<AssessPaperDto>.Failure([plan]);
        }

        if (Apply(paper, request) is { } error)
        {
            return Result<AssessPaperDto>.Failure([error]);
        }

        _db.AssessPapers.Add(paper);
        await _db.SaveChangesAsync(cancellationToken);
        // Runs after the paper is saved, so the snapshot contains the generated IDs, and a failure
        // here leaves the paper created with no version row.
        await RecordVersionAsync(paper, userId, cancellationToken);
        return Result<AssessPaperDto>.Success(ToDto(paper));
    }

    private async Task RecordVersionAsync(AssessPaper paper, Guid? userId, CancellationToken cancellationToken)
    {
        var snapshot = JsonSerializer.Serialize(ToDto(paper));
        var now = DateTimeOffset.UtcNow;

        // A run of small edits by one person is one step back, not forty. If this person made
        // the last change recently, that row becomes the new version rather than being beside it.
        var latest = await _db.AssessPaperVersions
            .Where(v => v.PaperId == paper.Id)
            .OrderByDescending(v => v.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        // Merging needs both conditions: the same user, and the latest row less than VersionWindow
        // (2 minutes) old. Saves at 0:00, 1:30 and 3:00 by one person give one row, because each
        // save compares against the same row's CreatedAt, and 3:00 is more than 2 minutes after
        // 0:00, so the third save adds a second row.
        if (latest is not null && now - latest.CreatedAt < VersionWindow
            && latest.SavedByUserId == userId)
        {
            // The merged row keeps its CreatedAt, so the window is measured from the first save of
            // the run and a long run still splits every two minutes.
            latest.Revision = paper.Revision;
            latest.Title = paper.Title;
            latest.QuestionCount = paper.Questions.Count;
            latest.SnapshotJson = snapshot;
            latest.UpdatedAt = now;
        }
        else
        {
            _db.AssessPaperVersions.Add(new AssessPaperVersion
            {
                PaperId = paper.Id,
                Revision = paper.Revision,
                Title = paper.Title,
                QuestionCount = paper.Questions.Count,
                SavedByUserId = userId,
                SnapshotJson = snapshot,
            });
        }

        await _db.SaveChangesAsync(cancellationToken);

        // Keep the most recent ones. Teachers can edit every afternoon and the history should not
        // grow without end.
        var old = await _db.AssessPaperVersions
            .Where(v => v.PaperId == paper.Id)
            .OrderByDescending(v => v.CreatedAt)
            .Skip(MaxVersions)
            .ToListAsync(cancellationToken);

        if (old.Count > 0)
        {
            _db.AssessPaperVersions.RemoveRange(old);
            await _db.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>The saved versions of a paper, most recent first.</summary>
    public async Task<IReadOnlyList<AssessPaperVersionDto>> VersionsAsync(
        Guid organizationId, Guid paperId, CancellationToken cancellationToken = default)
    {
        var owned = await _db.AssessPapers.AsNoTracking()
            .AnyAsync(p => p.Id == paperId && p.OrganizationId == organizationId, cancellationToken);
        if (!owned)
        {
            // A paper that is missing or belongs to another organisation gives an empty list, the
            // same as a paper with no history.
            return Array.Empty<AssessPaperVersionDto>();
        }

        var rows = await _db.AssessPaperVersions.AsNoTracking()
            .Where(v => v.PaperId == paperId)
            .OrderByDescending(v => v.UpdatedAt ?? v.CreatedAt)
            .Select(v => new { v.Id, v.Revision, v.CreatedAt, v.UpdatedAt, v.Title, v.QuestionCount, v.SavedByUserId })
            .ToListAsync(cancellationToken);

        var ids = rows.Select(r => r.SavedByUserId).Where(i => i.HasValue).Select(i => i!.Value).Distinct().ToList();
        var names = await _db.AssessOrgUsers.AsNoTracking()
            .Where(u => ids.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id, u => u.Name, cancellationToken);

        return rows.Select(r => new AssessPaperVersionDto
        {
            Id = r.Id,
            Revision = r.Revision,
            SavedAt = r.UpdatedAt ?? r.CreatedAt,
            SavedByName = r.SavedByUserId.HasValue && names.TryGetValue(r.SavedByUserId.Value, out var name) ? name : null,
            Title = r.Title,
            QuestionCount = r.QuestionCount,
        }).ToList();
    }

    public async Task<AssessPaperDto?> VersionAsync(
        Guid organizationId, Guid paperId, Guid versionId, CancellationToken cancellationToken = default)
    {
        var json = await _db.AssessPaperVersions.AsNoTracking()
            .Where(v => v.Id == versionId && v.PaperId == paperId && v.Paper.OrganizationId == organizationId)
            .Select(v => v.SnapshotJson)
            .FirstOrDefaultAsync(cancellationToken);

        return json is null ? null : JsonSerializer.Deserialize<AssessPaperDto>(json);
    }

    public async Task<Result<AssessPaperDto>> UpdateAsync(Guid organizationId, Guid paperId,
        SaveAssessPaperRequest request, Guid? userId = null,
        CancellationToken cancellationToken = default)
    {
        // Two people open the same paper, both click Save. Without this the second save writes over
        // the first and neither knows it happened. The lock serialises them; the revision check
        // after it is what actually tells the second person they are out of date.
        var failure = Result<AssessPaperDto>.Failure(["Form not found."]);
        AssessPaper? saved = null;

        try
        {
            // The callback can run more than once, so saved is reset at the start and failure is
            // overwritten on every early exit instead of keeping a value from an earlier run.
            await _db.ExecuteLockedAsync(PaperLockKey(paperId), async ct =>
            {
                saved = null;

                var paper = await _db.AssessPapers
                    .Include(p => p.Questions)
                    .FirstOrDefaultAsync(p => p.Id == paperId && p.OrganizationId == organizationId, ct);
                if (paper is null)
                {
                    failure = Result<AssessPaperDto>.Failure(["Form not found."]);
                    return;
                }

                // Once anyone has started sitting it, changing it would change their result under them.
                // Copy the paper to make changes; the copy has no sittings and is fully editable.
                if (await _db.AssessSittings.AnyAsync(s => s.PaperId == paperId && s.Attempts.Any(), ct))
                {
                    failure = Result<AssessPaperDto>.Failure(["Candidates have already started a sitting of this form, so it can no longer be edited. Copy it to make changes."]);
                    return;
                }

                // An older tab's question IDs must not be accepted against a newer paper. Matching the
                // client revision makes that mistake reload inside one short transaction instead of
                // becoming a large clobber or a partially-applied save.
                if (request.ExpectedRevision is { } expected && expected != paper.Revision)
                {
                    failure = Result<AssessPaperDto>.Failure([StaleMessage]);
                    return;
                }

                if (await FileUploadsProblemAsync(organizationId, request, ct) is { } problem)
                {
                    failure = Result<AssessPaperDto>.Failure([problem]);
                    return;
                }

                if (await HeaderImageProblemAsync(organizationId, paper.HeaderImageUrl, request, ct) is { } plan)
                {
                    failure = Result<AssessPaperDto>.Failure([plan]);
                    return;
                }

                if (Apply(paper, request) is { } error)
                {
                    failure = Result<AssessPaperDto>.Failure([error]);
                    return;
                }

                // Revision goes up only after every check and Apply have passed, so a refused save
                // never makes other open tabs stale.
                paper.Revision++;
                // A null userId leaves the previous editor's name in place instead of clearing it.
                paper.LastEditedByUserId = userId ?? paper.LastEditedByUserId;
                paper.UpdatedAt = DateTimeOffset.UtcNow;
                await _db.SaveChangesAsync(ct);
                saved = paper;
            }, cancellationToken);
        }
        catch (DbUpdateConcurrencyException)
        {
            // Another write got to this paper first; the database's own concurrency check is the
            // final barrier.
            return Result<AssessPaperDto>.Failure([StaleMessage]);
        }

        // saved is set only on the success path, so a null here means one of the early exits set
        // failure.
        if (saved is null)
        {
            return failure;
        }

        // Record outside the lock: the edit is already durable and versioning has no need to hold it.
        await RecordVersionAsync(saved, userId, cancellationToken);
        return Result<AssessPaperDto>.Success(ToDto(saved, await EditorNameAsync(saved.LastEditedByUserId, cancellationToken)));
    }

    /// <summary>The lock key that serialises saves of one paper.</summary>
    public static string PaperLockKey(Guid paperId) => $"assess-paper:{paperId}";

    public async Task<Result<AssessPaperDto>> DuplicateAsync(
        Guid organizationId, Guid userId, Guid paperId, CancellationToken cancellationToken = default)
    {
        var source = await _db.AssessPapers.AsNoTracking()
            .Include(p => p.Questions)
            .FirstOrDefaultAsync(p => p.Id == paperId && p.OrganizationId == organizationId, cancellationToken);
        if (source is null)
        {
            return Result<AssessPaperDto>.Failure(["Form not found."]);
        }

        if (await CheckPaperCapAsync(organizationId, cancellationToken) is { } capProblem)
        {
            return Result<AssessPaperDto>.Failure([capProblem]);
        }

        // " (copy)" is added before the 200-character cut, so a long title can lose the suffix
        // entirely.
        var title = source.Title + " (copy)";
        var copy = new AssessPaper
        {
            OrganizationId = organizationId,
            CreatedByUserId = userId,
            Title = title.Length > 200 ? title[..200] : title,
            Kind = source.Kind,
            Description = source.Description,
            Instructions = source.Instructions,
            CompletionMessage = source.CompletionMessage,
            // A copy starts unpublished so the new half-finished paper is never live by accident.
            Questions = source.Questions.OrderBy(q => q.SortOrder)
                .Select((q, i) =>
                {
                    var clone = q.Clone(i);
                    // The copy is a different paper; sharing the original's picture would mean deleting the
                    // copy takes the original's picture with it. Upload it again if it should be there.
                    clone.ImageUrl = null;
                    return clone;
                })
                .ToList(),
        };

        // No version is recorded for a copy, so its history starts at its first edit.
        _db.AssessPapers.Add(copy);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessPaperDto>.Success(ToDto(copy));
    }

    /// <summary>Publish a form. A form with no questions cannot be published.</summary>
    public async Task<Result<AssessPaperDto>> PublishAsync(Guid organizationId, Guid paperId,
        CancellationToken cancellationToken = default)
    {
        var paper = await _db.AssessPapers
            .Include(p => p.Questions)
            .FirstOrDefaultAsync(p => p.Id == paperId && p.OrganizationId == organizationId, cancellationToken);
        if (paper is null)
        {
            return Result<AssessPaperDto>.Failure(["Form not found."]);
        }

        if (paper.Questions.Count == 0)
        {
            return Result<AssessPaperDto>.Failure(["Add at least one question before publishing."]);
        }

        // Publishing an already published paper is a no-op, so PublishedAt keeps the first publish
        // time.
        if (!paper.IsPublished)
        {
            paper.IsPublished = true;
            paper.PublishedAt = DateTimeOffset.UtcNow;
            paper.UpdatedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }

        return Result<AssessPaperDto>.Success(ToDto(paper));
    }

    /// <summary>
    /// Take a form off sale. Refused while any sitting of it has left the draft stage - those
    /// candidates would find it had gone - but allowed when its sittings are all drafts.
    /// </summary>
    public async Task<Result<AssessPaperDto>> UnpublishAsync(
        Guid organizationId, Guid paperId, CancellationToken cancellationToken = default)
    {
        var paper = await _db.AssessPapers
            .Include(p => p.Questions)
            .FirstOrDefaultAsync(p => p.Id == paperId && p.OrganizationId == organizationId, cancellationToken);
        if (paper is null)
        {
            return Result<AssessPaperDto>.Failure(["Form not found."]);
        }

        // Any non-draft sitting blocks this, closed ones included, and deleted sittings are
        // counted too because DeletedAt is not filtered.
        if (await _db.AssessSittings.AnyAsync(
            s => s.PaperId == paperId && s.Status != AssessSittingStatus.Draft, cancellationToken))
        {
            return Result<AssessPaperDto>.Failure([
                "A published sitting uses this form, so it cannot go back to a draft. Close or delete that sitting first.",
            ]);
        }

        paper.IsPublished = false;
        paper.PublishedAt = null;
        paper.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessPaperDto>.Success(ToDto(paper));
    }

    /// <summary>
    /// Put a finished form away, or bring it back. What it cost is whether anything is running:
    /// a form that has gone under a live sitting's feet would strand the candidates, and one that
    /// was missed still has its results but had better not be shown to the next class as though
    /// it were theirs.
    /// </summary>
    public async Task<Result<AssessPaperDto>> SetArchivedAsync(
        Guid organizationId, Guid paperId, bool archived, CancellationToken cancellationToken = default)
    {
        var paper = await _db.AssessPapers
            .Include(p => p.Questions)
            .FirstOrDefaultAsync(p => p.Id == paperId && p.OrganizationId == organizationId, cancellationToken);
        if (paper is null)
        {
            return Result<AssessPaperDto>.Failure(["Form not found."]);
        }

        // Only a sitting that is open or still to come keeps a form where it is; one that has
        // already been sat does not.
        var now = DateTimeOffset.UtcNow;
        // The open-sitting check applies only when archiving; bringing a form back is never
        // refused. A sitting with no ClosesAt counts as open forever.
        if (archived && await _db.AssessSittings.AnyAsync(
            x => x.PaperId == paperId && x.Status == AssessSittingStatus.Published
                 && (x.ClosesAt == null || x.ClosesAt > now), cancellationToken))
        {
            return Result<AssessPaperDto>.Failure([
                "A sitting of this form is open or scheduled. Close it first, then put the form away."]);
        }

        if (paper.IsArchived != archived)
        {
            paper.IsArchived = archived;
            paper.UpdatedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }

        return Result<AssessPaperDto>.Success(ToDto(paper));
    }

    public async Task<BulkPaperResultDto> BulkAsync(Guid organizationId, Guid userId,
        BulkPaperRequest request, CancellationToken cancellationToken = default)
    {
        var results = new List<BulkPaperItemResultDto>();
        foreach (var id in request.Ids.Distinct().Take(50))
        {
            string? error;
            switch (request.Action.ToLowerInvariant())
            {
                case "delete":
                    error = (await DeleteAsync(organizationId, id, cancellationToken)).Errors.FirstOrDefault();
                    break;
                case "duplicate":
                    error = (await DuplicateAsync(organizationId, userId, id, cancellationToken)).Errors.FirstOrDefault();
                    break;
                case "archive":
                    error = (await SetArchivedAsync(organizationId, id, true, cancellationToken)).Errors.FirstOrDefault();
                    break;
                case "unarchive":
                    error = (await SetArchivedAsync(organizationId, id, false, cancellationToken)).Errors.FirstOrDefault();
                    break;
                default:
                    error = "Unknown action.";
                    break;
            }

            results.Add(new BulkPaperItemResultDto { Id = id, Succeeded = error is null, Error = error });
        }

        return new BulkPaperResultDto { Results = results };
    }

    /// <summary>
    /// A paper with sittings cannot be deleted - the results would be orphaned. Teachers do not
    /// routinely delete a test that has already been sat, so rather than building cascade logic
    /// nobody asks for, the refusal says what to do instead.
    /// </summary>
    public async Task<Result> DeleteAsync(Guid organizationId, Guid paperId,
        CancellationToken cancellationToken = default)
    {
        var paper = await _db.AssessPapers
            .Include(p => p.Questions)
            .FirstOrDefaultAsync(p => p.Id == paperId && p.OrganizationId == organizationId, cancellationToken);
        if (paper is null)
        {
            return Result.Failure(["Form not found."]);
        }

        // Any sitting at all blocks deletion, soft-deleted ones included.
        if (await _db.AssessSittings.AnyAsync(s => s.PaperId == paperId, cancellationToken))
        {
            return Result.Failure(["This form has sittings. Delete them first, or keep the form."]);
        }

        // Image files are deleted before the paper row. If the database delete fails afterwards,
        // the files are already gone.
        if (_files is not null)
        {
            var snapshots = await _db.AssessPaperVersions.AsNoTracking()
                .Where(v => v.PaperId == paperId)
                .Select(v => v.SnapshotJson)
                .ToListAsync(cancellationToken);
            // Images named only in old snapshots are deleted too, so a picture removed from the
            // current paper but kept in its history is still cleaned up.
            foreach (var url in CollectImageUrls(paper.Questions.Select(q => q.ImageUrl).Append(paper.HeaderImageUrl), snapshots))
            {
                await _files.DeleteAsync(url, cancellationToken);
            }
        }

        _db.AssessPapers.Remove(paper);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    private static IEnumerable<string> CollectImageUrls(IEnumerable<string?> current, IEnumerable<string> snapshots)
    {
        // Comparison ignores case, so the same URL written with different casing is deleted once.
        var urls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var value in current)
        {
            if (!string.IsNullOrWhiteSpace(value)) urls.Add(value);
        }

        // Matches http or https URLs whose path contains /files/ followed by a GUID in 8-4-4-4-12
        // hex form. Anything after the GUID, such as an extension or query string, is not part of
        // the match.
        const string files = @"https?://[^\s""'\\]+/files/[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}";
        foreach (var snapshot in snapshots)
        {
            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(snapshot ?? string.Empty, files))
            {
                urls.Add(match.Value);
            }
        }

        return urls;
    }

    private async Task<int?> MaxPapersAsync(Guid organizationId, CancellationToken cancellationToken)
        => (await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken)).MaxPapers;

    private async Task<string?> CheckPaperCapAsync(Guid organizationId, CancellationToken cancellationToken)
    {
        var max = await MaxPapersAsync(organizationId, cancellationToken);
        if (max is null)
        {
            return null;
        }

        var existing = await _db.AssessPapers.CountAsync(p => p.OrganizationId == organizationId, cancellationToken);
        // max is null when the plan has no limit. Archived papers still count towards the cap.
        return existing >= max
            ? $"Your plan allows {max} {(max == 1 ? "paper" : "papers")}. Delete one, or choose a bigger plan under Billing."
            : null;
    }

    private async Task<string?> FileUploadsProblemAsync(Guid organizationId,
        SaveAssessPaperRequest request, CancellationToken cancellationToken)
    {
        // A save is gated only when it contains a FileUpload question; the type name is matched
        // without regard to case.
        if (!request.Questions.Any(q => string.Equals(q.Type, "FileUpload", StringComparison.OrdinalIgnoreCase)))
        {
            return null;
        }
        var gate = await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken);
        return gate.FileUploads ? null : gate.Say(
            "File upload questions are not part of your plan.",
            "File upload questions are");
    }

    /// <summary>
    /// Setting a picture across the top of a form is a plan feature; keeping the one the form
    /// already has, or clearing it, is not, so a teacher who downgraded still sees what is there.
    /// </summary>
    private async Task<string?> HeaderImageProblemAsync(Guid organizationId, string? current,
        SaveAssessPaperRequest request, CancellationToken cancellationToken)
    {
        var pasted = string.IsNullOrWhiteSpace(request.HeaderImageUrl) ? null : request.HeaderImageUrl.Trim();
        // The URL is trimmed before comparing, but the comparison is case-sensitive, so a header
        // that differs only in case counts as a new picture and is gated.
        if (pasted is null || string.Equals(pasted, current, StringComparison.Ordinal))
        {
            return null;
        }
        var gate = await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken);
        return gate.Banner ? null : gate.Say(
            "A picture across the top of a form is not part of your plan.",
            "A picture across the top of a form is");
    }

    private static readonly string[] ImageTypes = ["image/png", "image/jpeg", "image/webp"];
    private static readonly TimeSpan VersionWindow = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Replace the paper's questions with the submitted set. Questions are matched by ID so a
    /// question still has its identity - its image, and any citation pointing at it - after being
    /// reordered; ones left out are removed.
    /// </summary>
    private string? Apply(AssessPaper paper, SaveAssessPaperRequest request)
    {
        var existing = paper.Questions.ToDictionary(q => q.Id);
        var kept = new List<AssessQuestion>();
        var seen = new HashSet<Guid>();          // the same ID sent twice must not be applied twice

        var instructionsPhoto = string.IsNullOrWhiteSpace(request.HeaderImageUrl) ? null : request.HeaderImageUrl.Trim();
        // Only a URL that AssessQuestionRules accepts as a stored file may become the header; a
        // blank or whitespace value clears it.
        if (instructionsPhoto is not null && !AssessQuestionRules.IsStoredFileUrl(instructionsPhoto))
        {
            return "Use the picture upload to add a picture to the top of the form.";
        }

        var isSurvey = paper.Kind == AssessFormKind.Survey;

        // Groups are checked as a whole before any question is applied, so a broken group is
        // never saved.
        if (AssessQuestionRules.ValidateGroups(request.Questions) is { } groupProblem)
        {
            return groupProblem;
        }

        for (var i = 0; i < request.Questions.Count; i++)
        {
            var dto = request.Questions[i];
            // Validation stops at the first failing question. Questions already applied in this
            // loop stay modified on the tracked entities, but callers return without saving on any
            // error.
            var problem = AssessQuestionRules.Validate(dto, i, request.Questions, isSurvey, out var value);
            if (problem is not null)
            {
                return problem;
            }

            AssessQuestion target;
            // seen.Add makes the first occurrence of a repeated ID take over the stored question;
            // a second occurrence falls through and becomes a new question instead of overwriting
            // the first.
            if (dto.Id is { } id && existing.TryGetValue(id, out var current) && seen.Add(id))
            {
                target = current;
            }
            else
            {
                // An ID that is missing, unknown to this paper or already used is treated as new,
                // so a client cannot attach a question from another paper by sending its ID.
                target = new AssessQuestion();
                paper.Questions.Add(target);
                _db.AssessQuestions.Add(target);
            }

            // SortOrder is the position in the submitted list, starting at 0, so the request order
            // is what the paper keeps.
            target.SortOrder = i;
            target.Type = value.Type;
            target.Text = value.Text;
            target.Marks = value.Marks;
            target.IsRequired = value.IsRequired;
            target.Options = value.Options;
            target.CorrectOptionIndex = value.CorrectOptionIndex;
            target.CorrectIndexes = value.CorrectIndexes;
            target.MatchTargets = value.MatchTargets;
            target.AcceptedAnswers = value.AcceptedAnswers;
            target.NumberAnswer = value.NumberAnswer;
            target.NumberTolerance = value.NumberTolerance;
            target.PenaltyMarks = value.PenaltyMarks;
            target.Explanation = value.Explanation;
            target.CorrectFeedback = value.CorrectFeedback;
            target.IncorrectFeedback = value.IncorrectFeedback;
            target.SectionTitle = value.SectionTitle;
            target.GroupId = value.GroupId;
            target.GroupTitle = value.GroupTitle;
            target.GroupInstructions = value.GroupInstructions;
            target.ImageUrl = value.ImageUrl;
            target.Category = value.Category;
            target.ShowIfPosition = value.ShowIfPosition;
            target.ShowIfOptionIndex = value.ShowIfOptionIndex;
            target.ShowIfOptionIndexes = value.ShowIfOptionIndexes;
            target.AsDropdown = value.AsDropdown;
            target.EndsFormOnOptionIndexes = value.EndsFormOnOptionIndexes;
            kept.Add(target);
        }

        // Every member of a group carries the group's name and instructions, whichever one was
        // typed it in or was left blank - otherwise the designer shows the description on the
        // first members only, and hides it again the moment the questions are reordered.
        foreach (var groups in kept.Where(q => q.GroupId is not null).GroupBy(q => q.GroupId))
        {
            // The carrier is the first member in submitted order. Its title and instructions, null
            // included, overwrite every later member's, so text typed on a later member is lost.
            var carrier = groups.First();
            foreach (var member in groups)
            {
                member.GroupTitle = carrier.GroupTitle;
                member.GroupInstructions = carrier.GroupInstructions;
            }
        }

        // A question counts as kept only if its entity instance was reached in the loop above;
        // anything still on the paper that was not reached is removed.
        foreach (var removed in paper.Questions.Where(q => !kept.Contains(q)).ToList())
        {
            paper.Questions.Remove(removed);
            // Only rows that were loaded from the database are removed from the set. New questions
            // added above are always in kept, so in practice this guards rows that were already
            // stored.
            if (existing.ContainsKey(removed.Id))
            {
                _db.AssessQuestions.Remove(removed);
            }
        }

        // Title is trimmed but not checked for blank or length here; only DuplicateAsync cuts it
        // to 200 characters.
        paper.Title = request.Title.Trim();
        paper.Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim();
        paper.Instructions = string.IsNullOrWhiteSpace(request.Instructions) ? null : request.Instructions.Trim();
        paper.CompletionMessage = string.IsNullOrWhiteSpace(request.CompletionMessage) ? null : request.CompletionMessage.Trim();
        paper.HeaderImageUrl = instructionsPhoto;
        return null;
    }

    private static AssessPaperDto ToDto(AssessPaper paper, string? editorName = null)
    {
        var questions = paper.Questions.OrderBy(q => q.SortOrder).ToList();
        return new AssessPaperDto
        {
            Id = paper.Id,
            Title = paper.Title,
            Kind = paper.Kind.ToString(),
            Description = paper.Description,
            Instructions = paper.Instructions,
            CompletionMessage = paper.CompletionMessage,
            HeaderImageUrl = paper.HeaderImageUrl,
            TotalMarks = questions.Sum(q => q.Marks),
            IsPublished = paper.IsPublished,
            IsArchived = paper.IsArchived,
            Revision = paper.Revision,
            LastEditedByName = editorName,
            UpdatedAt = paper.UpdatedAt ?? paper.CreatedAt,
            Questions = questions.Select(q =>
            {
                var dto = new AssessQuestionDto
                {
                    Id = q.Id,
                    Type = q.Type.ToString(),
                    Text = q.Text,
                    Marks = q.Marks,
                    IsRequired = q.IsRequired,
                    Options = q.Options,
                    CorrectOptionIndex = q.CorrectOptionIndex,
                    AcceptedAnswers = q.AcceptedAnswers,
                    Explanation = q.Explanation,
                    CorrectIndexes = q.CorrectIndexes,
                    MatchTargets = q.MatchTargets,
                    NumberAnswer = q.NumberAnswer,
                    NumberTolerance = q.NumberTolerance,
                    PenaltyMarks = q.PenaltyMarks,
                    CorrectFeedback = q.CorrectFeedback,
                    IncorrectFeedback = q.IncorrectFeedback,
                    SectionTitle = q.SectionTitle,
                    GroupId = q.GroupId,
                    GroupTitle = q.GroupTitle,
                    GroupInstructions = q.GroupInstructions,
                    ImageUrl = q.ImageUrl,
                    Category = q.Category,
                    ShowIfPosition = q.ShowIfPosition,
                    ShowIfOptionIndex = q.ShowIfOptionIndex
                };

                var alternatives = AssessMarking.ParseList(q.ShowIfOptionIndexes);
                // Only a list with two or more entries is returned; a single condition travels in
                // ShowIfOptionIndex.
                dto.ShowIfOptionIndexes = alternatives is { Count: > 1 } ? [.. alternatives] : null;

                dto.AsDropdown = q.AsDropdown;
                var ending = AssessMarking.ParseList(q.EndsFormOnOptionIndexes);
                // An empty list is returned as null, so clients see null rather than an empty
                // array.
                dto.EndsFormOnOptionIndexes = ending is { Count: > 0 } ? [.. ending] : null;
                return dto;
            }).ToList(),
        };
    }
}
