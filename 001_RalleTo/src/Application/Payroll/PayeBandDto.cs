namespace RalleTo.Application.Payroll;

/// <summary>One PAYE band: up to and including <paramref name="UpperLimit"/> is taxed at <paramref name="RatePercent"/>. Null upper limit = top band.</summary>
public record PayeBandDto(decimal? UpperLimit, decimal RatePercent);
