using System.Runtime.CompilerServices;

namespace RalleTo.Application.Assess;

/// <summary>Works out which start times are free to book, from a owner's weekly
/// hours, the sittings already taken, and the buffers around them. Pure maths with
/// no clock and no database.</summary>
public static class AssessBookingSlots
{
    /// <summary>A time zone by id, falling back to UTC on any platform that does not
    /// carry a requested one.</summary>
    public static TimeZoneInfo Zone(string id)
    {
        // A blank id resolves to "Africa/Accra", not UTC. Only an id that is given but not found,
        // or is invalid, falls back to UTC.
        try { return TimeZoneInfo.FindSystemTimeZoneById(string.IsNullOrWhiteSpace(id) ? "Africa/Accra" : id); }
        catch (TimeZoneNotFoundException) { return TimeZoneInfo.Utc; }
        catch (InvalidTimeZoneException) { return TimeZoneInfo.Utc; }
    }

    /// <summary>Whether a time zone id is one this platform actually carries.</summary>
    public static bool IsKnownZone(string id)
    {
        // Unlike Zone, a blank id counts as unknown here rather than picking a default.
        if (string.IsNullOrWhiteSpace(id)) return false;
        // The zone is looked up only to see whether the lookup throws, and the result is thrown
        // away.
        try { TimeZoneInfo.FindSystemTimeZoneById(id); return true; }
        catch (TimeZoneNotFoundException) { return false; }
        catch (InvalidTimeZoneException) { return false; }
    }

    /// <summary>The instant for a local date and a minute of that day.</summary>
    public static DateTimeOffset At(DateOnly date, int minute, TimeZoneInfo zone)
    {
        // The minute counts from local midnight. AddMinutes rolls past 1440 into the next date
        // instead of failing.
        var local = date.ToDateTime(TimeOnly.MinValue).AddMinutes(minute);
        // A start time that falls in a daylight saving gap has no offset, so it
        // resolves forward rather than throwing.
        if (zone.IsInvalidTime(local)) local = local.AddHours(1);
        // The offset is read after the gap shift, so it belongs to the adjusted time. For an
        // ambiguous fall-back time, .NET returns the standard offset.
        var offset = zone.GetUtcOffset(local);
        return new DateTimeOffset(local, offset);
    }

    /// <summary>
    /// The start times that can be booked in [from, to]. A slot qualifies when it
    /// fits inside a window, clears every sitting already taken by its duration plus
    /// the cleanup buffer, and sits inside the booking window.
    /// </summary>
    public static IReadOnlyList<DateTimeOffset> Free(
        DateOnly from, DateOnly to,
        int durationMinutes, int bufferMinutes, int stepMinutes,
        IReadOnlyList<BookingWindow> windows,
        IReadOnlyList<BookingBusy> busy,
        TimeZoneInfo zone,
        DateTimeOffset now, int minNoticeHours, int maxAdvanceDays)
    {
        var taken = new List<DateTimeOffset>();
        // A zero or negative step would never advance the minute loop, so it returns an empty list
        // along with a bad duration or a reversed range.
        if (durationMinutes <= 0 || stepMinutes <= 0 || to < from) return taken;

        // Both bounds are inclusive. A slot exactly at now plus the notice, or exactly at now plus
        // the advance, is still offered.
        var notBefore = now.AddHours(minNoticeHours);
        var notAfter = now.AddDays(maxAdvanceDays);

        for (var day = from; day <= to; day = day.AddDays(1))
        {
            var dow = (int)day.DayOfWeek; // DayOfWeek: 0 = Sunday, matching the window entity
            foreach (var window in windows.Where(w => w.DayOfWeek == dow).OrderBy(w => w.StartMinute))
            {
                // The whole sitting must end by EndMinute. For a window of 540 to 720, a duration
                // of 60 and a step of 30, the starts are 540, 570, 600, 630 and 660.
                for (var minute = window.StartMinute; minute + durationMinutes <= window.EndMinute; minute += stepMinutes)
                {
                    var begins = At(day, minute, zone);
                    if (begins < notBefore || begins > notAfter) continue;

                    var ends = begins.AddMinutes(durationMinutes);
                    // The cleanup buffer shapes availability too, so a back to back
                    // booking is simply never offered rather than failing at the last
                    // second when the customer picks it.
                    var blockedUntil = ends.AddMinutes(Math.Max(0, bufferMinutes));

                    // This is a half-open overlap test. A busy block ending exactly at begins does
                    // not clash. The buffer pads only after the slot, so a busy block starting at
                    // blockedUntil is also allowed.
                    var clashes = busy.Any(b => begins < b.Until && b.From < blockedUntil);
                    if (clashes) continue;

                    taken.Add(begins);
                }
            }
        }

        // De-duplicated and ordered, so overlapping windows on the same day cannot
        // offer the same time twice.
        return taken.Distinct().OrderBy(s => s).ToList();
    }

    /// <summary>Whether a previously offered slot is still bookable. Asked again at
    /// the moment of booking, so a slot taken in the gap cannot be double-booked.</summary>
    public static bool IsFree(
        DateTimeOffset start,
        int durationMinutes, int bufferMinutes, int stepMinutes,
        IReadOnlyList<BookingWindow> windows,
        IReadOnlyList<BookingBusy> busy,
        TimeZoneInfo zone,
        DateTimeOffset now, int minNoticeHours, int maxAdvanceDays)
    {
        // The date is taken in the owner's zone so that Free scans the local day the slot belongs
        // to, not the UTC day.
        var local = TimeZoneInfo.ConvertTime(start, zone);
        var day = DateOnly.FromDateTime(local.DateTime);
        var any = Free(day, day, durationMinutes, bufferMinutes, stepMinutes,
            windows, busy, zone, now, minNoticeHours, maxAdvanceDays);
        // The match must be the exact same instant. A start that is off the step grid or outside
        // every window is never free, even if nothing is booked then.
        return any.Any(s => s == start);
    }
}
