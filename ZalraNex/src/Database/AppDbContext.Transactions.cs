/*
 * Exposes entity sets for the assessment, booking, invoicing, event and status-page data, plus two
 * helpers that run caller code inside a database transaction under the context's execution
 * strategy. Both helpers clear the change tracker, open a transaction, run the caller's delegate
 * and commit. The locked variant also takes a PostgreSQL transaction-scoped advisory lock before
 * the delegate runs. The caller's delegate must save its own changes, because the helpers only
 * commit.
 */
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using File = RalleTo.Domain.Entities.StoredFile;
using StatusComponent = RalleTo.Domain.Entities.StatusPageComponent;

namespace ZalraNex.Database;

public partial class AppDbContext : DbContext, IApplicationDbContext, IDataProtectionKeyContext
{
    /// <summary>
    /// Each set property calls Set&lt;T&gt;() for its entity type, so queries and adds go through
    /// this context's change tracker.
    /// </summary>
    public DbSet<AssessOrganization> AssessOrganizations => Set<AssessOrganization>();

    public DbSet<AssessOrgUser> AssessOrgUsers => Set<AssessOrgUser>();

    public DbSet<AssessAccount> AssessAccounts => Set<AssessAccount>();

    public DbSet<AssessOrgSelection> AssessOrgSelections => Set<AssessOrgSelection>();

    public DbSet<AssessTestimonial> AssessTestimonials => Set<AssessTestimonial>();

    public DbSet<ExpansionWaitlistEntry> ExpansionWaitlistEntries => Set<ExpansionWaitlistEntry>();

    public DbSet<AssessFeatureSeen> AssessFeatureSeen => Set<AssessFeatureSeen>();

    public DbSet<AssessPaperVersion> AssessPaperVersions => Set<AssessPaperVersion>();

    public DbSet<AssessPayment> AssessPayments => Set<AssessPayment>();

    public DbSet<AssessWalletEntry> AssessWalletEntries => Set<AssessWalletEntry>();

    public DbSet<AssessPayoutAccount> AssessPayoutAccounts => Set<AssessPayoutAccount>();

    public DbSet<AssessWithdrawal> AssessWithdrawals => Set<AssessWithdrawal>();

    public DbSet<AssessHandoffCode> AssessHandoffCodes => Set<AssessHandoffCode>();

    public DbSet<AssessEvent> AssessEvents => Set<AssessEvent>();

    public DbSet<AssessEventTicketType> AssessEventTicketTypes => Set<AssessEventTicketType>();

    public DbSet<AssessEventField> AssessEventFields => Set<AssessEventField>();

    public DbSet<AssessEventRegistration> AssessEventRegistrations => Set<AssessEventRegistration>();

    public DbSet<AssessEventRegistrationAnswer> AssessEventRegistrationAnswers => Set<AssessEventRegistrationAnswer>();

    public DbSet<AssessEventCheckIn> AssessEventCheckIns => Set<AssessEventCheckIn>();

    public DbSet<AssessBookingSettings> AssessBookingSettings => Set<AssessBookingSettings>();

    public DbSet<AssessBookingOffer> AssessBookingOffers => Set<AssessBookingOffer>();

    public DbSet<AssessBookingOfferImage> AssessBookingOfferImages => Set<AssessBookingOfferImage>();

    public DbSet<AssessBookingHours> AssessBookingHours => Set<AssessBookingHours>();

    public DbSet<AssessBookingBlock> AssessBookingBlocks => Set<AssessBookingBlock>();

    public DbSet<AssessBookingField> AssessBookingFields => Set<AssessBookingField>();

    public DbSet<AssessBooking> AssessBookings => Set<AssessBooking>();

    public DbSet<AssessBookingLine> AssessBookingLines => Set<AssessBookingLine>();

    public DbSet<AssessBookingAnswer> AssessBookingAnswers => Set<AssessBookingAnswer>();

    public DbSet<AssessInvoice> AssessInvoices => Set<AssessInvoice>();

    public DbSet<AssessInvoiceLine> AssessInvoiceLines => Set<AssessInvoiceLine>();

    public DbSet<AssessInvoicePayment> AssessInvoicePayments => Set<AssessInvoicePayment>();

    public DbSet<AssessInvoiceNumberCounter> AssessInvoiceNumberCounters => Set<AssessInvoiceNumberCounter>();

