/*
 * Runs a school's public admission form, finding the school by its slug: it serves the form's
 * details, starts a Paystack payment for the form fee, reports a payment's status, and accepts the
 * application itself. A payment row is stored as Pending before the gateway is called, and nothing
 * in this class moves it out of Pending; SubmitAsync only reads its Status. When the school
 * charges a fee, a submission needs a Success payment for that school that no earlier submission
 * has used. The payment is marked as used in the same SaveChangesAsync call that stores the
 * application. After that save, the school alert email, the applicant SMS and the activity log
 * entry follow.
 */
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Payments;

namespace RalleTo.Application.Admissions;

public class AdmissionService : IAdmissionService
{
    /// <summary>
    /// In development every applicant SMS goes to this fixed number instead of the parent's phone.
    /// </summary>
    private const string DevelopmentTestPhoneNumber = "0555000000";
    /// <summary>
    /// Actor name recorded on the activity log entry written after each successful submission.
    /// </summary>
    private const string SystemActor = "system@renvovex.com";
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Payment gateway, used both to price the surcharge and to open the hosted checkout for a
    /// reference.
    /// </summary>
    private readonly IPaymentService _paystack;
    private readonly IConfiguration _config;
    private readonly IEmailSender _email;
    /// <summary>
    /// The applicant SMS is enqueued through this client rather than sent inline, so SubmitAsync
    /// does not wait for delivery.
    /// </summary>
    private readonly IBackgroundJobClient _backgroundJobs;
    private readonly IHostEnvironment _environment;
    private readonly IAppInformationService _appInfo;
    private readonly IActivityLogger _activityLogger;

    public AdmissionService(IApplicationDbContext db, IPaymentService paystack, IConfiguration config, IEmailSender email, IBackgroundJobClient backgroundJobs, IHostEnvironment environment, IAppInformationService appInfo, IActivityLogger activityLogger)
    {
        _db = db;
        _paystack = paystack;
        _config = config;
        _email = email;
        _backgroundJobs = backgroundJobs;
        _environment = environment;
        _appInfo = appInfo;
        _activityLogger = activityLogger;
    }

    /// <summary>
    /// Builds the public form's data for an active school, listing only its active classes sorted
    /// by class name. The fee is stored in minor units and converted here with Money.ToMajor for
    /// display.
    /// </summary>
    public async Task<Result<AdmissionFormInfoDto>> GetFormInfoAsync(string slug, CancellationToken cancellationToken = default)
    {
        var school = await FindSchoolAsync(slug, cancellationToken);
        if (school is null)
            return Result<AdmissionFormInfoDto>.Failure("School not found.");

        var classes = await _db.ClassRooms
            .Where(c => c.SchoolId == school.Id && c.IsActive)
            .OrderBy(c => c.ClassName)
            .Select(c => new AdmissionClassOptionDto { Id = c.Id, ClassName = c.ClassName })
            .ToListAsync(cancellationToken);

        var info = new AdmissionFormInfoDto
        {
            SchoolName = school.Name,
            SchoolLogoUrl = school.LogoUrl,
            SchoolMotto = school.Motto,
            SchoolEmail = school.Email,
            SchoolPhone = school.Phone,
            FeeAmount = Money.ToMajor(school.AdmissionFormFee),
            Classes = classes,
            EnabledOptionalFields = school.AdmissionOptionalFields,
        };

        return Result<AdmissionFormInfoDto>.Success(info);
    }

    // ---------------------------------------------------------------------
    // Initiate payment
    // ---------------------------------------------------------------------

    public async Task<Result<InitiateAdmissionPaymentResultDto>> InitiatePaymentAsync(string slug, InitiateAdmissionPaymentRequest request, CancellationToken cancellationToken = default)
    {
        var school = await FindSchoolAsync(slug, cancellationToken);
        if (school is null)
            return Result<InitiateAdmissionPaymentResultDto>.Failure("School not found.");

        // A fee of zero or less means there is nothing to pay, and SubmitAsync also skips every
        // payment check in that case.
        if (school.AdmissionFormFee <= 0)
            return Result<InitiateAdmissionPaymentResultDto>.Failure("This school's admission form does not require payment.");

        // The reference is checked against all schools' payments, not just this school's, because
        // GenerateUniqueReferenceAsync has no school filter.
        var reference = await GenerateUniqueReferenceAsync(cancellationToken);
        return await InitiatePaystackPaymentAsync(school, request, reference, cancellationToken);
    }

