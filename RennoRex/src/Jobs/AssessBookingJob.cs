using RalleTo.Application.Assess;

namespace RennoRex.Jobs;

/// <summary>
/// The booking worker round: release expired, unpaid holds, send the due appointment
/// reminders, and chase bookings that are still unpaid.
/// </summary>
public class AssessBookingJob
{
    private readonly IAssessBookingService _bookings;
    private readonly ILogger<AssessBookingJob> _logger;

    public AssessBookingJob(IAssessBookingService bookings, ILogger<AssessBookingJob> logger)
    {
        _bookings = bookings;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        // The three steps run in sequence, and a throw in any one of them skips the later ones for
        // this run.
        var expired = await _bookings.ExpireHoldsAsync(cancellationToken);
        var reminded = await _bookings.SendDueRemindersAsync(cancellationToken);
        var chased = await _bookings.SendPaymentRemindersAsync(cancellationToken);
        // A quiet round writes nothing, so the log only records runs that changed something.
        if (expired > 0 || reminded > 0 || chased > 0)
        {
            _logger.LogInformation(
                "Assess bookings: released {Expired} unpaid hold(s), sent {Reminded} appointment reminder(s) and {Chased} payment reminder(s).",
                expired, reminded, chased);
        }
    }
}
