using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using EvvoRix.Push;

namespace RennoRex.Jobs
{
    /// <summary>
    /// Sends teachers a short heads-up a few minutes before a timetable slot they teach starts.
    ///
    /// Each tick reads today's slots that have a teacher. It groups them per teacher into runs of
    /// back-to-back periods and keeps only the first slot of each run whose reminder falls inside
    /// the upcoming poll window (i.e. whose period starts between now + the lead time and now +
    /// the lead time + the poll interval). Delivery is subject to a per-school
    /// (<c>ClassReminderPushEnabled</c> / <c>ClassReminderSmsEnabled</c>) flag and the individual
    /// slot/date dedup against <see cref="TimetableSlotAlertLog"/>. Sent push-first with an SMS
    /// fallback.
    /// </summary>
    public class TimetableClassReminderJob
    {
        /// <summary>Minutes before the period start at which the reminder is sent.</summary>
        private const int LeadMinutes = 5;

        /// <summary>Poll interval — the cron cadence that keeps the job ticking.</summary>
        private static readonly TimeSpan PollInterval = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Maximum gap between the end of one period and the start of the next for them to count as
        /// back-to-back within a single run (only the first class of the run gets a reminder).
        /// </summary>
        private static readonly TimeSpan MaxGapWithinRun = TimeSpan.FromMinutes(5);

        private readonly IApplicationDbContext _db;
        private readonly IPushDeviceService _pushDevices;
        private readonly IPushSender _pushSender;
        private readonly IBackgroundJobClient _backgroundJobs;
        private readonly ILogger<TimetableClassReminderJob> _logger;

