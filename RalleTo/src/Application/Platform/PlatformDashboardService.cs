/*
 * Builds the platform-wide admin dashboard by reading counts, money totals and recent records from
 * the database and merging them with two external balances: the SMS balance and the Paystack
 * balance. GetAsync runs BuildCoreAsync against the database on every call, then asks
 * GetCachedBalanceAsync for each external balance, which reads the shared cache first and calls
 * the provider only on a miss. Money stays in minor units (long) until the final DTO, where
 * Money.ToMajor converts it. RefreshExternalAsync clears both balance keys before calling
 * GetAsync, so that call has to go back to the providers.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;
using RalleTo.Domain.Entities;
using EvvoRix.Payments;
using EvvoRix.Sms;

namespace RalleTo.Application.Platform;

public class PlatformDashboardService : IPlatformDashboardService
{
    /// <summary>
    /// Cache keys for the two external balances; RefreshExternalAsync removes exactly these two.
    /// </summary>
    private const string ArkeselBalanceCacheKey = "dashboard:arkesel-sms-balance";
    private const string PaystackBalanceCacheKey = "dashboard:paystack-balance-minor";
    private const string CoreCacheKey = "dashboard:platform-core";
    /// <summary>
    /// Used as the lifetime for both cached balances, Paystack included, not only the SMS one.
    /// </summary>
    private static readonly TimeSpan SmsBalanceCacheDuration = TimeSpan.FromMinutes(15);
    private static readonly TimeSpan CoreCacheDuration = TimeSpan.FromSeconds(30);

    private readonly IApplicationDbContext _db;
    private readonly ArkeselService _arkesel;
    private readonly IPaymentService _paystack;
    private readonly IAppCache _cache;
    private readonly IPlatformDashboardChartService _charts;

    public PlatformDashboardService(
        IApplicationDbContext db,
        ArkeselService arkesel,
        IPaymentService paystack,
        IAppCache cache,
        IPlatformDashboardChartService charts)
    {
        _db = db;
        _arkesel = arkesel;
        _paystack = paystack;
        _cache = cache;
        _charts = charts;
    }

    /// <summary>Clears external balance caches so the next <see cref="GetAsync"/> call fetches fresh values.</summary>
    public async Task<PlatformDashboardDto> RefreshExternalAsync(CancellationToken cancellationToken = default)
    {
        // The keys must be removed before GetAsync runs; otherwise GetCachedBalanceAsync would
        // return the still-cached values.
        await _cache.RemoveAsync(ArkeselBalanceCacheKey, cancellationToken);
        await _cache.RemoveAsync(PaystackBalanceCacheKey, cancellationToken);
        return await GetAsync(cancellationToken);
    }

    /// <summary>
    /// A cache hit returns straight away without calling fetch. On a miss the fetched value is
    /// stored for 15 minutes, but a null result is not stored, so a failed lookup is retried on the
    /// next dashboard load instead of staying unknown for the whole cache period.
    /// </summary>
    private async Task<T> GetCachedBalanceAsync<T>(string cacheKey, Func<CancellationToken, Task<T>> fetch, CancellationToken cancellationToken)
    {
        var cached = await _cache.GetAsync<T>(cacheKey, cancellationToken);
        if (cached is not null)
            return cached;

        var balance = await fetch(cancellationToken);
        if (balance is not null)
            await _cache.SetAsync(cacheKey, balance, SmsBalanceCacheDuration, cancellationToken);
        return balance;
    }

    private async Task<long?> FetchPaystackBalanceMinorAsync(CancellationToken cancellationToken)
    {
        var result = await _paystack.GetBalanceAsync(cancellationToken);
        // A failed Paystack call becomes null, which GetCachedBalanceAsync leaves uncached and
        // GetAsync shows as an unknown balance.
        return result.Success ? result.BalanceMinor : null;
    }

    public async Task<PlatformDashboardDto> GetAsync(CancellationToken cancellationToken = default)
    {
        // Every call rebuilds the core figures straight from the database. The external balances
        // come from the cache when fresh; a failed lookup leaves the figure unknown (null).
        var core = await BuildCoreAsync(cancellationToken);
        // The two balances are fetched one after the other, so a cache miss on both costs two
        // provider round trips.
        var smsBalance = await GetCachedBalanceAsync(ArkeselBalanceCacheKey, _arkesel.GetBalanceAsync, cancellationToken);
        var paystackBalanceMinor = await GetCachedBalanceAsync(PaystackBalanceCacheKey, FetchPaystackBalanceMinorAsync, cancellationToken);

        return new PlatformDashboardDto
        {
            SchoolCount = core.SchoolCount,
            StudentCount = core.StudentCount,
            StaffCount = core.StaffCount,
            PayoutAccountCount = core.PayoutAccountCount,
            PendingOnboardingCount = core.PendingOnboardingCount,
            PendingTestimonialCount = core.PendingTestimonialCount,
            PendingHubtelAccountCount = core.PendingHubtelAccountCount,
            ActivePlanCount = core.ActivePlanCount,
            PlanBreakdown = core.PlanBreakdown,
            TotalOnlineFeePaymentsReceived = core.TotalOnlineFeePaymentsReceived,
            ArkeselSmsBalance = smsBalance ?? 0,
            PaystackBalance = paystackBalanceMinor is { } minor ? Money.ToMajor(minor) : null,
            // All money stored across every school wallet.
            // The withdrawal figures below are the money requested / awaiting
            // disbursement; the assess figures split assess income into the part
            // that has cleared its hold (eligible) and the part still held.
            SchoolsWalletTotal = Money.ToMajor(core.SchoolsWalletTotalMinor),
            PendingSchoolWithdrawalCount = core.PendingSchoolWithdrawalCount,
            PendingAssessWithdrawalCount = core.PendingAssessWithdrawalCount,
            PendingWithdrawalAmount = Money.ToMajor(core.PendingWithdrawalMinor),
            AssessEligibleBalance = Money.ToMajor(core.AssessEligibleMinor),
            AssessNotEligibleBalance = Money.ToMajor(core.AssessNotEligibleMinor),
            AssessTotalBalance = Money.ToMajor(core.AssessEligibleMinor + core.AssessNotEligibleMinor),

            LatestSchools = core.LatestSchools,
            LatestStudents = core.LatestStudents,
            LatestStaff = core.LatestStaff,
            LatestFeePayments = core.LatestFeePayments
        };
    }

    private async Task<CoreData> BuildCoreAsync(CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;

        // All queries below are awaited one at a time against the same context and return plain
        // counts, sums or projected lists.
        var schoolCount = await _db.Schools.CountAsync(cancellationToken);
        var studentCount = await _db.Students.CountAsync(cancellationToken);
        var staffCount = await _db.Staff.CountAsync(cancellationToken);
        var payoutAccounts = await _db.SchoolPaystackSubaccounts.CountAsync(cancellationToken);
        // Counts every request that has not yet expired, whatever its other state.
        var pendingOnboarding = await _db.SchoolOnboardingRequests
            .CountAsync(r => r.ExpiresAt > now, cancellationToken);
        var pendingTestimonialCount = await _db.Testimonials
            .CountAsync(t => t.Status == TestimonialStatus.Pending, cancellationToken);
        var pendingHubtelAccountCount = await _db.SchoolHubtelAccounts
            .CountAsync(a => a.Status == HubtelAccountStatus.Pending, cancellationToken);

        // The cast to long? lets SUM over an empty set come back as null instead of failing, and
        // ?? 0L turns that into zero. Only online payments are counted.
        var totalFeePaymentsMinor = await _db.FeePayments
            .Where(p => p.Method == PaymentMethod.Online)
            .SumAsync(p => (long?)p.AmountPaid, cancellationToken) ?? 0L;
        var totalFeePayments = Money.ToMajor(totalFeePaymentsMinor);

        // Money in flight: pending school-wallet withdrawals awaiting disbursement and
        // assess income awaiting withdrawal.
        // Total stored money across all school wallets.
        var schoolsWalletTotalMinor = await _db.SchoolWallets
            .SumAsync(w => (long?)w.BalanceMinor, cancellationToken) ?? 0L;

        // Pending school-wallet withdrawals = WalletWithdrawal transfer requests still
        // awaiting review; totals the amounts the schools have asked for.
        var schoolWithdrawalsQ = _db.SchoolTransferRequests.Where(r =>
            r.Kind == SchoolTransferRequestKind.WalletWithdrawal &&
            r.Status == SchoolTransferRequestStatus.PendingReview);
        // The filtered query is run twice, once for the count and once for the summed amount.
        var pendingSchoolWithdrawalCount = await schoolWithdrawalsQ.CountAsync(cancellationToken);
        var pendingSchoolWithdrawn = await schoolWithdrawalsQ
            .SumAsync(r => (long?)r.TotalAmountMinor, cancellationToken) ?? 0L;

        var assessWithdrawalsQ = _db.AssessWithdrawals
            .Where(w => w.Status == AssessWithdrawalStatus.Requested);
        var pendingAssessWithdrawalCount = await assessWithdrawalsQ.CountAsync(cancellationToken);
        var pendingAssessWithdrawn = await assessWithdrawalsQ
            .SumAsync(w => (long?)w.AmountMinor, cancellationToken) ?? 0L;

        // Split assess income per organization: Held entries are still within their
        // hold period (not eligible); the rest of the total is eligible.
        var assessByOrg = await _db.AssessWalletEntries
            .GroupBy(e => e.OrganizationId)
            .Select(g => new
            {
                Total = g.Sum(e => e.AmountMinor),
                Held = g.Where(e => e.Kind == 0 && e.AvailableAt > now).Sum(e => e.AmountMinor)
            })
            .ToListAsync(cancellationToken);
        long assessEligibleMinor = 0, assessNotEligibleMinor = 0;
        foreach (var o in assessByOrg)
        {
            // The clamping is done per organization, so a negative total in one organization never
            // offsets another. Example: Total 1000 and Held 300 give 700 eligible and 300 not
            // eligible. Total 200 and Held 300 give 0 eligible and 200 not eligible. Total -50 and
            // Held 0 add nothing to either figure.
            var credited = Math.Max(0, o.Total - o.Held);
            assessEligibleMinor += credited;
            assessNotEligibleMinor += Math.Max(0, o.Total - credited);
        }

        var activePlans = await _db.Plans.CountAsync(p => p.IsActive, cancellationToken);
        // The chart service supplies the per-plan school counts that are flattened into the
        // breakdown text below.
        var planBreakdown = await _charts.GetPlanDistributionAsync(cancellationToken);

        // The five newest schools, projected straight into the DTO so no entities are loaded.
        var latestSchools = await _db.Schools
            .OrderByDescending(s => s.CreatedAt)
            .Take(5)
            .Select(s => new DashboardSchoolDto
            {
                Id = s.Id,
                Name = s.Name,
                Slug = s.Slug,
                LogoUrl = s.LogoUrl,
                IsActive = s.IsActive,
                CreatedAt = s.CreatedAt
            })
            .ToListAsync(cancellationToken);

        // Take(5) runs before the inner join, so a student whose SchoolId matches no school is
        // dropped and the list can hold fewer than five.
        var latestStudents = await _db.Students
            .AsNoTracking()
            .OrderByDescending(s => s.CreatedAt)
            .Take(5)
            .Join(_db.Schools, s => s.SchoolId, sc => sc.Id, (s, sc) => new DashboardStudentDto
            {
                FirstName = s.FirstName,
                LastName = s.LastName,
                AdmissionNumber = s.AdmissionNumber,
                Gender = s.Gender,
                ImageUrl = s.ImageUrl,
                SchoolName = sc.Name
            })
            .ToListAsync(cancellationToken);

        // The same take-then-join shape as the students list. The display name joins first and
        // last name with one space.
        var latestStaff = await _db.Staff
            .AsNoTracking()
            .OrderByDescending(st => st.CreatedAt)
            .Take(5)
            .Join(_db.Schools, st => st.SchoolId, sc => sc.Id, (st, sc) => new DashboardStaffDto
            {
                Name = st.FirstName + " " + st.LastName,
                Email = st.Email,
                ImageUrl = st.ImageUrl,
                SchoolName = sc.Name
            })
            .ToListAsync(cancellationToken);

        // The rows are loaded first, and the DTO mapping below then runs on these ten loaded rows
        // rather than inside the query.
        var latestFeePaymentsRaw = await _db.FeePayments
            .OrderByDescending(f => f.CreatedAt)
            .Take(10)
            .Join(_db.Schools, f => f.SchoolId, sc => sc.Id, (f, sc) => new
            {
                f.AmountPaid,
                f.ReferenceNo,
                f.Method,
                SchoolName = sc.Name
            })
            .ToListAsync(cancellationToken);

        // Converts each amount to major units and turns the payment method enum into its name.
        var latestFeePayments = latestFeePaymentsRaw.Select(f => new DashboardFeePaymentDto
        {
            Amount = Money.ToMajor(f.AmountPaid),
            SchoolName = f.SchoolName,
            Reference = f.ReferenceNo,
            Method = f.Method.ToString()
        }).ToList();

        // Plans with no schools are left out of the breakdown, and the rest are joined with " · ".
        // For example, plans A with 3 schools, B with 0 and C with 1 give "A 3 · C 1". The
        // pending-withdrawal amount passed here is the school and assess totals added together,
        // while their counts stay separate.
        return new CoreData(
            schoolCount,
            studentCount,
            staffCount,
            payoutAccounts,
            pendingOnboarding,
            pendingTestimonialCount,
            pendingHubtelAccountCount,
            activePlans,
            string.Join(" · ", planBreakdown.Where(p => p.SchoolCount > 0).Select(p => $"{p.PlanName} {p.SchoolCount}")),
            totalFeePayments,
            schoolsWalletTotalMinor,
            pendingSchoolWithdrawalCount,
            pendingAssessWithdrawalCount,
            pendingSchoolWithdrawn + pendingAssessWithdrawn,
            assessEligibleMinor,
            assessNotEligibleMinor,
            latestSchools,
            latestStudents,
            latestStaff,
            latestFeePayments);
    }

    /// <summary>
    /// Carries the raw figures from BuildCoreAsync to GetAsync. Money fields stay in minor units
    /// for GetAsync to convert, except the online fee total, which is already in major units.
    /// </summary>
    private sealed record CoreData(
        int SchoolCount,
        int StudentCount,
        int StaffCount,
        int PayoutAccountCount,
        int PendingOnboardingCount,
        int PendingTestimonialCount,
        int PendingHubtelAccountCount,
        int ActivePlanCount,
        string PlanBreakdown,
        decimal TotalOnlineFeePaymentsReceived,
        long SchoolsWalletTotalMinor,
        int PendingSchoolWithdrawalCount,
        int PendingAssessWithdrawalCount,
        long PendingWithdrawalMinor,
        long AssessEligibleMinor,
        long AssessNotEligibleMinor,
        List<DashboardSchoolDto> LatestSchools,
        List<DashboardStudentDto> LatestStudents,
        List<DashboardStaffDto> LatestStaff,
        List<DashboardFeePaymentDto> LatestFeePayments);
}
