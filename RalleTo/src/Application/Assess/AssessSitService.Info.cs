using System.Net;
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessSitService : IAssessSitService
{
    // ----- find the sitting a link points at ------------------------------

    public async Task<SitOutcome<SitInfoDto>> InfoAsync(
        SitRef reference, CancellationToken cancellationToken = default)
    {
        // The sitting is looked up first so that a draft and an unknown link can both be turned
        // away before anything else is read.
        var sitting = await FindSittingAsync(reference, track: true, cancellationToken);
        // Both cases give the same 404 and wording, so the answer never shows whether a draft
        // exists behind a link.
        if (sitting is null || sitting.Status == AssessSittingStatus.Draft)
            // A draft link is not given out, so it is refused like an unknown one.
            return SitOutcome<SitInfoDto>.Fail(
                (int)HttpStatusCode.NotFound,
                "This sitting is not available. Check the address, or ask the person who shared it.");

        // This reads the whole question pool of the paper, not one candidate's draw. Only marks
        // and category are projected, so question content is never loaded for this page.
        var questions = await _db.AssessQuestions
            .AsNoTracking()
            .Where(q => q.PaperId == sitting.PaperId)
            .Select(q => new { q.Marks, q.Category })
            .ToListAsync(cancellationToken);

        // The pool's marks are kept apart so the total can be scaled to the draw below.
        var marks = questions.Select(q => q.Marks).ToList();
        // The draw size depends on the categories in the pool, so it can be smaller than the
        // pool's length.
        var drawSize = DrawSize(sitting, questions.Select(q => q.Category).ToList());
        var (logoUrl, bannerUrl) = await HeaderAsync(sitting, cancellationToken);

        // TotalMarks example: a pool of 12 questions worth 24 marks with a draw of 10 gives 24 /
        // 12 × 10 = 20. An empty pool skips the division and gives 0. A draw as large as the pool
        // gives the plain sum.
        return SitOutcome<SitInfoDto>.Success(new SitInfoDto
        {
            Title = sitting.Title,
            // From the paper itself.
            FormKind = sitting.Paper.Kind.ToString(),
            Status = AssessSittingService.EffectiveStatus(
                sitting.Status, sitting.OpensAt, sitting.ClosesAt, DateTimeOffset.UtcNow),
            OpensAt = sitting.OpensAt,
            ClosesAt = sitting.ClosesAt,
            DurationMinutes = sitting.DurationMinutes,
            // The size of the DRAW rather than the length of the pool: "Answer 10
            // questions", not "Answer from 12 questions".
            QuestionCount = drawSize,
            // Out of the draw, not of the pool — the candidate's max is what they can
            // earn, and for a balanced draw that is less than the pool's total. The
            // average mark times the size.
            TotalMarks = drawSize < marks.Count && marks.Count > 0
                ? Math.Round(marks.Sum() / marks.Count * drawSize, 1)
                : marks.Sum(),
            // The paper's own words to the candidate.
            Instructions = sitting.Paper.Instructions,
            AllowContact = sitting.AllowContact,
            ShowMarks = sitting.ShowMarks,
            AccessMode = sitting.AccessMode.ToString(),

            // What the candidate is asked for before they may sit, and what is
            // required.
            AskName = sitting.CollectName,
            NameRequired = sitting.NameRequired,
            AskEmail = sitting.CollectEmail,
            EmailRequired = sitting.EmailRequired,

            // The extra questions, in the admin's order.
            Fields = sitting.Fields
                .OrderBy(f => f.SortOrder)
                .Select(f => new AssessSittingFieldDto
                {
                    Id = f.Id,
                    Label = f.Label, Type = f.Type.ToString(), Options = f.Options,
                    IsRequired = f.IsRequired, HelpText = f.HelpText,
                    MinNumber = f.MinNumber, MaxNumber = f.MaxNumber,
                })
                .ToList(),
            RequireFullscreen = sitting.RequireFullscreen,
            RequireSingleTab = sitting.RequireSingleTab,
            BlockCopyPaste = sitting.BlockCopyPaste,
            MaxTabSwitches = sitting.MaxTabSwitches,

            Payment = await PaymentInfoAsync(sitting, cancellationToken),

            // These let the candidate's own pages carry the organisation's look
            // from the first request.
            OrganisationName = sitting.Organization.Name,
            LogoUrl = logoUrl,
            BannerUrl = bannerUrl,
            BrandColor = await BrandColorAsync(sitting.Organization, cancellationToken),

            AllowResume = sitting.AllowResume,
            CodeLength = sitting.CodeLength,
            CodeStyle = sitting.CodeStyle.ToString(),
        });
    }
}
