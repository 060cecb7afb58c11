using System.Reflection;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using Velopack;
using Velopack.Sources;

namespace ZenbeZo.Desktop.Infrastructure;

// Keeps the app itself up to date, and does nothing else.
public sealed class UpdateService : ObservableObject
{
    public const string DefaultFeed = "https://updates.example/lite";

    public static UpdateService Current { get; } = new();

    public static Action? BeforeRestart { get; set; }

    readonly UpdateManager? _manager;
    UpdateInfo? _found;
    UpdateState _state;
    string _status;

    UpdateService()
    {
        // A non-empty environment value overrides the default feed; an empty one is ignored.
        var url = Environment.GetEnvironmentVariable("Lite__UpdateUrl");
        var feed = url is { Length: > 0 } ? url : DefaultFeed;
        try
        {
            // If the manager cannot be built, the service falls back to the not-installed state
            // rather than throwing during startup.
            _manager = new(new SimpleWebSource(feed), Options());
        }
        catch (Exception)
        {
            _manager = null;
        }

        if (_manager is not { IsInstalled: true })
        {
            _state = UpdateState.NotInstalled;
            _status = "This copy was not made by the installer, so updates are switched off.";
        }
        else
        {
            _state = UpdateState.Idle;
            _status = "";
        }
    }

    // On a Mac the channel is named from the process architecture, so an
    // install is pointed at the right release without guessing.
    static UpdateOptions? Options()
    {
        if (!OperatingSystem.IsMacOS()) return null;
        var arm = RuntimeInformation.ProcessArchitecture == Architecture.Arm64;
        return new UpdateOptions { ExplicitChannel = arm ? "osx-arm64" : "osx-x64" };
    }

    public string CurrentVersion => _manager?.CurrentVersion?.ToString()
        ?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "";

    public UpdateState State
    {
        get => _state;
        private set
        {
            if (Set(ref _state, value))
            {
                Raise(nameof(IsReady));
                Raise(nameof(CanCheck));
            }
        }
    }

    public string Status
    {
        get => _status;
        private set => Set(ref _status, value);
    }

    string _readyVersion = "";
    public string ReadyVersion
    {
        get => _readyVersion;
        private set => Set(ref _readyVersion, value);
    }

    public bool IsReady => _state == UpdateState.Ready;
    public bool CanCheck => _state is not (UpdateState.Checking or UpdateState.Downloading or UpdateState.Ready or UpdateState.NotInstalled);

    public event Action<string>? BecameReady;

    public async Task CheckAsync()
    {
        // A check is ignored while one is already running; Ready and UpToDate do not block a new
        // call.
        if (_manager is not { IsInstalled: true } || _state is UpdateState.Checking or UpdateState.Downloading) return;

        // An update that is already on disk is restarted into even when the
        // server cannot be reached.
        if (_manager.UpdatePendingRestart is { } pending)
        {
            MarkReady(pending.Version.ToString());
            return;
        }

        State = UpdateState.Checking;
        Status = "Looking for updates...";
        try
        {
            // Bounded, so a connection that stops answering cannot hold the
            // check open indefinitely.
            using var limit = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            // WaitAsync only stops waiting; the check underneath is not cancelled and may still
            // finish later.
            var found = await _manager.CheckForUpdatesAsync().WaitAsync(limit.Token);
            if (found is null)
            {
                State = UpdateState.UpToDate;
                Status = $"ZenbeZo {CurrentVersion} is the newest version.";
                return;
            }
            _found = found;

            State = UpdateState.Downloading;
            Status = $"Downloading version {found.TargetFullRelease.Version}...";
            // The download has no time limit, unlike the check.
            await _manager.DownloadUpdatesAsync(found);
            MarkReady(found.TargetFullRelease.Version.ToString());
        }
        catch (Exception)
        {
            State = UpdateState.Offline;
            Status = "Could not look for updates. Check that this computer is online, and try again later.";
        }
    }

    void MarkReady(string version)
    {
        ReadyVersion = version;
        State = UpdateState.Ready;
        Status = $"Version {version} is ready. Restart ZenbeZo to finish updating.";
        BecameReady?.Invoke(version);
    }

    public void RestartToUpdate()
    {
        if (_manager is null || _state != UpdateState.Ready) return;
        // After a restart only the pending update is known, because _found is filled in only by a
        // check run in this session.
        var release = _found?.TargetFullRelease ?? _manager.UpdatePendingRestart;
        if (release is null) return;
        // Runs before ApplyUpdatesAndRestart, which is expected to end the process.
        BeforeRestart?.Invoke();
        _manager.ApplyUpdatesAndRestart(release);
    }

    static bool _backgroundStarted;

    // Called once, after the first window has painted. Waiting a little keeps
    // "opened" fast, and a second caller cannot start a second schedule.
    public static async void StartBackgroundChecks()
    {
        // Unsynchronised, so a second caller is only kept out when it comes from the same thread.
        if (_backgroundStarted) return;
        _backgroundStarted = true;
        // A failed check does not break the loop, because CheckAsync catches its own errors.
        await Task.Delay(TimeSpan.FromSeconds(30));
        while (true)
        {
            await Current.CheckAsync();
            // A machine nobody shuts down still has to find a fix.
            await Task.Delay(TimeSpan.FromHours(6));
        }
    }

}
