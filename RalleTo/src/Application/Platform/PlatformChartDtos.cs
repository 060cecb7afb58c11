/*
 * Record shapes for chart points keyed by date bucket, with integer or money values.
 */
namespace RalleTo.Application.Platform;

public record ChartPointDto(DateOnly Bucket, int Value);
public record MoneyChartPointDto(DateOnly Bucket, decimal Value);