    public DbSet<AssessInvoiceTax> AssessInvoiceTaxes => Set<AssessInvoiceTax>();

    public DbSet<AssessStepUpCode> AssessStepUpCodes => Set<AssessStepUpCode>();

    public DbSet<AssessTaxRate> AssessTaxRates => Set<AssessTaxRate>();

    public DbSet<AssessSmsCreditEntry> AssessSmsCreditEntries => Set<AssessSmsCreditEntry>();

    public DbSet<AssessSeatPackPurchase> AssessSeatPackPurchases => Set<AssessSeatPackPurchase>();

    public DbSet<AssessBookingDiscount> AssessBookingDiscounts => Set<AssessBookingDiscount>();

    public DbSet<AssessBookingDiscountOffer> AssessBookingDiscountOffers => Set<AssessBookingDiscountOffer>();

    public DbSet<AssessBookingDiscountRedemption> AssessBookingDiscountRedemptions =>
        Set<AssessBookingDiscountRedemption>();

    /// <summary>
    /// Status-page sets, for components, incidents and their updates, daily uptime and
    /// subscriptions.
    /// </summary>
    public DbSet<StatusPageComponent> StatusPageComponents => Set<StatusPageComponent>();

    public DbSet<StatusIncident> StatusIncidents => Set<StatusIncident>();

    public DbSet<StatusIncidentComponent> StatusIncidentComponents => Set<StatusIncidentComponent>();

    public DbSet<StatusIncidentUpdate> StatusIncidentUpdates => Set<StatusIncidentUpdate>();

    public DbSet<StatusComponentDailyUptime> StatusComponentDailyUptimes => Set<StatusComponentDailyUptime>();

    public DbSet<StatusSubscription> StatusSubscriptions => Set<StatusSubscription>();

    /// <summary>
    /// Run a unit of work inside a database transaction, on the execution strategy (retry-safe).
    /// The transaction is fresh per attempt; tracked entities are cleared before each attempt.
    /// </summary>
    public Task ExecuteInTransactionAsync(
        Func<CancellationToken, Task> operation,
        CancellationToken cancellationToken = default)
    {
        // With a retrying strategy, a transaction the caller opens must sit inside ExecuteAsync.
        // On a transient failure the whole lambda runs again, including the operation, so the
        // operation must be safe to repeat.
        return Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            // Clearing also drops any entities the caller tracked before this call, including
            // pending unsaved changes. Without it, a retry could replay state left over from a
            // failed attempt.
            ChangeTracker.Clear();
            // If the operation or the commit throws, the await using disposes the uncommitted
            // transaction, which rolls it back.
            await using var transaction = await Database.BeginTransactionAsync(cancellationToken);

            // Writes happen only when the operation itself calls SaveChanges. Changes it tracks
            // but does not save are not written by the commit.
            await operation(cancellationToken);
            // The commit runs only after the operation completes without throwing.
            await transaction.CommitAsync(cancellationToken);
        });
    }

    /// <summary>
    /// Same, but first takes a transaction-scoped advisory lock keyed on <paramref name="lockKey"/>
    /// so concurrent work can't race.
    /// </summary>
    public Task ExecuteLockedAsync(
        string lockKey,
        Func<CancellationToken, Task> operation,
        CancellationToken cancellationToken = default)
    {
        // Retries repeat the lock acquisition as well, because each attempt runs in a new
        // transaction.
        return Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            // Cleared for the same reason as in the unlocked variant, so each attempt starts with
            // no tracked entities.
            ChangeTracker.Clear();
            await using var transaction = await Database.BeginTransactionAsync(cancellationToken);

            // Serialises work keyed on a string; the lock releases automatically with the transaction.
            await Database.ExecuteSqlInterpolatedAsync(
                $"SELECT pg_advisory_xact_lock(hashtextextended({lockKey}, 0))", cancellationToken);

            // The operation runs only once the lock is held. Its reads and writes are therefore
            // ordered after any other holder of the same key. Distinct keys that hash to the same
            // 64-bit value also wait on each other.
            await operation(cancellationToken);
            // Committing ends the transaction and releases the advisory lock. A rollback on
            // failure releases it too.
            await transaction.CommitAsync(cancellationToken);
        });
    }
}
