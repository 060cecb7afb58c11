/*
 * Serves a school's admin desk for admission work: paged search of applications and form-fee
 * payments, a pending count, accepting or rejecting an application, and reading or changing the
 * school's admission-fee settings. Lookups of applications, payments and schools are scoped to the
 * given school id. Accepting turns an application into a student through the student service, then
 * links a parent through the parent service, and writes every resulting change with one
 * SaveChangesAsync call. Static map helpers at the end shape entities into the DTOs returned to
 * callers.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Parents;
using RalleTo.Application.Students;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Admissions
{
    public partial class AdmissionAdminService : IAdmissionAdminService
    {
        /// <summary>
        /// Entity changes made by this service stay in memory until SaveChangesAsync is called on
        /// this context.
        /// </summary>
        private readonly IApplicationDbContext _db;
        private readonly IStudentService _students;
        private readonly IParentService _parents;
        /// <summary>
        /// Used only with _appInfo to build the public apply link in BuildPublicApplyUrlAsync.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly IAppInformationService _appInfo;

        public AdmissionAdminService(
            IApplicationDbContext db,
            IStudentService students,
            IParentService parents,
            IConfiguration config,
            IAppInformationService appInfo)
        {
            _db = db;
            _students = students;
            _parents = parents;
            _config = config;
            _appInfo = appInfo;
        }

        /// <summary>
        /// Returns one page of the school's applications, newest first, optionally narrowed by
        /// status and a free-text search, with the total count of the filtered set.
        /// </summary>
        public async Task<PagedResult<AdmissionApplicationListItemDto>> GetAllAsync(
            Guid schoolId,
            int page = 1,
            int pageSize = 20,
            AdmissionApplicationStatus? status = null,
            string? search = null,
            CancellationToken cancellationToken = default)
        {
            // Out-of-range paging is corrected rather than rejected: page 0 becomes 1, and a
            // pageSize of 0 becomes 1 while 500 becomes 100.
            page = Math.Max(1, page);
            pageSize = Math.Clamp(pageSize, 1, 100);

            // The class room and payment are included because MapListItem reads the class name and
            // the payment status.
            var query = _db.AdmissionApplications
                .Include(a => a.DesiredClassRoom)
                .Include(a => a.AdmissionFormPayment)
                .Where(a => a.SchoolId == schoolId);

            if (status.HasValue)
                query = query.Where(a => a.Status == status.Value);

            // Whitespace-only search text is ignored; otherwise any one of the four fields may
            // match, case-insensitively through PostgreSQL ILIKE, with backslash as the escape
            // character.
            if (!string.IsNullOrWhiteSpace(search))
            {
                var pattern = SearchPattern.Contains(search);
                query = query.Where(a =>
                    EF.Functions.ILike(a.FirstName, pattern, "\\") ||
                    EF.Functions.ILike(a.LastName, pattern, "\\") ||
                    EF.Functions.ILike(a.ReferenceNumber, pattern, "\\") ||
                    EF.Functions.ILike(a.ParentPhone, pattern, "\\"));
            }

            // Counted after the filters but before Skip and Take, so TotalCount is the whole
            // filtered set, not the page size.
            var totalCount = await query.CountAsync(cancellationToken);

            // For example, page 3 with pageSize 20 skips 40 rows and takes rows 41 to 60.
            var items = await query
                .OrderByDescending(a => a.CreatedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToListAsync(cancellationToken);

            return new PagedResult<AdmissionApplicationListItemDto>
            {
                Items = items.Select(MapListItem).ToList(),
                Page = page,
                PageSize = pageSize,
                TotalCount = totalCount
            };
        }

        public async Task<Result<AdmissionApplicationDetailDto>> GetByIdAsync(
            Guid schoolId,
            Guid id,
            CancellationToken cancellationToken = default)
        {
            var application = await LoadAsync(schoolId, id, cancellationToken);
            if (application == null)
                return Result<AdmissionApplicationDetailDto>.Failure(["Application not found."]);

            return Result<AdmissionApplicationDetailDto>.Success(MapDetail(application));
        }

        /// <summary>
        /// Counts only Submitted and UnderReview applications as pending; every other status is
        /// left out.
        /// </summary>
        public async Task<int> GetPendingCountAsync(Guid schoolId, CancellationToken cancellationToken = default)
        {
            return await _db.AdmissionApplications
                .CountAsync(a => a.SchoolId == schoolId
                    && (a.Status == AdmissionApplicationStatus.Submitted
                        || a.Status == AdmissionApplicationStatus.UnderReview), cancellationToken);
        }

        public async Task<PagedResult<AdmissionPaymentListItemDto>> GetPaymentsAsync(
            Guid schoolId,
            int page = 1,
            int pageSize = 20,
            string? search = null,
            CancellationToken cancellationToken = default)
        {
            page = Math.Max(1, page);
            pageSize = Math.Clamp(pageSize, 1, 100);

            // Payments are filtered by school directly and need no application join to be matched
            // or counted.
            var query = _db.AdmissionFormPayments.Where(p => p.SchoolId == schoolId);

            if (!string.IsNullOrWhiteSpace(search))
            {
                var pattern = SearchPattern.Contains(search);
                query = query.Where(p =>
                    EF.Functions.ILike(p.ReferenceNo, pattern, "\\") ||
                    EF.Functions.ILike(p.PayerEmail, pattern, "\\") ||
                    EF.Functions.ILike(p.PayerPhone, pattern, "\\"));
            }

            var totalCount = await query.CountAsync(cancellationToken);

            // The application is included only for the returned page, so MapPaymentListItem can
            // show its id and reference number.
            var items = await query
                .Include(p => p.Application)
                .OrderByDescending(p => p.CreatedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToListAsync(cancellationToken);

            return new PagedResult<AdmissionPaymentListItemDto>
            {
                Items = items.Select(MapPaymentListItem).ToList(),
                Page = page,
                PageSize = pageSize,
                TotalCount = totalCount
            };
        }

        /// <summary>
        /// Converts an application into a student and parent, then marks it Accepted. Student
        /// creation must succeed first because the parent request links to the new student's id.
        /// </summary>
        public async Task<Result<AdmissionApplicationDetailDto>> AcceptAsync(
            Guid schoolId,
            Guid id,
            ReviewAdmissionApplicationRequest request,
            string actorName,
            CancellationToken cancellationToken = default)
        {
            var application = await LoadAsync(schoolId, id, cancellationToken);
            if (application == null)
                return Result<AdmissionApplicationDetailDto>.Failure(["Application not found."]);

            // Only Accepted is blocked, so a Rejected or pending application can still be
            // accepted.
            if (application.Status == AdmissionApplicationStatus.Accepted)
                return Result<AdmissionApplicationDetailDto>.Failure(["This application has already been accepted."]);

            // The applicant's parent doubles as the student's emergency contact, and the desired
            // class becomes the current class.
            var createStudent = new CreateStudentRequest
            {
                FirstName = application.FirstName,
                LastName = application.LastName,
                DateOfBirth = application.DateOfBirth,
                Gender = application.Gender,
                Address = application.Address,
                EmergencyName = application.ParentName,
                EmergencyNumber = application.ParentPhone,
                EmergencyRelationship = application.ParentRelationship,
                Notes = application.Notes,
                Religion = application.Religion,
                PreviousSchool = application.PreviousSchool,
                BloodGroup = application.BloodGroup,
                CurrentClassId = application.DesiredClassRoomId
            };

            var studentResult = await _students.CreateAsync(schoolId, createStudent, cancellationToken);
            // A failed student creation returns before anything on the application is changed or
            // saved.
            if (!studentResult.Succeeded)
                return Result<AdmissionApplicationDetailDto>.Failure(studentResult.Errors);

            var createParent = new CreateParentRequest
            {
                Name = application.ParentName,
                PhoneNumber = application.ParentPhone,
                Email = application.ParentEmail,
                Relationship = application.ParentRelationship,
                StudentIds = new List<Guid> { studentResult.Data!.Id }
            };

            // A parent failure does not stop acceptance; its errors are kept in a follow-up note
            // so staff can link the parent by hand.
            var parentResult = await _parents.CreateAsync(schoolId, createParent, actorName, cancellationToken);
            var followUpNote = parentResult.Succeeded
                ? null
                : $"Student created, but parent link needs manual follow-up: {string.Join("; ", parentResult.Errors)}";

            application.Status = AdmissionApplicationStatus.Accepted;
            application.ConvertedStudentId = studentResult.Data.Id;
            application.ReviewedByActor = actorName;
            application.ReviewedAt = DateTimeOffset.UtcNow;
            // Blank parts are dropped: notes "Welcome" with no follow-up give "Welcome", and with
            // neither part the result is an empty string.
            application.AdminNotes = string.Join(" ", new[] { request.Notes, followUpNote }
                .Where(n => !string.IsNullOrWhiteSpace(n)));
            application.UpdatedAt = DateTimeOffset.UtcNow;

            // Records tied to the application are re-pointed at the new student so they follow the
            // admitted child.
            var paymentRecord = await _db.InventoryDispersalRecords
                .Where(d => d.RecipientApplicationId == application.Id)
                .ToListAsync(cancellationToken);

            foreach (var record in paymentRecord)
            {
                record.RecipientType = InventoryDispersalRecipientType.Student;
                record.RecipientStudentId = studentResult.Data.Id;
            }

            // One save writes the application's new state and the re-pointed records together.
            await _db.SaveChangesAsync(cancellationToken);

            return Result<AdmissionApplicationDetailDto>.Success(MapDetail(application));
        }

        /// <summary>
        /// Marks an application Rejected and records who reviewed it and when.
        /// </summary>
        public async Task<Result<AdmissionApplicationDetailDto>> RejectAsync(
            Guid schoolId,
            Guid id,
            ReviewAdmissionApplicationRequest request,
            string actorName,
            CancellationToken cancellationToken = default)
        {
            var application = await LoadAsync(schoolId, id, cancellationToken);
            if (application == null)
                return Result<AdmissionApplicationDetailDto>.Failure(["Application not found."]);

            // An accepted application already has a student, so it cannot be rejected.
            if (application.Status == AdmissionApplicationStatus.Accepted)
                return Result<AdmissionApplicationDetailDto>.Failure(["This application has already been accepted and converted to a student."]);

            application.Status = AdmissionApplicationStatus.Rejected;
            application.ReviewedByActor = actorName;
            application.ReviewedAt = DateTimeOffset.UtcNow;
            // Replaces any earlier admin notes rather than adding to them.
            application.AdminNotes = request.Notes;
            application.UpdatedAt = DateTimeOffset.UtcNow;

            await _db.SaveChangesAsync(cancellationToken);

            return Result<AdmissionApplicationDetailDto>.Success(MapDetail(application));
        }

        /// <summary>
        /// Read-only lookup without change tracking; returns null when the school does not exist.
        /// </summary>
        public async Task<AdmissionSettingsDto?> GetSettingsAsync(Guid schoolId, CancellationToken cancellationToken = default)
        {
            var school = await _db.Schools.AsNoTracking().Include(s => s.PlanRef)
                .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
            return school == null
                ? null
                : MapSettings(
                    school,
                    await BuildPublicApplyUrlAsync(school, cancellationToken));
        }

        public async Task<Result<AdmissionSettingsDto>> UpdateSettingsAsync(
            Guid schoolId, UpdateAdmissionSettingsRequest request, CancellationToken cancellationToken = default)
        {
            // Loaded with tracking, so the property changes below are written by SaveChangesAsync.
            var school = await _db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
            if (school == null) return Result<AdmissionSettingsDto>.Failure(["School not found."]);

            // The fee arrives in major units and is stored in minor units; MapSettings converts it
            // back for display.
            var feeMinor = Money.ToMinor(request.FeeAmount);

            // A fee of zero or less skips the plan and contact checks, which lets any school turn
            // the fee off.
            if (feeMinor > 0)
            {
                if (!school.GetEffectiveLimits().FeeManagementEnabled)
                    return Result<AdmissionSettingsDto>.Failure(["Charging an admission form fee requires the Pro or Enterprise plan."]);

                if (string.IsNullOrWhiteSpace(school.NotificationEmail) || string.IsNullOrWhiteSpace(school.NotificationPhone))
                    return Result<AdmissionSettingsDto>.Failure(["A notification email and phone number are required to charge an admission fee - set them under Notifications first."]);
            }

            // The three settings are overwritten together; EnabledOptionalFields is taken exactly
            // as sent.
            school.AdmissionFormFee = feeMinor;
            school.AdmissionFormFeePassToParent = request.PassFeeToParent;
            school.AdmissionOptionalFields = request.EnabledOptionalFields;
            await _db.SaveChangesAsync(cancellationToken);

            return Result<AdmissionSettingsDto>.Success(MapSettings(
                school,
                await BuildPublicApplyUrlAsync(school, cancellationToken)));
        }

        /// <summary>
        /// Produces the school's admin-desk origin followed by /apply/ and the school's slug.
        /// </summary>
        private async Task<string> BuildPublicApplyUrlAsync(School school, CancellationToken cancellationToken = default)
        {
            var appBase = await SchoolUrlBuilder.BuildAdminDeskOriginAsync(school, _config, _appInfo, cancellationToken);
            return $"{appBase}/apply/{school.Slug}";
        }

        /// <summary>
        /// Matching both id and school id means another school's application id returns null, the
        /// same as a missing id.
        /// </summary>
        private async Task<AdmissionApplication?> LoadAsync(Guid schoolId, Guid id, CancellationToken cancellationToken)
        {
            return await _db.AdmissionApplications
                .Include(a => a.DesiredClassRoom)
                .Include(a => a.AcademicYear)
                .Include(a => a.AdmissionFormPayment)
                .FirstOrDefaultAsync(a => a.Id == id && a.SchoolId == schoolId, cancellationToken);
        }

        /// <summary>
        /// FeePaid is false both when there is no payment and when the payment has not succeeded.
        /// </summary>
        private static AdmissionApplicationListItemDto MapListItem(AdmissionApplication a) => new()
        {
            Id = a.Id,
            ReferenceNumber = a.ReferenceNumber,
            FirstName = a.FirstName,
            LastName = a.LastName,
            DesiredClassName = a.DesiredClassRoom?.ClassName,
            ParentName = a.ParentName,
            ParentPhone = a.ParentPhone,
            Status = a.Status,
            FeePaid = a.AdmissionFormPayment?.Status == AdmissionPaymentStatus.Success,
            CreatedAt = a.CreatedAt
        };

        /// <summary>
        /// Payment reference and amount are null when no payment is linked; the amount is converted
        /// from minor to major units.
        /// </summary>
        private static AdmissionApplicationDetailDto MapDetail(AdmissionApplication a) => new()
        {
            Id = a.Id,
            ReferenceNumber = a.ReferenceNumber,
            FirstName = a.FirstName,
            LastName = a.LastName,
            DateOfBirth = a.DateOfBirth,
            Gender = a.Gender,
            DesiredClassRoomId = a.DesiredClassRoomId,
            DesiredClassName = a.DesiredClassRoom?.ClassName,
            AcademicYearId = a.AcademicYearId,
            AcademicYearName = a.AcademicYear?.Name,
            ParentName = a.ParentName,
            ParentPhone = a.ParentPhone,
            ParentEmail = a.ParentEmail,
            ParentRelationship = a.ParentRelationship,
            Address = a.Address,
            Notes = a.Notes,
            Religion = a.Religion,
            PreviousSchool = a.PreviousSchool,
            BloodGroup = a.BloodGroup,
            Status = a.Status,
            AdminNotes = a.AdminNotes,
            ReviewedByActor = a.ReviewedByActor,
            ReviewedAt = a.ReviewedAt,
            PaymentReference = a.AdmissionFormPayment?.ReferenceNo,
            AmountPaid = a.AdmissionFormPayment is null ? null : Money.ToMajor(a.AdmissionFormPayment.AmountPaid),
            ConvertedStudentId = a.ConvertedStudentId,
            CreatedAt = a.CreatedAt
        };

        /// <summary>
        /// Consumed is true once ConsumedAt is set; the status is sent as the enum's name.
        /// </summary>
        private static AdmissionPaymentListItemDto MapPaymentListItem(AdmissionFormPayment p) => new()
        {
            Id = p.Id,
            ReferenceNo = p.ReferenceNo,
            PayerEmail = p.PayerEmail,
            PayerPhone = p.PayerPhone,
            AmountPaid = Money.ToMajor(p.AmountPaid),
            Status = p.Status.ToString(),
            PaidAt = p.PaidAt,
            Consumed = p.ConsumedAt is not null,
            ApplicationId = p.Application?.Id,
            ApplicationReferenceNumber = p.Application?.ReferenceNumber,
            CreatedAt = p.CreatedAt
        };

        /// <summary>
        /// HasNotificationContact needs both the email and the phone, matching the check that
        /// UpdateSettingsAsync applies before a fee is allowed.
        /// </summary>
        private static AdmissionSettingsDto MapSettings(School s, string? publicApplyUrl)
            => new()
            {
                FeeAmount = Money.ToMajor(s.AdmissionFormFee),
                PassFeeToParent = s.AdmissionFormFeePassToParent,
                FeeManagementEnabled = s.GetEffectiveLimits().FeeManagementEnabled,
                HasNotificationContact = !string.IsNullOrWhiteSpace(s.NotificationEmail) && !string.IsNullOrWhiteSpace(s.NotificationPhone),
                PublicApplyUrl = publicApplyUrl,
                EnabledOptionalFields = s.AdmissionOptionalFields
            };
    }
}
