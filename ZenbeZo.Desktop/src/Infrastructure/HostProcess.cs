using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;

namespace ZenbeZo.Desktop.Infrastructure;

/// <summary>
/// ZenbeZo's engine, the Lite host shipped beside the app, run as a child process. It is ready
/// once its /health answers, and it is stopped when this is disposed.
/// </summary>
public sealed class HostProcess : IDisposable
{
    private const string ExecutableName = "ZenbeZo.Host.exe";
    private const string HealthUrl = "http://127.0.0.1:5187/health";
    private static readonly TimeSpan StartLimit = TimeSpan.FromSeconds(60);
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(2) };

    private Process? _process;

    public async Task StartAsync(CancellationToken ct)
    {
        // A retry reuses an engine that is still running, so two never fight over the port.
        if (_process is null || _process.HasExited)
        {
            var path = Path.Combine(AppContext.BaseDirectory, ExecutableName);
            if (!File.Exists(path))
                throw new FileNotFoundException("ZenbeZo's engine is missing from this copy. Install ZenbeZo again.", path);
            _process?.Dispose();
            _process = Process.Start(new ProcessStartInfo(path)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = AppContext.BaseDirectory,
            });
        }

        var deadline = DateTime.UtcNow + StartLimit;
        while (!await AnswersAsync(ct))
        {
            if (_process is null || _process.HasExited)
                throw new InvalidOperationException("ZenbeZo's engine stopped while starting. Press Retry.");
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException("ZenbeZo's engine did not answer in time. Press Retry.");
            await Task.Delay(250, ct);
        }
    }

    private static async Task<bool> AnswersAsync(CancellationToken ct)
    {
        try
        {
            using var response = await Http.GetAsync(HealthUrl, ct);
            return response.IsSuccessStatusCode;
        }
        catch (HttpRequestException) { return false; }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested) { return false; }
    }

    public void Dispose()
    {
        try
        {
            if (_process is { HasExited: false }) _process.Kill(entireProcessTree: true);
        }
        catch (Exception e) when (e is InvalidOperationException or Win32Exception) { }
        _process?.Dispose();
        _process = null;
    }
}
