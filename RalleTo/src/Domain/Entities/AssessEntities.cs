/*
 * Data shapes for the assessment area. A sitting ties an organization to a paper and carries its
 * schedule, access, candidate capture, payment, results, environment and question-draw settings,
 * with its custom fields, candidates and attempts as child collections. Wallet entries, payout
 * accounts, withdrawals, step-up codes and testimonials sit alongside, each keyed by an
 * organization id. Every type inherits Id and creation time from BaseEntity. The types hold no
 * logic; only their property initializers act, and they set the defaults a new instance starts
 * with.
 */
using RalleTo.Application.Assess;
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// Each id here sits beside a nullable reference, such as OrganizationId with Organization and
/// PaperId with Paper. Code reading the reference must allow for null even when the id is set.
/// </summary>
public class AssessSitting : BaseEntity
{
    public Guid OrganizationId { get; set; }
    public AssessOrganization? Organization { get; set; }
    public Guid PaperId { get; set; }
    public AssessPaper? Paper { get; set; }

    public string Title { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string ShortId { get; set; } = string.Empty;
    public bool UseShortLink { get; set; }
    /// <summary>
    /// Status has no initializer, so a new sitting starts at the enum's zero value; the same holds
    /// for AccessMode, CodeStyle, PaymentMode and NavigationMode.
    /// </summary>
    public AssessSittingStatus Status { get; set; }
    public DateTimeOffset? DeletedAt { get; set; }

    /// <summary>
    /// OpensAt, ClosesAt and DurationMinutes are nullable, so an unset value stays distinct from a
    /// zero time or zero minutes.
    /// </summary>
    public DateTimeOffset? OpensAt { get; set; }
    public DateTimeOffset? ClosesAt { get; set; }
    public int? DurationMinutes { get; set; }

    // Access
    public AssessAccessMode AccessMode { get; set; }
    public Guid? SchoolClassId { get; set; }
    public string? SharedCode { get; set; }
    public AssessCodeStyle CodeStyle { get; set; }
    /// <summary>
    /// A new sitting starts with a code length of 4 and a guess limit of 10. These are plain ints
    /// with no range check here, so zero or negative values can be stored.
    /// </summary>
    public int CodeLength { get; set; } = 4;
    public int CodeGuessLimit { get; set; } = 10;

    // Candidate capture
    public bool CollectName { get; set; } = true;
    public bool NameRequired { get; set; } = true;
    public bool AllowResume { get; set; }
    public bool AutoSave { get; set; } = true;

    // Payment
    public AssessPaymentMode PaymentMode { get; set; }
    /// <summary>
    /// Held as a nullable long, so the price is a whole number and null stays distinct from a zero
    /// price.
    /// </summary>
    public long? PriceMinor { get; set; }
    public bool OrganisationPaysFee { get; set; }

    // Results
    public AssessResultsVisibility ResultsVisibility { get; set; } = AssessResultsVisibility.ScoreOnly;
    /// <summary>
    /// A new sitting shows marks by default, and ResultsVisibility above starts at ScoreOnly.
    /// </summary>
    public bool ShowMarks { get; set; } = true;
    public DateTimeOffset? ResultsReleaseAt { get; set; }
    public bool CollectEmail { get; set; }
    public bool EmailRequired { get; set; }
    public string? CompletionMessage { get; set; }
    public bool AllowContact { get; set; }
    public bool AllowResultPrint { get; set; }

    // Responses
    public int? MaxResponses { get; set; }
    public bool SendConfirmationEmail { get; set; }
    public bool CertificateEnabled { get; set; }
    public int? PassMarkPercent { get; set; }

    // Environment
    public bool BlockCopyPaste { get; set; } = true;
    public AssessNavigationMode NavigationMode { get; set; }
    public bool ShowQuestionNumbers { get; set; } = true;
    /// <summary>
    /// Copy-paste blocking, question numbers, the timer and the progress bar default to on. The
    /// fullscreen, single-tab and exam-browser requirements start off, because bool defaults to
    /// false.
    /// </summary>
    public bool RequireFullscreen { get; set; }
    public bool RequireSingleTab { get; set; }
    public bool RequireSafeExamBrowser { get; set; }
    public int? MaxTabSwitches { get; set; }
    public bool ShowTimer { get; set; } = true;
    public bool ShowProgressBar { get; set; } = true;

    // Question bank
    public bool ShuffleQuestions { get; set; }
    public bool ShuffleOptions { get; set; }
    /// <summary>
    /// Nullable, so an unset draw count is distinct from zero.
    /// </summary>
    public int? QuestionsPerCandidate { get; set; }
    public bool DrawPerCategory { get; set; }

    public Guid? CreatedByUserId { get; set; }

    /// <summary>
    /// The three collections start as empty lists rather than null on a new instance, so children
    /// can be added without creating the list first.
    /// </summary>
    public ICollection<AssessSittingField> Fields { get; set; } = new List<AssessSittingField>();
    public ICollection<AssessCandidate> Candidates { get; set; } = new List<AssessCandidate>();
    public ICollection<AssessAttempt> Attempts { get; set; } = new List<AssessAttempt>();
}

/// <summary>
/// A custom field shown for one sitting. SortOrder gives its position, and Options starts as an
/// empty array rather than null.
/// </summary>
public class AssessSittingField : BaseEntity
{
    public Guid SittingId { get; set; }
    public AssessSitting? Sitting { get; set; }

