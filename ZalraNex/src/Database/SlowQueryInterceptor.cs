/*
 * Hooks into Entity Framework Core command execution and writes a warning log entry for any
 * database command whose measured duration exceeds a threshold fixed at construction. Each of the
 * six completed-command hooks passes the command and its timing to one shared check. The hooks
 * cover readers, non-queries and scalars, each in sync and async form. Each one then returns the
 * base implementation's result, so results pass through unchanged.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;

namespace ZalraNex.Database;

/// <summary>
/// Logs a warning for every command that takes longer than the threshold, with its duration and
/// text. Commands are not changed or stopped.
/// </summary>
public class SlowQueryInterceptor : DbCommandInterceptor
{
    private readonly ILogger<SlowQueryInterceptor> _logger;
    /// <summary>
    /// Compared against each command's duration; with a zero threshold every command that takes any
    /// measurable time is logged.
    /// </summary>
    private readonly TimeSpan _threshold;

    public SlowQueryInterceptor(ILogger<SlowQueryInterceptor> logger, TimeSpan threshold)
    {
        _logger = logger;
        _threshold = threshold;
    }

    public override DbDataReader ReaderExecuted(DbCommand command, CommandExecutedEventData eventData, DbDataReader result)
    {
        Check(command, eventData);
        return base.ReaderExecuted(command, eventData, result);
    }

    public override ValueTask<DbDataReader> ReaderExecutedAsync(DbCommand command, CommandExecutedEventData eventData, DbDataReader result, CancellationToken cancellationToken = default)
    {
        Check(command, eventData);
        return base.ReaderExecutedAsync(command, eventData, result, cancellationToken);
    }

    public override int NonQueryExecuted(DbCommand command, CommandExecutedEventData eventData, int result)
    {
        Check(command, eventData);
        return base.NonQueryExecuted(command, eventData, result);
    }

    public override ValueTask<int> NonQueryExecutedAsync(DbCommand command, CommandExecutedEventData eventData, int result, CancellationToken cancellationToken = default)
    {
        Check(command, eventData);
        return base.NonQueryExecutedAsync(command, eventData, result, cancellationToken);
    }

    public override object? ScalarExecuted(DbCommand command, CommandExecutedEventData eventData, object? result)
    {
        Check(command, eventData);
        return base.ScalarExecuted(command, eventData, result);
    }

    public override ValueTask<object?> ScalarExecutedAsync(DbCommand command, CommandExecutedEventData eventData, object? result, CancellationToken cancellationToken = default)
    {
        Check(command, eventData);
        return base.ScalarExecutedAsync(command, eventData, result, cancellationToken);
    }

    private void Check(DbCommand command, CommandExecutedEventData eventData)
    {
        // Strictly greater: with a 500 ms threshold a command of exactly 500 ms is not logged,
        // while one of 501.7 ms is logged as 501, since the cast to long truncates.
        if (eventData.Duration > _threshold)
        {
            // The named placeholders become structured properties of the log entry as well as
            // parts of its message.
            _logger.LogWarning("Slow query ({ElapsedMs} ms): {CommandText}", (long)eventData.Duration.TotalMilliseconds, command.CommandText);
        }
    }
}