    /// <summary>
    /// Works out the charge and records it before contacting the gateway. Example: a fee of 10000
    /// minor units with a surcharge of 200 charges 10200 when AdmissionFormFeePassToParent is set,
    /// and 10000 when it is not. The stored AmountPaid is the same total that is sent as
    /// AmountMinor.
    /// </summary>
    private async Task<Result<InitiateAdmissionPaymentResultDto>> InitiatePaystackPaymentAsync(School school, InitiateAdmissionPaymentRequest request, string reference, CancellationToken cancellationToken)
    {
        var baseAmount = school.AdmissionFormFee;
        var surcharge = _paystack.CalculateSurchargeMinor(baseAmount);
        var totalCharged = school.AdmissionFormFeePassToParent ? baseAmount + surcharge : baseAmount;

        var payment = new AdmissionFormPayment
        {
            SchoolId = school.Id,
            ReferenceNo = reference,
            PayerEmail = request.PayerEmail.Trim(),
            PayerPhone = request.PayerPhone.Trim(),
            AmountPaid = totalCharged,
            Status = AdmissionPaymentStatus.Pending,
            Provider = PaymentProvider.Paystack,
        };
        // The Pending row is saved first, so the reference already exists in the database when the
        // gateway and the payer's return trip use it. If initialization then fails, the row stays
        // Pending, and a retry creates a new reference and a new row.
        _db.AdmissionFormPayments.Add(payment);
        await _db.SaveChangesAsync(cancellationToken);

        var metadata = new Dictionary<string, string>
        {
            ["paymentType"] = "admission-fee",
            ["schoolId"] = school.Id.ToString(),
        };

        var paystackRequest = new PaymentInitializeRequest
        {
            Email = payment.PayerEmail,
            Reference = reference,
            AmountMinor = totalCharged,
            CallbackUrl = await BuildCallbackUrlAsync(school, reference, cancellationToken),
            Metadata = metadata,
        };

        var init = await _paystack.InitializeTransactionAsync(paystackRequest, cancellationToken);

        // A response flagged as successful but with no payment URL is still treated as a failure,
        // and the gateway's message is passed on.
        if (!init.Success || string.IsNullOrWhiteSpace(init.PaymentUrl))
            return Result<InitiateAdmissionPaymentResultDto>.Failure(init.Message);

        return Result<InitiateAdmissionPaymentResultDto>.Success(new InitiateAdmissionPaymentResultDto
        {
            PaymentUrl = init.PaymentUrl,
            Reference = init.Reference ?? reference,
        });
    }

    /// <summary>
    /// Matches on both school and reference, so a reference that belongs to another school's
    /// payment gives "Payment not found." Consumed becomes true once a submission has used the
    /// payment.
    /// </summary>
    public async Task<Result<AdmissionPaymentStatusDto>> GetPaymentStatusAsync(string slug, string reference, CancellationToken cancellationToken = default)
    {
        var school = await FindSchoolAsync(slug, cancellationToken);
        if (school is null)
            return Result<AdmissionPaymentStatusDto>.Failure("School not found.");

        var payment = await _db.AdmissionFormPayments
            .FirstOrDefaultAsync(p => p.SchoolId == school.Id && p.ReferenceNo == reference, cancellationToken);

        if (payment is null)
            return Result<AdmissionPaymentStatusDto>.Failure("Payment not found.");

        return Result<AdmissionPaymentStatusDto>.Success(new AdmissionPaymentStatusDto
        {
            Status = payment.Status.ToString(),
            Consumed = payment.ConsumedAt is not null,
        });
    }

    // ---------------------------------------------------------------------
    // Submit
    // ---------------------------------------------------------------------

