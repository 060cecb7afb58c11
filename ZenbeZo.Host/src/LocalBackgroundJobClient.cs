using Hangfire;
using Hangfire.Common;
using Hangfire.States;

namespace ZenbeZo.Host;

/// <summary>
/// Runs the portal's background jobs in this process, each in its own service scope, instead of
/// handing them to a job server. A scheduled job waits for its time; nothing survives a restart.
/// </summary>
public sealed class LocalBackgroundJobClient(IServiceScopeFactory scopes, TimeProvider time, ILogger<LocalBackgroundJobClient> logger)
    : IBackgroundJobClient
{
    public string Create(Job job, IState state)
    {
        var id = Guid.NewGuid().ToString("N");
        var delay = state is ScheduledState scheduled
            ? new DateTimeOffset(scheduled.EnqueueAt, TimeSpan.Zero) - time.GetUtcNow()
            : TimeSpan.Zero;

        _ = Task.Run(async () =>
        {
            if (delay > TimeSpan.Zero)
            {
                await Task.Delay(delay);
            }

            await RunAsync(id, job);
        });

        return id;
    }

    /// <summary>A job already handed to the thread pool cannot be moved to another state.</summary>
    public bool ChangeState(string jobId, IState state, string? expectedState) => false;

    private async Task RunAsync(string id, Job job)
    {
        try
        {
            await using var scope = scopes.CreateAsyncScope();
            var target = job.Method.IsStatic ? null : ActivatorUtilities.GetServiceOrCreateInstance(scope.ServiceProvider, job.Type);
            var parameters = job.Method.GetParameters();
            var arguments = job.Args.Select((value, i) => parameters[i].ParameterType == typeof(CancellationToken) ? CancellationToken.None : value).ToArray();

            if (job.Method.Invoke(target, arguments) is Task task)
            {
                await task;
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Background job {JobId} ({Type}.{Method}) failed.", id, job.Type.Name, job.Method.Name);
        }
    }
}
