/*
 * Plain data shapes for an organisation's assessment settings. There is one read model carrying
 * identity, branding, contact details, feature switches and the Default-prefixed settings. There
 * is one request carrying the editable subset of those settings, and one request carrying only a
 * new slug.
 */
namespace RalleTo.Application.Assess;

/// <summary>
/// Read model of the settings. Unset strings start empty, DefaultAccessMode starts as "SeatCodes",
/// and the timer, progress bar, question number and name collection flags start true.
/// </summary>
public class AssessOrgSettingsDto
{
	public string Name { get; init; } = string.Empty;
	public string Slug { get; init; } = string.Empty;
	public string BaseAddress { get; init; } = string.Empty;
	public string? LogoUrl { get; init; }
	public string? BannerUrl { get; init; }
	public bool BannerEnabled { get; init; }
	public string? BrandColor { get; init; }
	public bool LogoEnabled { get; init; }
	public bool CustomColourEnabled { get; init; }
	public bool SchoolLinked { get; init; }
	public string? ContactName { get; init; }
	public string? ContactEmail { get; init; }
	public string? ContactPhone { get; init; }
	public bool ConfirmationEmailsEnabled { get; init; }
	public bool FileUploadsEnabled { get; init; }
	public bool StrictExamEnabled { get; init; }
	public bool ResumeLaterEnabled { get; init; }
	public bool CertificatesEnabled { get; init; }
	public bool QuestionPoolsEnabled { get; init; }
	public bool PaymentsEnabled { get; init; }
	public bool PaymentTermsAccepted { get; init; }
	public string DefaultResultsVisibility { get; init; } = string.Empty;
	public string DefaultNavigationMode { get; init; } = string.Empty;
	public bool DefaultBlockCopyPaste { get; init; }
	public bool DefaultShuffleQuestions { get; init; }
	public bool DefaultShuffleOptions { get; init; }
	public bool DefaultRequireFullscreen { get; init; }
	public bool DefaultRequireSingleTab { get; init; }
	public bool DefaultRequireSafeExamBrowser { get; init; }
	public bool DefaultAllowContact { get; init; }
	public bool DefaultAllowResultPrint { get; init; }
	public int? DefaultMaxTabSwitches { get; init; }
	public bool DefaultShowTimer { get; init; } = true;
	public bool DefaultShowProgressBar { get; init; } = true;
	public bool DefaultShowQuestionNumbers { get; init; } = true;
	public bool DefaultCollectName { get; init; } = true;
	public bool DefaultNameRequired { get; init; } = true;
	public bool DefaultCollectEmail { get; init; }
	public bool DefaultEmailRequired { get; init; }
	public int? DefaultDurationMinutes { get; init; }
	public string DefaultAccessMode { get; init; } = "SeatCodes";
	/// <summary>
	/// Nullable, so an instance can carry no value here.
	/// </summary>
	public DateTimeOffset? SlugChangeableAt { get; init; }
}

/// <summary>
/// Editable subset only. It has no Slug, LogoUrl, BannerUrl, ContactEmail, SchoolLinked,
/// PaymentTermsAccepted or any Enabled switch, so none of those can be set through this shape.
/// </summary>
public class UpdateAssessOrgSettingsRequest
{
	public string Name { get; init; } = string.Empty;
	public string? ContactName { get; init; }
	public string? ContactPhone { get; init; }
	public string? BrandColor { get; init; }
	/// <summary>
	/// These initializers differ from the read model's: an instance built without setting them
	/// holds "ScoreOnly", "OnePage" and DefaultBlockCopyPaste true, where the read model holds
	/// empty strings and false.
	/// </summary>
	public string DefaultResultsVisibility { get; init; } = "ScoreOnly";
	public string DefaultNavigationMode { get; init; } = "OnePage";
	public bool DefaultBlockCopyPaste { get; init; } = true;
	public bool DefaultShuffleQuestions { get; init; }
	public bool DefaultShuffleOptions { get; init; }
	public bool DefaultRequireFullscreen { get; init; }
	public bool DefaultRequireSingleTab { get; init; }
	public bool DefaultRequireSafeExamBrowser { get; init; }
	public bool DefaultAllowContact { get; init; }
	public bool DefaultAllowResultPrint { get; init; }
	public int? DefaultMaxTabSwitches { get; init; }
	public bool DefaultShowTimer { get; init; } = true;
	public bool DefaultShowProgressBar { get; init; } = true;
	public bool DefaultShowQuestionNumbers { get; init; } = true;
	public bool DefaultCollectName { get; init; } = true;
	public bool DefaultNameRequired { get; init; } = true;
	public bool DefaultCollectEmail { get; init; }
	public bool DefaultEmailRequired { get; init; }
	public int? DefaultDurationMinutes { get; init; }
	public string DefaultAccessMode { get; init; } = "SeatCodes";
}

/// <summary>
/// Slug changes travel in their own request, apart from the general settings update, carrying
/// nothing but the new slug.
/// </summary>
public class ChangeAssessSlugRequest
{
	public string Slug { get; init; } = string.Empty;
}