    public async Task<Result<AdmissionSubmissionResultDto>> SubmitAsync(string slug, SubmitAdmissionApplicationRequest request, CancellationToken cancellationToken = default)
    {
        var school = await FindSchoolAsync(slug, cancellationToken);
        if (school is null)
            return Result<AdmissionSubmissionResultDto>.Failure("School not found.");

        // The class must belong to this school and be active; an unknown, inactive or other-school
        // id all give the same failure.
        var classRoom = await _db.ClassRooms
            .FirstOrDefaultAsync(c => c.Id == request.DesiredClassRoomId && c.SchoolId == school.Id && c.IsActive, cancellationToken);
        if (classRoom is null)
            return Result<AdmissionSubmissionResultDto>.Failure("Desired class not found.");

        var academicYear = await _db.AcademicYears
            .FirstOrDefaultAsync(y => y.SchoolId == school.Id && y.IsCurrent, cancellationToken);
        if (academicYear is null)
            return Result<AdmissionSubmissionResultDto>.Failure("This school hasn't set up an academic year yet.");

        // Stays null for free forms, which leaves the application's AdmissionFormPaymentId null.
        AdmissionFormPayment? payment = null;
        if (school.AdmissionFormFee > 0)
        {
            if (string.IsNullOrWhiteSpace(request.PaymentReference))
                return Result<AdmissionSubmissionResultDto>.Failure("Payment is required before submitting this form.");

            payment = await _db.AdmissionFormPayments
                .FirstOrDefaultAsync(p => p.SchoolId == school.Id && p.ReferenceNo == request.PaymentReference, cancellationToken);

            // An unknown reference and a payment that is not yet Success both get the same
            // wait-and-retry message, since the status may still change.
            if (payment is null || payment.Status != AdmissionPaymentStatus.Success)
                return Result<AdmissionSubmissionResultDto>.Failure("Payment has not been confirmed yet. Please wait a moment and try again.");

            // One successful payment can back only one application.
            if (payment.ConsumedAt is not null)
                return Result<AdmissionSubmissionResultDto>.Failure("This payment has already been used for a submission.");
        }

        // Generated before the insert and unique only within this school.
        var referenceNumber = await GenerateUniqueReferenceNumberAsync(school.Id, cancellationToken);

        var application = new AdmissionApplication
        {
            SchoolId = school.Id,
            ReferenceNumber = referenceNumber,
            FirstName = request.FirstName.Trim(),
            LastName = request.LastName.Trim(),
            // The SPA's date-of-birth input is date only (no time), so it comes
            // through as Kind=Unspecified -- Npgsql rejects Unspecified DateTimes
            // for timestamptz columns.
            DateOfBirth = DateTime.SpecifyKind(request.DateOfBirth, DateTimeKind.Utc),
            Gender = request.Gender.Trim(),
            DesiredClassRoomId = classRoom.Id,
            AcademicYearId = academicYear.Id,
            ParentName = request.ParentName.Trim(),
            ParentPhone = request.ParentPhone.Trim(),
            ParentEmail = string.IsNullOrWhiteSpace(request.ParentEmail) ? null : request.ParentEmail.Trim(),
            ParentRelationship = request.ParentRelationship.Trim(),
            Address = request.Address.Trim(),
            Notes = string.IsNullOrWhiteSpace(request.Notes) ? null : request.Notes.Trim(),
            // School-chosen extras, honoured only when the school has that field
            // enabled -- a submission carrying a value for a field the school hasn't
            // opted into is simply dropped rather than stored.
            Religion = school.AdmissionOptionalFields.HasFlag(AdmissionOptionalField.Religion) && !string.IsNullOrWhiteSpace(request.Religion)
                ? request.Religion.Trim()
                : null,
            PreviousSchool = school.AdmissionOptionalFields.HasFlag(AdmissionOptionalField.PreviousSchool) && !string.IsNullOrWhiteSpace(request.PreviousSchool)
                ? request.PreviousSchool.Trim()
                : null,
            BloodGroup = school.AdmissionOptionalFields.HasFlag(AdmissionOptionalField.BloodGroup) && !string.IsNullOrWhiteSpace(request.BloodGroup)
                ? request.BloodGroup.Trim()
                : null,
            Status = AdmissionApplicationStatus.Submitted,
            AdmissionFormPaymentId = payment?.Id,
        };

        _db.AdmissionApplications.Add(application);
        // Stamped before the save, so the new application and the payment's consumption are
        // written in the same SaveChangesAsync call.
        if (payment is not null)
            payment.ConsumedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        // Best-effort only: an email/SMS failure shouldn't roll back an application
        // that already committed successfully above.
        await SendSchoolAlertAsync(school, application, classRoom.ClassName, cancellationToken);
        // Only enqueues the job here; the SMS itself is sent later by the background worker.
        SendApplicantConfirmationSms(school, application);
        await _activityLogger.LogAsync(school.Id, SystemActor, "admission.submitted",
            $"New admission application from {application.ParentName} for {application.FirstName} {application.LastName} ({classRoom.ClassName}).",
            cancellationToken: cancellationToken);

        return Result<AdmissionSubmissionResultDto>.Success(new AdmissionSubmissionResultDto { ReferenceNumber = referenceNumber });
    }

