namespace RalleTo.Application.Payroll;

/// <summary>
/// Pure date math for the pay-day reminder: given the configured pay day-of-month,
/// works out whether <c>today</c> falls inside a pay date's reminder window
/// (<c>payDate - reminderLeadDays .. payDate</c>) or is exactly a pay date.
/// Pure date arithmetic, no I/O.
/// </summary>
public static class PayrollScheduleDates
{
    /// <summary>
    /// Returns the pay day (this month's, last month's, or next month's occurrence) whose
    /// <c>[payDate - reminderLeadDays, payDate]</c> window contains <paramref name="today"/>,
    /// or <c>null</c>. DST is a non-issue -- everything is <c>DateOnly</c>, no instant math.
    /// </summary>
    public static DateOnly? FindMatchingWindow(DateOnly today, int payDayOfMonth, int reminderLeadDays)
    {
        // Candidates are checked last month first, so with lead days of 14 and pay day 1 only one
        // window can hold today, and it is returned.
        foreach (var payDate in Candidates(today, payDayOfMonth))
        {
            // Example: pay day 2, lead 5, today 29 January gives next month's 2 February, window
            // 28 January to 2 February, so today matches.
            var windowStart = payDate.AddDays(-reminderLeadDays);
            // Both ends are inclusive; with lead 0 the window is the pay date alone.
            if (today >= windowStart && today <= payDate) return payDate;
        }

        return null;
    }

    /// <summary>Returns the pay date whose exact date equals <paramref name="today"/>, or <c>null</c> if none does.</summary>
    public static DateOnly? FindExactMatch(DateOnly today, int payDayOfMonth)
    {
        // Only exact equality counts here; lead days play no part.
        foreach (var payDate in Candidates(today, payDayOfMonth))
            if (payDate == today) return payDate;

        return null;
    }

    /// <summary>
    /// The configured day-of-month in last, this and next month.
    /// </summary>
    private static IEnumerable<DateOnly> Candidates(DateOnly today, int payDayOfMonth)
    {
        // Three months cover any window that crosses a month boundary in either direction.
        for (var offset = -1; offset <= 1; offset++)
        {
            var month = today.AddMonths(offset);
            // The day must exist in every month, which the 1-28 cap in UpsertAsync guarantees for
            // saved settings.
            yield return new DateOnly(month.Year, month.Month, payDayOfMonth);
        }
    }
}
