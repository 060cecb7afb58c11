using System.Text.Json;
using RalleTo.Application.AI;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

/// <summary>
/// The anonymous, logged-out demo: a visitor pastes some notes or a topic on the
/// marketing site and gets real questions, with no account. The demo exists so a
/// stranger sees the product work before they sign up, and it must stay an honest
/// acquisition tool rather than a door to our AI bill.
///
/// It is deliberately THIN. It borrows AiCompletionService's streaming entry point and
/// the prompt and question-validation machinery the signed-in paths use. What it does
/// NOT borrow is any dependency that could reach into a tenant: no tenant repository,
/// no persistence, no authenticated user. On a failed generation it falls back to a
/// hand-authored SAMPLE so a visitor always gets a usable questionnaire rather than an
/// error.
///
/// Abuse control is layered:
///   1. A runtime kill switch, AssessDemoEnabled, read from PlatformConfig.
///   2. A per-IP daily cap and a global daily cap, read from PlatformConfig with safe
///      fallbacks, counted by IAssessDemoThrottle.
///   3. The AI budget chain on AiCompletionService.StreamAsync, which a demo call
///      cannot bypass.
///
/// Every call this makes logs under its own AiFeature, "assess-demo", so a stranger
/// on the open internet never spends the signed-in import's allowance.
/// </summary>
public class AssessDemoService : IAssessDemoService
{
    /// <summary>
    /// The AiFeature key. Deliberately distinct from the signed-in import's: see the
    /// note on the class for why a demo must never draw on that budget.
    /// </summary>
    public const string Feature = "assess-demo";

    /// <summary>How many questions the demo asks for: enough to prove the
    /// visitor's own words come back as a usable quiz, a small number to read.</summary>
    public const int Count = 5;

    /// <summary>A capped answer: five questions are short, and a demo call must never
    /// be allowed to run long.</summary>
    private const int MaxTokens = 2500;

    private const int DefaultPerIpPerDay = 5;
    private const int DefaultGlobalPerDay = 1000;

    /// <summary>The most questions a demo result carries, whatever the provider sends.</summary>
    private const int MaxQuestions = 5;

    private readonly IAiCompletionService _ai;
    private readonly IAppInformationService _appInfo;
    private readonly IAssessDemoThrottle _throttle;

    public AssessDemoService(IAiCompletionService ai, IAppInformationService appInfo,
        IAssessDemoThrottle throttle)
    {
        _ai = ai;
        _appInfo = appInfo;
        _throttle = throttle;
    }

    /// <summary>
    /// A positive whole-number cap from PlatformConfig, or the fallback when the key
    /// is unset or unparseable: a platform owner who has not touched the keys must get
    /// the default caps, not an accidental cap of zero.
    /// </summary>
    private async Task<int> CapAsync(string key, int fallback, CancellationToken cancellationToken)
    {
        string raw = await _appInfo.GetStringAsync(key, cancellationToken);
        return int.TryParse(raw, out int cap) && cap > 0 ? cap : fallback;
    }

