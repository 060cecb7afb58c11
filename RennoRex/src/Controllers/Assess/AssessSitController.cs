using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Filters;
using RennoRex.RateLimiting;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>Endpoints for taking a sitting. A sitting is opened in one of two
/// ways: the <c>/s/{shortId}</c> share code, or the
/// <c>/{organisation}/{sitting}</c> friendly link. Once entered, the attempt is
/// spoken to with an attempt token, held in a header rather than the URL, since
/// URLs are shared, bookmarked and end up in logs.</summary>
[ApiController]
[AllowAnonymous]
[Route("assess")]
public class AssessSitController : ControllerBase
{
    /// <summary>The header that carries an exam attempt's token.</summary>
    private const string TokenHeader = "X-Attempt-Token";

    /// <summary>The header Safe Exam Browser sends with a keyed hash of the
    /// requested URL and its config.</summary>
    private const string SebHeader = "X-SafeExamBrowser-ConfigKeyHash";

    private readonly IAssessSitService _sit;
    private readonly IAssessContactService _contact;
    private readonly IAssessSebService _seb;
    private readonly string _apiBaseUrl;

    public AssessSitController(IAssessSitService sit, IAssessContactService contact, IAssessSebService seb, Microsoft.Extensions.Configuration.IConfiguration config)
    {
        _sit = sit;
        _contact = contact;
        _seb = seb;
        // Falls back to a fixed base when App:ApiBaseUrl is unset. The trailing slash is trimmed
        // because Request.Path always starts with one, and a doubled slash would change the URL
        // the Safe Exam Browser hash is checked against.
        _apiBaseUrl = (config["App:ApiBaseUrl"] ?? "https://api.renvovex.example").TrimEnd('/');
    }

    /// <summary>What the page shows before anyone has typed an access code,
    /// by share code or by friendly link, with the Safe Exam Browser details
    /// added.</summary>
    [HttpGet("sit/s/{shortId}")]
    public async Task<IActionResult> InfoShort(string shortId, CancellationToken cancellationToken)
    {
        var reference = new SitRef(null, null, shortId);
        // The same reference is rebuilt for the info call, so both calls name the sitting the same
        // way the URL did.
        var outcome = await _sit.InfoAsync(new SitRef(null, null, shortId), cancellationToken);
        // Runs only after info succeeded; a failed lookup is returned untouched, without the Safe
        // Exam Browser details.
        outcome = await WithSebAsync(reference, outcome, cancellationToken);
        return Respond(outcome);
    }

    [HttpGet("sit/{organisation}/{sitting}")]
    public async Task<IActionResult> Info(string organisation, string sitting, CancellationToken cancellationToken)
    {
        var reference = new SitRef(organisation, sitting, null);
        var outcome = await _sit.InfoAsync(new SitRef(organisation, sitting, null), cancellationToken);
        outcome = await WithSebAsync(reference, outcome, cancellationToken);
        return Respond(outcome);
    }

    /// <summary>The sitting's Safe Exam Browser config file, as a download.</summary>
    [HttpGet("sit/{organisation}/{sitting}/config.seb")]
    public Task<IActionResult> ConfigSeb(string organisation, string sitting, CancellationToken cancellationToken)
        => ConfigFileAsync(new SitRef(organisation, sitting, null), cancellationToken);

    [HttpGet("sit/s/{shortId}/config.seb")]
    public Task<IActionResult> ConfigSebShort(string shortId, CancellationToken cancellationToken)
        => ConfigFileAsync(new SitRef(null, null, shortId), cancellationToken);

    [HttpPost("sit/s/{shortId}/check")]
    [AssessSitEnterRateLimit]
    public async Task<IActionResult> CheckShort(string shortId, [FromBody] SitCheckRequest request, CancellationToken cancellationToken)
    {
        var outcome = await _sit.CheckAsync(new SitRef(null, null, shortId), request, Ip, cancellationToken);
        return Respond(outcome);
    }

    [HttpPost("sit/{organisation}/{sitting}/check")]
    [AssessSitEnterRateLimit]
    public async Task<IActionResult> Check(string organisation, string sitting, [FromBody] SitCheckRequest request, CancellationToken cancellationToken)
    {
        var outcome = await _sit.CheckAsync(new SitRef(organisation, sitting, null), request, Ip, cancellationToken);
        return Respond(outcome);
    }