    public int SortOrder { get; set; }
    public string Label { get; set; } = string.Empty;
    public AssessFieldType Type { get; set; }
    public bool IsRequired { get; set; }
    public string[] Options { get; set; } = Array.Empty<string>();
    public string? HelpText { get; set; }

    // Number fields only; null = unbounded on that side.
    public decimal? MinNumber { get; set; }
    public decimal? MaxNumber { get; set; }
}

public class AssessTestimonial : BaseEntity
{
    /// <summary>
    /// OrganizationId, Name and Message are required, so the compiler rejects creating a
    /// testimonial whose initializer does not set them.
    /// </summary>
    public required Guid OrganizationId { get; set; }

    public Guid? AssessOrgUserId { get; set; }

    public required string Name { get; set; }
    public string? OrganisationName { get; set; }
    public required string Message { get; set; }
    public TestimonialStatus Status { get; set; }
}

public class AssessWalletEntry : BaseEntity
{
    public Guid OrganizationId { get; set; }
    public AssessWalletEntryKind Kind { get; set; }

    /// <summary>
    /// A long with no sign constraint, so the entity can hold both positive and negative amounts.
    /// </summary>
    public long AmountMinor { get; set; }

    public DateTimeOffset AvailableAt { get; set; }

    /// <summary>
    /// Both links are optional, so an entry can carry neither, either or both; nothing here
    /// enforces a choice.
    /// </summary>
    public Guid? PaymentId { get; set; }
    public Guid? WithdrawalId { get; set; }

    /// <summary>
    /// Starts as an empty string rather than null when not set.
    /// </summary>
    public string IdempotencyKey { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}

public class AssessPayoutAccount : BaseEntity
{
    public Guid OrganizationId { get; set; }
    public AssessPayoutAccountKind Kind { get; set; }

    public string BankCode { get; set; } = string.Empty;
    public string BankName { get; set; } = string.Empty;
    public string AccountNumber { get; set; } = string.Empty;
    public string AccountName { get; set; } = string.Empty;
    public DateTimeOffset? DestinationChangedAt { get; set; }
}

public class AssessStepUpCode : BaseEntity
{
    public Guid OrganizationId { get; set; }
    public Guid UserId { get; set; }
    public AssessStepUpAction Action { get; set; }
    /// <summary>
    /// Only hashes of the payload and the code are held; the entity has no field for the plain
    /// code.
    /// </summary>
    public string PayloadHash { get; set; } = string.Empty;
    public string CodeHash { get; set; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; set; }
    /// <summary>
    /// Starts at 0 on a new instance, and nothing here caps it.
    /// </summary>
    public int FailedAttempts { get; set; }
}

public class AssessWithdrawal : BaseEntity
{
    public Guid OrganizationId { get; set; }
    public long AmountMinor { get; set; }
    public AssessWithdrawalStatus Status { get; set; }

    public Guid? RequestedByUserId { get; set; }
    public string? RequestedByName { get; set; }

    public AssessPayoutAccountKind Kind { get; set; }

    /// <summary>
    /// The withdrawal has its own bank and account fields, matching those on the payout account, so
    /// a withdrawal row carries its destination without needing the account row.
    /// </summary>
    public string BankCode { get; set; } = string.Empty;
    public string BankName { get; set; } = string.Empty;
    public string AccountNumber { get; set; } = string.Empty;
    public string AccountName { get; set; } = string.Empty;

    public string? TransferReference { get; set; }
    public string? RecipientCode { get; set; }

    /// <summary>
    /// The review fields are nullable and stay null until set.
    /// </summary>
    public string? ReviewedBy { get; set; }
    public DateTimeOffset? ReviewedAt { get; set; }
    public string? Note { get; set; }
}