    private async Task SendSchoolAlertAsync(School school, AdmissionApplication application, string className, CancellationToken cancellationToken)
    {
        // NotificationEmail is preferred, with the school's main Email as a fallback; if both are
        // blank, no alert is sent.
        var recipient = !string.IsNullOrWhiteSpace(school.NotificationEmail) ? school.NotificationEmail : school.Email;
        if (string.IsNullOrWhiteSpace(recipient))
            return;

        try
        {
            var html = SchoolEmails.AdmissionApplicationAlertHtml(school.Name, $"{application.FirstName} {application.LastName}", className, application.ParentName, application.ParentPhone, application.ReferenceNumber);
            await _email.SendAsync(recipient, null, $"New admission application from {application.FirstName} {application.LastName}", html, cancellationToken);
        }
        catch
        {
            // Swallowed: the application is already saved; a failed school alert is
            // not a reason to fail the submission the applicant just made.
        }
    }

    private void SendApplicantConfirmationSms(School school, AdmissionApplication application)
    {
        // In development the fixed test number is used; otherwise TestAccountRedirect.ResolvePhone
        // picks the number from configuration, the school id and the parent's phone.
        var recipient = _environment.IsDevelopment()
            ? DevelopmentTestPhoneNumber
            : TestAccountRedirect.ResolvePhone(_config, school.Id, application.ParentPhone);

        var message = $"Your application to {school.Name} for {application.FirstName} {application.LastName} " +
                      $"was submitted. Reference: {application.ReferenceNumber}. The school will contact you about next steps. " +
                      $"For more information, contact us at https://renvovex.com/contact";
        // Hangfire stores the call and its arguments and runs them later. CancellationToken.None
        // is passed instead of a request token because the job outlives the request.
        _backgroundJobs.Enqueue<IPlatformSmsService>(sms => sms.SendAsync(school.Id, new List<string> { recipient }, message, "Admission Confirmation", CancellationToken.None));
    }

    // ---------------------------------------------------------------------
    // Shared helpers
    // ---------------------------------------------------------------------

    private async Task<string> BuildCallbackUrlAsync(School school, string reference, CancellationToken cancellationToken = default)
    {
        // Example: an origin of O, slug abc and reference X1 give
        // O/apply/abc?admissionPaymentRef=X1.
        var baseUrl = await SchoolUrlBuilder.BuildAdminDeskOriginAsync(school, _config, _appInfo, cancellationToken);
        return $"{baseUrl}/apply/{school.Slug}?admissionPaymentRef={reference}";
    }

    private async Task<School?> FindSchoolAsync(string slug, CancellationToken cancellationToken)
    {
        // Trimmed and lowercased, so " Abc " matches a stored slug "abc" but never a stored
        // mixed-case slug; inactive schools count as not found.
        var normalized = slug.Trim().ToLowerInvariant();
        return await _db.Schools.FirstOrDefaultAsync(s => s.Slug == normalized && s.IsActive, cancellationToken);
    }

    /// <summary>
    /// Draws 12-character codes until one is found that no payment of any school uses, with one
    /// database query per attempt.
    /// </summary>
    private async Task<string> GenerateUniqueReferenceAsync(CancellationToken cancellationToken)
    {
        string reference;
        do
        {
            reference = SecureCodeGenerator.GenerateAlphanumericCode(12);
        } while (await _db.AdmissionFormPayments.AnyAsync(p => p.ReferenceNo == reference, cancellationToken));

        return reference;
    }

    /// <summary>
    /// Candidates are "ADM-" followed by six characters and are checked only within the given
    /// school, so two schools may hold the same reference number.
    /// </summary>
    private async Task<string> GenerateUniqueReferenceNumberAsync(Guid schoolId, CancellationToken cancellationToken)
    {
        string candidate;
        do
        {
            candidate = "ADM-" + SecureCodeGenerator.GenerateAlphanumericCode(6);
        } while (await _db.AdmissionApplications.AnyAsync(a => a.SchoolId == schoolId && a.ReferenceNumber == candidate, cancellationToken));

        return candidate;
    }
}
