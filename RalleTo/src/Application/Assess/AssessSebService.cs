using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>Resolves the Safe Exam Browser config for a sitting, reached by its route or by an
/// attempt token. The output depends only on stored state, so the same URL always serves the
/// same config for a sitting.</summary>
public sealed class AssessSebService : IAssessSebService
{
	private readonly IApplicationDbContext db;
	private readonly string appBaseUrl;
	private readonly string apiBaseUrl;

	public AssessSebService(IApplicationDbContext db, IConfiguration config)
	{
		this.db = db;
		appBaseUrl = (config["App:AssessAppBaseUrl"] ?? "https://assess.example").TrimEnd('/');
		apiBaseUrl = (config["App:ApiBaseUrl"] ?? "https://api.example").TrimEnd('/');
	}

	public async Task<SebDecision?> ByRouteAsync(
		SitRef reference, string requestUrl, string? configKeyHash, CancellationToken cancellationToken = default)
	{
		// Null means no live sitting matched the reference; a soft-deleted sitting counts as not
		// found.
		var sitting = await Query(reference).FirstOrDefaultAsync(cancellationToken);
		return sitting is null ? null : Decide(sitting.Require, sitting.OrgSlug, sitting.Slug, requestUrl, configKeyHash);
	}

	public async Task<SebDecision?> ByTokenAsync(
		string? token, string requestUrl, string? configKeyHash, CancellationToken cancellationToken = default)
	{
		// A null, empty or blank token yields null without a database query, the same as a token
		// that matches nothing.
		if (string.IsNullOrWhiteSpace(token)) return null;

		// Tokens are looked up by hash after trimming, so surrounding whitespace in the token does
		// not change the match.
		var hash = SecureCodeGenerator.Hash(token.Trim());
		var attempt = await db.AssessAttempts.AsNoTracking()
			.Where(a => a.TokenHash == hash && !a.IsVoided)
			.Select(a => new Row(
				a.Sitting.RequireSafeExamBrowser, a.Sitting.Organization.Slug, a.Sitting.Slug))
			.FirstOrDefaultAsync(cancellationToken);

		return attempt is null ? null : Decide(attempt.Require, attempt.OrgSlug, attempt.Slug, requestUrl, configKeyHash);
	}

	public async Task<(byte[] Bytes, string FileName)?> FileAsync(
		SitRef reference, CancellationToken cancellationToken = default)
	{
		var sitting = await Query(reference).FirstOrDefaultAsync(cancellationToken);
		if (sitting is null) return null;

		// The file is built from the same start URL and app base that Decide feeds to ConfigKey,
		// so the hash the browser sends can match.
		var file = AssessSebConfig.BuildFile(StartUrl(sitting.OrgSlug, sitting.Slug), appBaseUrl);
		return (file, sitting.Slug + ".seb");
	}

	/// <summary>One predicate for every sitting-identified read, projected to the three columns the
	/// decision needs — the org is carried as its slug so a sitting reached by its ShortId
	/// answers at the same /{org}/{sitting} route as one reached by its slugs.</summary>
	private IQueryable<Row> Query(SitRef reference)
	{
		var query = db.AssessSittings.AsNoTracking().Where(s => s.DeletedAt == null);
		// A non-empty ShortId takes precedence and the slugs are then ignored; it is lowered
		// before comparison, so stored ShortIds must be lower-case to match.
		query = reference.ShortId is { Length: > 0 } shortId
			? query.Where(s => s.ShortId == shortId.ToLower())
			: query.Where(s => s.Organization.Slug == reference.OrganisationSlug && s.Slug == reference.SittingSlug);

		return query.Select(s => new Row(s.RequireSafeExamBrowser, s.Organization.Slug, s.Slug));
	}

	private SebDecision Decide(bool required, string orgSlug, string slug, string requestUrl, string? configKeyHash)
	{
		var startUrl = StartUrl(orgSlug, slug);
		var configUrl = $"{apiBaseUrl}/assess/sit/{orgSlug}/{slug}/config.seb";
		var launchUrl = configUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
			? "sebs://" + configUrl["https://".Length..]
			: "seb://" + configUrl["http://".Length..];

		// The config-key hash is only checked when the sitting requires SEB: never an extra way to
		// open the flag on a sitting that does not require it. The comparison ignores case.
		var sessionOnly = required && !string.IsNullOrWhiteSpace(configKeyHash)
			&& string.Equals(
				AssessSebConfig.RequestHash(requestUrl, AssessSebConfig.ConfigKey(startUrl, appBaseUrl)),
				configKeyHash.Trim(), StringComparison.OrdinalIgnoreCase);

		return new SebDecision(required, sessionOnly, startUrl, launchUrl, configUrl);
	}

	private string StartUrl(string orgSlug, string slug) => $"{appBaseUrl}/{orgSlug}/{slug}";

	/// <summary>Never leaves this service.</summary>
	private sealed record Row(bool Require, string OrgSlug, string Slug);
}
