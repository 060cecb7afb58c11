/*
 * Manages each school's Hubtel payment account across its lifecycle: a school submits three
 * documents and team contacts, a reviewer verifies or rejects the submission, and a verified
 * account can later be reset. Status moves between Pending, Verified and Rejected; submission is
 * only accepted when no record exists or the record is Rejected. Verify, reject and reset save the
 * record first and then call a notification helper, which logs send failures instead of throwing,
 * so the saved state stands even if email or SMS fails. Documents live in the file proxy, and the
 * record keeps only each file's URL, content type and name, which LoadDocumentAsync reads back by
 * a document-type key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Payments;

public class HubtelAccountService : IHubtelAccountService
{
    /// <summary>
    /// Upper bound in bytes for each uploaded document, 10 × 1024 × 1024 = 10,485,760; a file of
    /// exactly that size still passes IsValidDocument.
    /// </summary>
    private const long MaxDocumentSizeBytes = 10 * 1024 * 1024;

    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly IHubtelSecretProtector _secretProtector;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly ILogger<HubtelAccountService> _logger;

    public HubtelAccountService(IApplicationDbContext db, IFileProxyService files, IHubtelSecretProtector secretProtector, IEmailSender email, IPlatformSmsService sms, ILogger<HubtelAccountService> logger)
    {
        _db = db;
        _files = files;
        _secretProtector = secretProtector;
        _email = email;
        _sms = sms;
        _logger = logger;
    }

    public async Task<HubtelAccountDto?> GetForSchoolAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // AsNoTracking suits this read-only lookup; School is included so Map can fill SchoolName
        // from the navigation.
        var account = await _db.SchoolHubtelAccounts.AsNoTracking()
            .Include(a => a.School)
            .FirstOrDefaultAsync(a => a.SchoolId == schoolId, cancellationToken);

        return account is null ? null : Map(account);
    }

    public async Task<Result<HubtelAccountDto>> SubmitAsync(Guid schoolId, SubmitHubtelAccountRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // Loaded with tracking, since on resubmission this same entity is edited in place and
        // saved below.
        var existing = await _db.SchoolHubtelAccounts.FirstOrDefaultAsync(a => a.SchoolId == schoolId, cancellationToken);
        // Only a Rejected record may be resubmitted; a Pending or Verified one blocks a new
        // submission, with the message chosen by which of the two it is.
        if (existing is not null && existing.Status != HubtelAccountStatus.Rejected)
        {
            return Result<HubtelAccountDto>.Failure(existing.Status == HubtelAccountStatus.Verified
                ? "This school's Hubtel account is already verified."
                : "This school already has a Hubtel account submission awaiting review.");
        }

        // All three documents are checked before anything is uploaded, so an invalid file in any
        // slot fails the request with no file stored.
        if (!IsValidDocument(request.SchoolCertificate) || !IsValidDocument(request.GraCertificate) || !IsValidDocument(request.Logo))
        {
            return Result<HubtelAccountDto>.Failure("Each document must be a non-empty file under 10 MB.");
        }

        if (string.IsNullOrWhiteSpace(request.HubtelTeamEmail) || string.IsNullOrWhiteSpace(request.HubtelTeamPhone))
        {
            return Result<HubtelAccountDto>.Failure("Enter the email and phone number to add to your Hubtel account's team.");
        }

        // Uploads happen before the database save and in this fixed order; each returned URL is
        // what LoadDocumentAsync and ResetVerificationAsync later use to reach the file.
        var schoolCertUrl = await _files.UploadAsync(schoolId, request.SchoolCertificate.OpenReadStream(), "hubtel-school-cert", request.SchoolCertificate.FileName, request.SchoolCertificate.ContentType, cancellationToken: cancellationToken);
        var graCertUrl = await _files.UploadAsync(schoolId, request.GraCertificate.OpenReadStream(), "hubtel-gra-cert", request.GraCertificate.FileName, request.GraCertificate.ContentType, cancellationToken: cancellationToken);
        var logoUrl = await _files.UploadAsync(schoolId, request.Logo.OpenReadStream(), "hubtel-logo", request.Logo.FileName, request.Logo.ContentType, cancellationToken: cancellationToken);

        SchoolHubtelAccount account;
        // A resubmission reuses the Rejected record: it goes back to Pending and loses the earlier
        // rejection reason and reviewer stamp, while its document and contact fields are
        // overwritten in the block further down.
        if (existing is not null)
        {
            account = existing;
            account.Status = HubtelAccountStatus.Pending;
            account.RejectedReason = null;
            account.ReviewedAt = null;
            account.ReviewedByActor = null;
        }
        else
        {
            // A first submission creates the record with documents and trimmed team contacts set
            // at once; Status is not assigned here, so it keeps whatever default the entity gives
            // it.
            account = new SchoolHubtelAccount
            {
                SchoolId = schoolId,
                SchoolCertificateFileUrl = schoolCertUrl,
                SchoolCertificateContentType = request.SchoolCertificate.ContentType,
                SchoolCertificateFileName = request.SchoolCertificate.FileName,
                GraCertificateFileUrl = graCertUrl,
                GraCertificateContentType = request.GraCertificate.ContentType,
                GraCertificateFileName = request.GraCertificate.FileName,
                LogoFileUrl = logoUrl,
                LogoContentType = request.Logo.ContentType,
                LogoFileName = request.Logo.FileName,
                HubtelTeamEmail = request.HubtelTeamEmail.Trim(),
                HubtelTeamPhone = request.HubtelTeamPhone.Trim(),
                SubmittedByActor = actor,
            };
            _db.SchoolHubtelAccounts.Add(account);
        }

        // Same field writes as in the initializer above, applied to the reused record so both
        // paths end with identical document and contact values.
        if (existing is not null)
        {
            account.SchoolCertificateFileUrl = schoolCertUrl;
            account.SchoolCertificateContentType = request.SchoolCertificate.ContentType;
            account.SchoolCertificateFileName = request.SchoolCertificate.FileName;
            account.GraCertificateFileUrl = graCertUrl;
            account.GraCertificateContentType = request.GraCertificate.ContentType;
            account.GraCertificateFileName = request.GraCertificate.FileName;
            account.LogoFileUrl = logoUrl;
            account.LogoContentType = request.Logo.ContentType;
            account.LogoFileName = request.Logo.FileName;
            account.HubtelTeamEmail = request.HubtelTeamEmail.Trim();
            account.HubtelTeamPhone = request.HubtelTeamPhone.Trim();
            account.SubmittedByActor = actor;
        }

        // The submission time is stamped on both paths, and GetAllAsync sorts by this value,
        // newest first.
        account.SubmittedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        // The account entity was never loaded with its School, so the name is queried separately
        // and passed to Map, where it takes priority over the navigation.
        var schoolName = await _db.Schools.Where(s => s.Id == schoolId).Select(s => s.Name).FirstOrDefaultAsync(cancellationToken);
        return Result<HubtelAccountDto>.Success(Map(account, schoolName));
    }

    /// <summary>
    /// Changes which payment provider a school uses; the school must already have online fee
    /// collection on, and the extra checks run only when switching to Hubtel.
    /// </summary>
    public async Task<Result> SwitchProviderAsync(Guid schoolId, PaymentProvider provider, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result.Failure("School not found.");
        }

        if (!school.CollectFees)
        {
            return Result.Failure("Turn on online fee collection first, under School Settings.");
        }

        if (provider == PaymentProvider.Hubtel)
        {
            var account = await _db.SchoolHubtelAccounts.FirstOrDefaultAsync(a => a.SchoolId == schoolId, cancellationToken);
            // The null-conditional covers both a school with no Hubtel record (null is not
            // Verified) and one whose record is Pending or Rejected.
            if (account?.Status != HubtelAccountStatus.Verified)
            {
                return Result.Failure("This school's Hubtel Consolidated Payment account isn't verified yet.");
            }

            // Any HubtelCommission invoice for this school with no PaidAt blocks the switch to
            // Hubtel; switching to any other provider skips this check.
            var hasUnpaidCommission = await _db.Invoices.AnyAsync(
                i => i.SchoolId == schoolId && i.Type == InvoiceType.HubtelCommission && i.PaidAt == null,
                cancellationToken);

            if (hasUnpaidCommission)
            {
                return Result.Failure("This school has an unpaid Hubtel platform commission invoice - pay it before switching back to Consolidated Payment.");
            }
        }

        // Reached for a non-Hubtel provider once CollectFees is on, or for Hubtel once both checks
        // above pass.
        school.PaymentProvider = provider;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// School-scoped route to a document: finds the account by school id, returning null when none
    /// exists, then shares LoadDocumentAsync with the id-based DownloadDocumentAsync.
    /// </summary>
    public async Task<HubtelAccountDocumentDto?> DownloadDocumentForSchoolAsync(Guid schoolId, string docType, CancellationToken cancellationToken = default)
    {
        var account = await _db.SchoolHubtelAccounts.FirstOrDefaultAsync(a => a.SchoolId == schoolId, cancellationToken);
        return account is null ? null : await LoadDocumentAsync(account, docType, cancellationToken);
    }

    public async Task<PagedResult<HubtelAccountDto>> GetAllAsync(HubtelAccountStatus? status, int page, int pageSize, CancellationToken cancellationToken = default)
    {
        // Normalizes paging input: page 0 or below becomes 1, and pageSize is held to 1..100, so
        // 500 becomes 100 and 0 becomes 1.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.SchoolHubtelAccounts.Include(a => a.School).AsQueryable();
        if (status.HasValue)
        {
            query = query.Where(a => a.Status == status.Value);
        }

        // The total is counted on the filtered query before paging, so TotalCount reflects every
        // matching record and not just this page.
        var totalCount = await query.CountAsync(cancellationToken);
        // Page 3 with pageSize 20 skips 40 records and takes the next 20, ordered by newest
        // SubmittedAt.
        var items = await query
            .OrderByDescending(a => a.SubmittedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return new PagedResult<HubtelAccountDto>
        {
            Items = items.Select(a => Map(a)).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount,
        };
    }

    public async Task<HubtelAccountDto?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var account = await _db.SchoolHubtelAccounts.AsNoTracking()
            .Include(a => a.School)
            .FirstOrDefaultAsync(a => a.Id == id, cancellationToken);

        return account is null ? null : Map(account);
    }

    /// <summary>
    /// Marks an account Verified and stores its Hubtel credentials; the API secret is passed
    /// through the secret protector, and only the protected value is saved.
    /// </summary>
    public async Task<Result<HubtelAccountDto>> VerifyAsync(Guid id, VerifyHubtelAccountRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // School is included because NotifyApprovedAsync needs the school's name and contact
        // details.
        var account = await _db.SchoolHubtelAccounts.Include(a => a.School).FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        if (account is null)
        {
            return Result<HubtelAccountDto>.Failure("Hubtel account not found.");
        }

        account.Status = HubtelAccountStatus.Verified;
        account.ApiKey = request.ApiKey.Trim();
        account.MerchantAccount = request.MerchantAccount.Trim();
        // The disbursement account number is optional at verification and may stay null;
        // UpdateDisbursementAccountAsync can set it later.
        account.DisbursementAccountNumber = request.DisbursementAccountNumber?.Trim();
        account.EncryptedApiSecret = _secretProtector.Protect(request.ApiSecret.Trim());
        account.RejectedReason = null;
        account.ReviewedAt = DateTimeOffset.UtcNow;
        account.ReviewedByActor = actor;
        await _db.SaveChangesAsync(cancellationToken);

        // Runs after the save, so the account is Verified even if notification fails;
        // NotifyApprovedAsync logs such failures and does not rethrow.
        await NotifyApprovedAsync(account, cancellationToken);
        return Result<HubtelAccountDto>.Success(Map(account));
    }

    /// <summary>
    /// Sets or replaces the disbursement account on a Verified account only, and re-stamps
    /// ReviewedAt and ReviewedByActor as if it were a fresh review.
    /// </summary>
    public async Task<Result<HubtelAccountDto>> UpdateDisbursementAccountAsync(Guid id, UpdateDisbursementAccountRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var account = await _db.SchoolHubtelAccounts.Include(a => a.School).FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        if (account is null)
        {
            return Result<HubtelAccountDto>.Failure("Hubtel account not found.");
        }

        if (account.Status != HubtelAccountStatus.Verified)
        {
            return Result<HubtelAccountDto>.Failure("This school's Hubtel Consolidated Payment account isn't verified yet.");
        }

        if (string.IsNullOrWhiteSpace(request.DisbursementAccountNumber))
        {
            return Result<HubtelAccountDto>.Failure("Enter the Disbursement Account number.");
        }

        account.DisbursementAccountNumber = request.DisbursementAccountNumber.Trim();
        account.ReviewedAt = DateTimeOffset.UtcNow;
        account.ReviewedByActor = actor;
        await _db.SaveChangesAsync(cancellationToken);

        return Result<HubtelAccountDto>.Success(Map(account));
    }

    public async Task<Result<HubtelAccountDto>> RejectAsync(Guid id, string reason, string actor, CancellationToken cancellationToken = default)
    {
        // The reason is checked before the lookup, so a blank reason fails with no database
        // access.
        if (string.IsNullOrWhiteSpace(reason))
        {
            return Result<HubtelAccountDto>.Failure("Enter a reason for rejecting this submission.");
        }

        var account = await _db.SchoolHubtelAccounts.Include(a => a.School).FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        if (account is null)
        {
            return Result<HubtelAccountDto>.Failure("Hubtel account not found.");
        }

        // A Verified account cannot be rejected here; it must go through ResetVerificationAsync,
        // which also clears credentials and the provider setting.
        if (account.Status == HubtelAccountStatus.Verified)
        {
            return Result<HubtelAccountDto>.Failure("This account is already verified. Use Reset Verification instead.");
        }

        // Rejecting a Pending or already-Rejected record is allowed; Rejected status is what lets
        // SubmitAsync accept a new submission for this school.
        account.Status = HubtelAccountStatus.Rejected;
        account.RejectedReason = reason;
        account.ReviewedAt = DateTimeOffset.UtcNow;
        account.ReviewedByActor = actor;
        await _db.SaveChangesAsync(cancellationToken);

        await NotifyRejectedAsync(account, reason, cancellationToken);
        return Result<HubtelAccountDto>.Success(Map(account));
    }

    /// <summary>
    /// Reverses a verification: deletes the stored documents, clears every credential, moves the
    /// school to Paystack and turns off automatic payroll disbursement, leaving the record Rejected
    /// so the school can submit again.
    /// </summary>
    public async Task<Result<HubtelAccountDto>> ResetVerificationAsync(Guid id, string reason, string actor, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(reason))
        {
            return Result<HubtelAccountDto>.Failure("Enter a reason for resetting this account's verification.");
        }

        var account = await _db.SchoolHubtelAccounts.Include(a => a.School).FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        if (account is null)
        {
            return Result<HubtelAccountDto>.Failure("Hubtel account not found.");
        }

        if (account.Status != HubtelAccountStatus.Verified)
        {
            return Result<HubtelAccountDto>.Failure("Only a verified account's verification can be reset.");
        }

        // The files are deleted before the database save; the record's URL fields are left as they
        // are and are replaced on the next submission.
        await _files.DeleteAsync(account.SchoolCertificateFileUrl, cancellationToken);
        await _files.DeleteAsync(account.GraCertificateFileUrl, cancellationToken);
        await _files.DeleteAsync(account.LogoFileUrl, cancellationToken);

        account.Status = HubtelAccountStatus.Rejected;
        account.RejectedReason = reason;
        account.ReviewedAt = DateTimeOffset.UtcNow;
        account.ReviewedByActor = actor;
        // With the credentials cleared, Map would hide MerchantAccount and
        // DisbursementAccountNumber anyway, because the status is no longer Verified.
        account.ApiKey = null;
        account.EncryptedApiSecret = null;
        account.MerchantAccount = null;
        account.DisbursementAccountNumber = null;
        // Moves the school off Hubtel at once, using the School loaded by the Include above;
        // without it the school could keep Hubtel as its provider while its credentials are gone.
        account.School.PaymentProvider = PaymentProvider.Paystack;

        // Automatic disbursement is switched off only if a settings row exists and it is currently
        // enabled, so UpdatedAt is not touched when nothing changes.
        var monthlyAutoDisburseSettings = await _db.PayrollScheduleSettings.FirstOrDefaultAsync(s => s.SchoolId == account.SchoolId, cancellationToken);
        if (monthlyAutoDisburseSettings is not null && monthlyAutoDisburseSettings.AutoDisburseEnabled)
        {
            monthlyAutoDisburseSettings.AutoDisburseEnabled = false;
            monthlyAutoDisburseSettings.UpdatedAt = DateTimeOffset.UtcNow;
        }

        // A single save commits the account reset, the provider change and the payroll-setting
        // change together.
        await _db.SaveChangesAsync(cancellationToken);

        // The school receives the same rejection notice as a normal rejection, carrying the reset
        // reason.
        await NotifyRejectedAsync(account, reason, cancellationToken);
        return Result<HubtelAccountDto>.Success(Map(account));
    }

    /// <summary>
    /// Emails and texts the school about approval; any exception from either send is caught and
    /// logged, so callers never see a notification failure.
    /// </summary>
    private async Task NotifyApprovedAsync(SchoolHubtelAccount account, CancellationToken cancellationToken)
    {
        try
        {
            var school = account.School;
            // The null-coalescing fallback only applies when NotificationEmail is null; an empty
            // or blank value is not replaced, and the whitespace check below then skips sending.
            var email = school.NotificationEmail ?? school.Email;
            var phone = school.NotificationPhone ?? school.Phone;

            if (!string.IsNullOrWhiteSpace(email))
            {
                // The approval email includes the team email the school submitted, taken from the
                // account record.
                var html = SchoolEmails.HubtelAccountApprovedHtml(school.Name, account.HubtelTeamEmail);
                await _email.SendAsync(email, null, $"Consolidated Payment approved for {school.Name}", html, cancellationToken);
            }

            if (!string.IsNullOrWhiteSpace(phone))
            {
                var sms = $"Renvovex: {school.Name}'s Consolidated Payment has been approved! Check your email for how to log in and get started.";
                // The SMS goes only to the single resolved phone number, and the call is scoped to
                // this school's id.
                await _sms.SendAsync(school.Id, new List<string> { phone }, sms, "Consolidated Payment Approved", cancellationToken);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed sending Consolidated Payment approval notification for school {SchoolId}", account.SchoolId);
        }
    }

    /// <summary>
    /// Same fallback and error handling as NotifyApprovedAsync, but the email and the SMS both
    /// carry the reviewer's reason text.
    /// </summary>
    private async Task NotifyRejectedAsync(SchoolHubtelAccount account, string reason, CancellationToken cancellationToken)
    {
        try
        {
            var school = account.School;
            var email = school.NotificationEmail ?? school.Email;
            var phone = school.NotificationPhone ?? school.Phone;

            if (!string.IsNullOrWhiteSpace(email))
            {
                var html = SchoolEmails.HubtelAccountRejectedHtml(school.Name, reason);
                await _email.SendAsync(email, null, $"Consolidated Payment application rejected for {school.Name}", html, cancellationToken);
            }

            if (!string.IsNullOrWhiteSpace(phone))
            {
                var sms = $"Renvovex: {school.Name}'s Consolidated Payment application was rejected. Reason: {reason}";
                await _sms.SendAsync(school.Id, new List<string> { phone }, sms, "Consolidated Payment Rejected", cancellationToken);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed sending Consolidated Payment rejection notification for school {SchoolId}", account.SchoolId);
        }
    }

    /// <summary>
    /// Reviewer-side route to a document by account id; it returns null when the account does not
    /// exist.
    /// </summary>
    public async Task<HubtelAccountDocumentDto?> DownloadDocumentAsync(Guid id, string docType, CancellationToken cancellationToken = default)
    {
        var account = await _db.SchoolHubtelAccounts.FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        return account is null ? null : await LoadDocumentAsync(account, docType, cancellationToken);
    }

    private async Task<HubtelAccountDocumentDto?> LoadDocumentAsync(SchoolHubtelAccount account, string docType, CancellationToken cancellationToken)
    {
        // Only the keys "school-certificate", "gra-certificate" and "logo" match; any other key
        // gives a null URL, so the method returns null without calling the file service.
        var (url, contentType, fileName) = docType switch
        {
            "school-certificate" => (account.SchoolCertificateFileUrl, account.SchoolCertificateContentType, account.SchoolCertificateFileName),
            "gra-certificate" => (account.GraCertificateFileUrl, account.GraCertificateContentType, account.GraCertificateFileName),
            "logo" => (account.LogoFileUrl, account.LogoContentType, account.LogoFileName),
            _ => ((string?)null, (string?)null, (string?)null),
        };

        if (url is null)
        {
            return null;
        }

        // A null result from the file service also gives a null DTO, so callers get the same
        // not-found result as for an unknown key.
        var bytes = await _files.DownloadAsync(url, cancellationToken);
        return bytes is null ? null : new HubtelAccountDocumentDto
        {
            Bytes = bytes,
            ContentType = contentType,
            FileName = fileName,
        };
    }

    /// <summary>
    /// Rejects empty files and anything over MaxDocumentSizeBytes.
    /// </summary>
    private static bool IsValidDocument(Microsoft.AspNetCore.Http.IFormFile file) => file.Length > 0 && file.Length <= MaxDocumentSizeBytes;

    /// <summary>
    /// Builds the outward view of an account; ApiKey and EncryptedApiSecret are never copied, and
    /// MerchantAccount and DisbursementAccountNumber appear only while the status is Verified.
    /// </summary>
    private static HubtelAccountDto Map(SchoolHubtelAccount a, string? schoolName = null) => new()
    {
        Id = a.Id,
        SchoolId = a.SchoolId,
        SchoolName = schoolName ?? a.School?.Name ?? string.Empty,
        Status = a.Status,
        MerchantAccount = a.Status == HubtelAccountStatus.Verified ? a.MerchantAccount : null,
        DisbursementAccountNumber = a.Status == HubtelAccountStatus.Verified ? a.DisbursementAccountNumber : null,
        HubtelTeamEmail = a.HubtelTeamEmail,
        HubtelTeamPhone = a.HubtelTeamPhone,
        SubmittedByActor = a.SubmittedByActor,
        SubmittedAt = a.SubmittedAt,
        RejectedReason = a.RejectedReason,
        ReviewedAt = a.ReviewedAt,
        ReviewedByActor = a.ReviewedByActor,
    };
}