    /// <summary>
    /// Entry is both rate limited and gated on Safe Exam Browser, unlike check, which only rate
    /// limits, so an access code can be checked from any browser.
    /// </summary>
    [HttpPost("sit/s/{shortId}/enter")]
    [AssessSitEnterRateLimit]
    [VerifySafeExamBrowser]
    public async Task<IActionResult> EnterShort(string shortId, [FromBody] SitEnterRequest request, CancellationToken cancellationToken)
    {
        var outcome = await _sit.EnterAsync(new SitRef(null, null, shortId), request, Ip, cancellationToken);
        return Respond(outcome);
    }

    [HttpPost("sit/{organisation}/{sitting}/enter")]
    [AssessSitEnterRateLimit]
    [VerifySafeExamBrowser]
    public async Task<IActionResult> Enter(string organisation, string sitting, [FromBody] SitEnterRequest request, CancellationToken cancellationToken)
    {
        var outcome = await _sit.EnterAsync(new SitRef(organisation, sitting, null), request, Ip, cancellationToken);
        return Respond(outcome);
    }

    /// <summary>
    /// Contact needs a Turnstile pass as well as its own rate limit, since it is open to anyone
    /// with the link.
    /// </summary>
    [HttpPost("sit/s/{shortId}/contact")]
    [AssessCandidateContactRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> ContactShort(string shortId, [FromBody] SitContactRequest request, CancellationToken cancellationToken)
    {
        var outcome = await _contact.SendAsync(new SitRef(null, null, shortId), request, cancellationToken);
        return Respond(outcome);
    }

    [HttpPost("sit/{organisation}/{sitting}/contact")]
    [AssessCandidateContactRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> Contact(string organisation, string sitting, [FromBody] SitContactRequest request, CancellationToken cancellationToken)
    {
        var outcome = await _contact.SendAsync(new SitRef(organisation, sitting, null), request, cancellationToken);
        return Respond(outcome);
    }

    /// <summary>The candidate's own result slip, as a PDF download. The token
    /// proves this is their own attempt.</summary>
    [HttpGet("attempt/result.pdf")]
    public async Task<IActionResult> ResultPdf(CancellationToken cancellationToken)
    {
        var outcome = await _sit.ResultPdfAsync(Token, cancellationToken);
        // Failure keeps the JSON error shape; only success is sent as a file.
        if (!outcome.Ok)
        {
            return StatusCode(outcome.Status, new { errors = outcome.Errors });
        }

        // On success Data is expected to hold the PDF bytes, so the null-forgiving operator is
        // used.
        return File(outcome.Data!, "application/pdf", "my-result.pdf");
    }

    [HttpGet("attempt")]
    [VerifySafeExamBrowser]
    public async Task<IActionResult> State([FromQuery] string tab, CancellationToken cancellationToken)
    {
        // A missing tab query value is sent on as an empty string rather than null.
        var outcome = await _sit.StateAsync(Token, tab ?? string.Empty, cancellationToken);
        return Respond(outcome);
    }

    [HttpPut("attempt/answers")]
    [VerifySafeExamBrowser]
    public async Task<IActionResult> Save([FromBody] SitSaveAnswersRequest request, CancellationToken cancellationToken)
    {
        var outcome = await _sit.SaveAsync(Token, request, cancellationToken);
        return Respond(outcome);
    }

    [HttpPost("attempt/events")]
    [VerifySafeExamBrowser]
    public async Task<IActionResult> Event([FromBody] SitEventRequest request, CancellationToken cancellationToken)
    {
        var outcome = await _sit.EventAsync(Token, request, cancellationToken);
        return Respond(outcome);
    }

    /// <summary>A file answer to a question. Requests over 6MB are refused
    /// before they reach the service.</summary>
    [HttpPost("attempt/upload")]
    [RequestSizeLimit(6 * 1024 * 1024)]
    [VerifySafeExamBrowser]
    public async Task<IActionResult> Upload([FromForm] Guid questionId, [FromForm] string tab, IFormFile file, CancellationToken cancellationToken)
    {
        // A missing or empty file is refused here, so the service never receives a zero-length
        // stream.
        if (file == null || file.Length == 0)
        {
            return BadRequest(new { errors = new[] { "Choose a file." } });
        }

        // The stream is disposed when the method ends, after the service has finished reading it.
        await using var stream = file.OpenReadStream();
        var outcome = await _sit.UploadFileAsync(Token, tab ?? string.Empty, questionId, stream, file.FileName, file.ContentType, file.Length, cancellationToken);
        return Respond(outcome);
    }

    /// <summary>The candidate's own certificate, as a PDF download. The token
    /// proves this is their own attempt.</summary>
    [HttpGet("attempt/certificate.pdf")]
    public async Task<IActionResult> Certificate(CancellationToken cancellationToken)
    {
        var outcome = await _sit.CertificatePdfAsync(Token, cancellationToken);
        if (!outcome.Ok)
        {
            return StatusCode(outcome.Status, new { errors = outcome.Errors });
        }

        return File(outcome.Data!, "application/pdf", "my-certificate.pdf");
    }

    [HttpPost("attempt/submit")]
    [VerifySafeExamBrowser]
    public async Task<IActionResult> Submit([FromBody] SitSubmitRequest? request, CancellationToken cancellationToken)
    {
        var outcome = await _sit.SubmitAsync(Token, request, cancellationToken);
        return Respond(outcome);
    }

    /// <summary>
    /// A missing header becomes an empty string, not null, so the service always gets a string and
    /// decides itself that an empty token is no attempt.
    /// </summary>
    private string Token => Request.Headers[TokenHeader].FirstOrDefault() ?? string.Empty;

    /// <summary>
    /// Null when the connection has no remote address; passed through so the service can limit or
    /// record entry by address when there is one.
    /// </summary>
    private string? Ip => HttpContext.Connection.RemoteIpAddress?.ToString();

    /// <summary>
    /// Every failure is sent as its own status with an errors list, so clients read one shape of
    /// error from every endpoint here.
    /// </summary>
    private IActionResult Respond<T>(SitOutcome<T> outcome)
        => outcome.Ok
            ? Ok(outcome.Data)
            : StatusCode(outcome.Status, new { errors = outcome.Errors });

    /// <summary>Adds the Safe Exam Browser requirement, whether the request
    /// arrived correctly keyed, and the launch and download links to the info a
    /// page is about to render with. Done here because the URL to check only
    /// exists at the HTTP layer: it is rebuilt from the API base URL, the path
    /// and the query as they arrived.</summary>
    private async Task<SitOutcome<SitInfoDto>> WithSebAsync(SitRef reference, SitOutcome<SitInfoDto> outcome, CancellationToken cancellationToken)
    {
        if (!outcome.Ok || outcome.Data == null)
        {
            return outcome;
        }

        // Must match, character for character, the URL the browser hashed: base, path and query as
        // they arrived. Any change to how this string is built makes keyed requests fail to
        // verify.
        var requestUrl = _apiBaseUrl + Request.Path + Request.QueryString;
        // Absent when the page was not opened in Safe Exam Browser; a null hash is passed on for
        // the service to judge.
        var keyHash = Request.Headers[SebHeader].FirstOrDefault();
        var decision = await _seb.ByRouteAsync(reference, requestUrl, keyHash, cancellationToken);
        // A null decision leaves the info exactly as the service returned it, with none of the
        // Safe Exam Browser fields set here.
        if (decision != null)
        {
            outcome.Data.RequireSafeExamBrowser = decision.Value.Required;
            outcome.Data.InSafeExamBrowser = decision.Value.Verified;
            outcome.Data.SebLaunchUrl = decision.Value.LaunchUrl;
            outcome.Data.SebDownloadUrl = decision.Value.DownloadUrl;
        }

        return outcome;
    }

    /// <summary>Hands back the .seb file for a sitting by the reference the URL
    /// used, or a 404.</summary>
    private async Task<IActionResult> ConfigFileAsync(SitRef reference, CancellationToken cancellationToken)
    {
        var file = await _seb.FileAsync(reference, cancellationToken);
        if (file == null)
        {
            // A missing file reads the same as a sitting that is not available, so the response
            // does not reveal which sittings exist.
            return StatusCode(404, new { errors = new[] { "This sitting is not available. Check the address, or ask the person who shared it." } });
        }

        var (bytes, filename) = file.Value;
        return File(bytes, "application/seb", filename);
    }
}