    public async Task<AssessDemoResultDto> GenerateAsync(AssessDemoRequest request, string? clientIp,
        CancellationToken cancellationToken = default)
    {
        bool survey = request.Kind == AssessKinds.Survey;

        // Kill switch: a runtime PlatformConfig key, so an outage is survivable without
        // a redeploy. Off or unset means the visitor gets the sample, not an error: the
        // demo is an acquisition tool, not an API.
        string enabled = await _appInfo.GetStringAsync("AssessDemoEnabled", cancellationToken);
        // Anything other than a parseable "true" (unset, "yes", "1") reads as off, so the switch
        // fails closed to the sample.
        if (!bool.TryParse(enabled, out bool isOn) || !isOn)
            return AssessDemoSamples.For(survey);

        int perIpCap = await CapAsync("AssessDemoPerIpPerDay", DefaultPerIpPerDay, cancellationToken);
        int globalCap = await CapAsync("AssessDemoGlobalPerDay", DefaultGlobalPerDay, cancellationToken);
        // Visitors with no address share the single "unknown" bucket, so together they get one
        // per-IP allowance.
        AssessDemoBudget budget = await _throttle.TryTakeAsync(
            string.IsNullOrWhiteSpace(clientIp) ? "unknown" : clientIp,
            perIpCap, globalCap);

        // Both refusals return a sample; only the notice differs between the per-IP and the global
        // cap.
        if (budget != AssessDemoBudget.Allowed)
            return AssessDemoSamples.For(survey,
                budget == AssessDemoBudget.IpLimited
                    ? "You have had a few goes today. Here is an example, and you can make your own in seconds when you sign up."
                    : "The free demo is busy right now. Here is an example, and you can make your own in seconds when you sign up.");

        (string systemPrompt, string userContent) = !string.IsNullOrWhiteSpace(request.Text)
            ? (AssessAiQuestionsService.ImportPrompt(survey), request.Text!.Trim())
            : (AssessAiQuestionsService.GeneratePrompt(survey), string.Join("\n",
                $"Topic: {request.Topic!.Trim()}",
                "Level or audience: not given",
                $"How many: {Count}"));

        // Empty keeps the provider's own default model.
        string? model = await _appInfo.GetStringAsync("AssessDemoAiModel", cancellationToken);
        var reader = new StreamedQuestionReader();
        var questions = new List<AssessQuestionDto>();
        Func<string, Task> onChunk = chunk =>
        {
            foreach (string json in reader.Feed(chunk))
            {
                // The reader may yield several objects per chunk; once MaxQuestions are kept, the
                // rest are skipped without being parsed.
                if (questions.Count >= MaxQuestions)
                    break;

                AssessAiQuestionsService.AiQuestion? parsed;
                try
                {
                    // A malformed object is dropped on its own, so one bad question never loses
                    // the ones already kept.
                    parsed = JsonSerializer.Deserialize<AssessAiQuestionsService.AiQuestion>(json, Json);
                }
                catch (JsonException)
                {
                    parsed = null;
                }

                // Each question is validated alone, at index 0 in a one-item list, so it cannot be
                // rejected against its siblings.
                if (parsed is not null &&
                    AssessQuestionRules.Validate(parsed.ToDto(), 0, [parsed.ToDto()], survey, out AssessQuestion? question) is null)
                    questions.Add(AssessQuestionDto.From(question));
            }
            return Task.CompletedTask;
        };

        // A failed generation falls back to the sample rather than surfacing a provider
        // error to someone who has never used the product.
        Result<string> result;
        try
        {
            // The throttle key uses the raw clientIp, so a missing address gives "assess-demo:"
            // with nothing after it, not the "unknown" bucket above.
            result = await _ai.StreamAsync(Feature, "AssessDemoEnabled",
                systemPrompt, userContent, "assess-demo:" + clientIp, MaxTokens,
                onChunk,
                cancellationToken,
                string.IsNullOrWhiteSpace(model) ? null : model);
        }
        catch
        {
            // Any exception, including cancellation, ends in the sample rather than propagating.
            return AssessDemoSamples.For(survey);
        }

        // Finish flushes a last object left in the reader's buffer; it is drained only on success,
        // and onChunk never sees it.
        if (result.Succeeded)
            foreach (string _ in reader.Finish()) { }

        // Partly parsed output still counts: one valid question is enough to skip the sample.
        if (questions.Count <= 0)
            return AssessDemoSamples.For(survey);

        // The provider is sometimes over-verbose and sends more questions than it was
        // asked for. The visitor sees at most MaxQuestions.
        return new AssessDemoResultDto
        {
            Questions = [.. questions.Take(MaxQuestions)],
            Kind = request.Kind,
            Sample = false
        };
    }

    /// <summary>
    /// Web defaults plus case-insensitive names, so camelCase or PascalCase property names from the
    /// provider both bind.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true
    };
}