        public TimetableClassReminderJob(
            IApplicationDbContext db,
            IPushDeviceService pushDevices,
            IPushSender pushSender,
            IBackgroundJobClient backgroundJobs,
            ILogger<TimetableClassReminderJob> logger)
        {
            _db = db;
            _pushDevices = pushDevices;
            _pushSender = pushSender;
            _backgroundJobs = backgroundJobs;
            _logger = logger;
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            var now = DateTimeOffset.UtcNow;
            // Times are taken from UTC, so period times, today and the day of week are all
            // compared as UTC values.
            var nowTime = TimeOnly.FromDateTime(now.DateTime);
            var today = DateOnly.FromDateTime(now.DateTime);
            var dayOfWeek = (int)now.DayOfWeek;
            // TimeOnly.Add wraps past midnight, so near 23:55 the window end becomes earlier than
            // nowTime and the window check matches nothing.
            var windowEnd = nowTime.Add(PollInterval);

            var scheduledSlots = await _db.TimetableSlots
                .Where(s => s.DayOfWeek == dayOfWeek && s.ClassSubject.TeacherId != null)
                .Select(s => new
                {
                    s.Id,
                    s.SchoolId,
                    TeacherId = s.ClassSubject.TeacherId!.Value,
                    s.ClassRoomId,
                    ClassName = s.ClassRoom.ClassName!,
                    SubjectName = s.ClassSubject.Subject.SubjectName!,
                    PeriodStart = s.TimetablePeriod.StartTime,
                    PeriodEnd = s.TimetablePeriod.EndTime
                })
                .ToListAsync(cancellationToken);

            // Group the slots per teacher and find back-to-back runs: a class gets its own reminder
            // only when it is the first period of a run, i.e. the gap since the previous period's
            // end is more than MaxGapWithinRun.
            var firing = scheduledSlots
                .GroupBy(s => s.TeacherId)
                .SelectMany(teacherSlots =>
                {
                    // Sorting by start lets the gap check compare each period only with the one
                    // before it. The check assumes a teacher's periods do not overlap; overlapping
                    // periods give a negative gap and join the same run.
                    var ordered = teacherSlots.OrderBy(s => s.PeriodStart).ToList();
                    var runStarts = new List<(Guid Id, Guid SchoolId, Guid TeacherId, Guid ClassRoomId, string ClassName, string SubjectName, TimeOnly PeriodStart)>();
                    for (var i = 0; i < ordered.Count; i++)
                    {
                        // Worked example: 09:00–09:45, then 09:50 gives a 5-minute gap, which is
                        // not greater than MaxGapWithinRun, so it joins the run. 09:55 gives a
                        // 10-minute gap and starts a new run with its own reminder.
                        if (i == 0 || ordered[i].PeriodStart - ordered[i - 1].PeriodEnd > MaxGapWithinRun)
                        {
                            runStarts.Add((ordered[i].Id, ordered[i].SchoolId, ordered[i].TeacherId, ordered[i].ClassRoomId,
                                ordered[i].ClassName, ordered[i].SubjectName, ordered[i].PeriodStart));
                        }
                    }
                    return runStarts;
                })
                .Where(s =>
                {
                    // The boundary is the moment the reminder is due. It must fall in [now, now +
                    // PollInterval) so that consecutive ticks cover each boundary once. Example:
                    // now 08:50 gives a window of 08:50–08:55, so a 08:58 period (boundary 08:53)
                    // fires on this tick.
                    var boundary = s.PeriodStart.AddMinutes(-LeadMinutes);
                    return boundary >= nowTime && boundary < windowEnd;
                })
                .ToList();

            // A tick with nothing due still counts as a healthy run.
            if (firing.Count == 0)
            {
                await WorkerHealthRecorder.RecordAsync(_db, "TimetableClassReminderJob", succeeded: true, cancellationToken: cancellationToken);
                return;
            }

            var slotIds = firing.Select(s => s.Id).ToList();
            var alreadyNotified = await _db.TimetableSlotAlertLogs
                .Where(a => slotIds.Contains(a.TimetableSlotId) && a.Date == today)
                .Select(a => a.TimetableSlotId)
                .ToListAsync(cancellationToken);
            // Dedup is per slot and date. A slot already logged today is skipped even if a later
            // tick's window would match it again.
            var alreadyNotifiedSet = alreadyNotified.ToHashSet();

            // Per-school feature flags, read once per distinct school involved this tick.
            var schoolIds = firing.Select(s => s.SchoolId).Distinct().ToList();
            var schoolsById = await _db.Schools
                .Where(s => schoolIds.Contains(s.Id))
                .Select(s => new { s.Id, s.ClassReminderPushEnabled, s.ClassReminderSmsEnabled })
                .ToDictionaryAsync(s => s.Id, cancellationToken);

            var sent = 0;
            foreach (var slot in firing)
            {
                if (alreadyNotifiedSet.Contains(slot.Id)) continue;
                // Slots whose school row is missing are skipped rather than failing the tick.
                if (!schoolsById.TryGetValue(slot.SchoolId, out var school)) continue;
                // Schools with both channels off get nothing and no log row, so the reminder can
                // still fire if a flag is enabled before the window passes.
                if (!school.ClassReminderPushEnabled && !school.ClassReminderSmsEnabled) continue;

                try
                {
                    await SendReminderAsync(
                        slot.SchoolId,
                        slot.TeacherId,
                        slot.Id,
                        slot.ClassRoomId,
                        slot.ClassName,
                        slot.SubjectName,
                        school.ClassReminderPushEnabled,
                        school.ClassReminderSmsEnabled,
                        cancellationToken);

                    // The log row is written only after SendReminderAsync returns without
                    // throwing. A failure leaves no row, so a later tick whose window covers the
                    // slot can try again. A return with nothing sent, such as no active teacher
                    // user, is still logged.
                    _db.TimetableSlotAlertLogs.Add(new TimetableSlotAlertLog
                    {
                        SchoolId = slot.SchoolId,
                        TimetableSlotId = slot.Id,
                        Date = today
                    });
                    // Each slot is saved on its own, so one failing slot does not undo the log
                    // rows of slots already sent.
                    await _db.SaveChangesAsync(cancellationToken);
                    sent++;
                }
                catch (Exception ex)
                {
                    // The exception is swallowed so the other slots in this tick are still
                    // processed, and the slot's unsaved rows are dropped so their saves do not fail.
                    _logger.LogError(ex, "TimetableClassReminderJob failed for slot {SlotId}", slot.Id);
                    _db.ChangeTracker.Clear();
                }
            }

            if (sent > 0)
                _logger.LogInformation("TimetableClassReminderJob sent {Count} class reminder(s).", sent);

            await WorkerHealthRecorder.RecordAsync(_db, "TimetableClassReminderJob", succeeded: true, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Push-first with an SMS fallback. Enqueues at most one delivery — never both, so a
        /// teacher who received the app notification is not also texted. If the school has push
        /// enabled and the teacher has at least one push-registered device, the push is sent and
        /// SMS is skipped; SMS is enqueued only when push is disabled for the school, or the
        /// teacher's SchoolUser has no registered device.
        /// </summary>
        private async Task SendReminderAsync(
            Guid schoolId,
            Guid teacherId,
            Guid timetableSlotId,
            Guid classRoomId,
            string className,
            string subjectName,
            bool pushEnabled,
            bool smsEnabled,
            CancellationToken cancellationToken)
        {
            var teacherUser = await _db.SchoolUsers
                .FirstOrDefaultAsync(u => u.SchoolId == schoolId && u.StaffId == teacherId && u.IsActive, cancellationToken);
            // With no active SchoolUser for the teacher at this school, there is no one to reach,
            // and the caller still records the slot as notified.
            if (teacherUser == null) return;

            var reachedByPush = false;
            if (pushEnabled)
            {
                var tokens = await _pushDevices.GetActiveTokensForSchoolUserAsync(teacherUser.Id, cancellationToken);
                if (tokens.Count > 0)
                {
                    var rejected = await _pushSender.SendAsync(tokens, "class_starting_soon", new Dictionary<string, string>
                    {
                        ["timetableSlotId"] = timetableSlotId.ToString(),
                        ["classRoomId"] = classRoomId.ToString(),
                        ["subjectName"] = subjectName,
                        ["className"] = className,
                        ["leadMinutes"] = LeadMinutes.ToString()
                    }, cancellationToken);
                    // Tokens the sender rejects are deactivated so later sends skip them.
                    await _pushDevices.DeactivateTokensAsync(rejected, cancellationToken);

                    // Push counts as reaching the teacher once a send was attempted to at least
                    // one token, even if some or all were rejected. SMS is then not used.
                    reachedByPush = true;
                }
            }

            if (!reachedByPush && smsEnabled && !string.IsNullOrWhiteSpace(teacherUser.PhoneNumber))
            {
                var message = $"Reminder: your {subjectName} class with {className} starts in {LeadMinutes} minutes.";
                // The SMS goes through a separate Hangfire job with CancellationToken.None, so
                // cancelling this tick does not cancel a text that has already been queued.
                _backgroundJobs.Enqueue<ISchoolSmsService>(sms => sms.SendAsync(
                    schoolId, teacherUser.PhoneNumber!, message, "Class Reminder", CancellationToken.None));
            }
        }
    }
}
