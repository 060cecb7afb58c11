using System;

namespace RalleTo.Application.Assess
{
    public class AssessDashboardResultDto
    {
        public Guid Id { get; init; }
        public Guid SittingId { get; init; }
        public string SittingTitle { get; init; } = string.Empty;
        public string CandidateName { get; init; } = string.Empty;
        /// <summary>
        /// Nullable, so a result row can exist with no score value at all.
        /// </summary>
        public double? ScorePercent { get; init; }
        public DateTimeOffset SubmittedAt { get; init; }
    }

    /// <summary>
    /// Pairs a calendar date, which carries no time of day or offset, with an integer count for
    /// that date.
    /// </summary>
    public class AssessDashboardDayDto
    {
        public DateOnly Date { get; init; }
        public int Count { get; init; }
    }
}
