/*
 * Defines the shared plumbing for screens: result records, property-change notification, and two
 * command types. Both commands route CanExecuteChanged through CommandRequery to WPF's global
 * CommandManager event. Bound buttons therefore re-poll CanExecute only when WPF suggests it or
 * Invalidate is called. AsyncCommand blocks re-entry with a running flag. ScreenViewModel clears
 * Error and wraps an action in the Busy flag.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenbeZo.Desktop.Infrastructure;

public sealed record SecurityInfo(int ActiveOwners, bool HasSecondOwner, bool AuditIntact,
    long AuditEntries, long? AuditBrokenAt);

public sealed record AuditCheck(bool Intact, long Entries, long? BrokenAtSequence, string Reason);

public sealed record SetupResult(string RecoveryKey, Guid SchoolId, Guid OwnerUserId);

/// <summary>
/// Version is read from and written to the JSON property "appVersion".
/// </summary>
public sealed record StatusInfo(string Status, [property: System.Text.Json.Serialization.JsonPropertyName("appVersion")] string Version);

/// <summary>Exposes WPF's command manager requery event.</summary>
public static class CommandRequery
{
    public static event EventHandler? Suggested
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public static void Invalidate() => CommandManager.InvalidateRequerySuggested();
}

public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        // An equal value returns false without raising PropertyChanged, so callers can chain
        // dependent notifications only on real changes.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        return true;
    }

    protected void Raise([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

public sealed class RelayCommand(Action<object?> run, Func<object?, bool>? can = null) : ICommand
{
    private readonly Action<object?> _run = run;
    private readonly Func<object?, bool>? _can = can;

    public RelayCommand(Action run, Func<bool>? can = null)
        : this(_ => run(), can is null ? null : _ => can()) { }
    public event EventHandler? CanExecuteChanged { add => CommandRequery.Suggested += value; remove => CommandRequery.Suggested -= value; }
    public bool CanExecute(object? parameter) => _can?.Invoke(parameter) ?? true;
    public void Execute(object? parameter) => _run(parameter);
}

/// <summary>Async button work that cannot be started again while it is still running.</summary>
public sealed class AsyncCommand(Func<Task> run, Func<bool>? can = null) : ICommand
{
    private readonly Func<Task> _run = run;
    private readonly Func<bool>? _can = can;
    private bool _running;

    public event EventHandler? CanExecuteChanged { add => CommandRequery.Suggested += value; remove => CommandRequery.Suggested -= value; }
    public bool IsRunning => _running;
    public bool CanExecute(object? parameter) => !_running && (_can?.Invoke() ?? true);
    public async void Execute(object? parameter)
    {
        // This stops a second start while the first is still awaited, for example from a double
        // click.
        if (!CanExecute(parameter)) return;
        _running = true;
        // Invalidating after setting the flag makes bound buttons re-query and disable right away.
        CommandRequery.Invalidate();
        try { await _run(); }
        finally { _running = false; CommandRequery.Invalidate(); }
    }
}

public abstract class ScreenViewModel : ObservableObject
{
    private string _error = "";
    private bool _busy;

    public string Error
    {
        get => _error;
        // HasError is derived from _error, so its notification is raised here.
        set { if (Set(ref _error, value)) Raise(nameof(HasError)); }
    }
    public bool HasError => _error.Length > 0;
    public bool Busy { get => _busy; set => Set(ref _busy, value); }

    protected async Task RunAsync(Func<Task> action)
    {
        // The old error is cleared before each run. Busy is reset in finally even when the action
        // throws, but Error is not set here.
        Error = ""; Busy = true;
        try { await action(); }
        finally { Busy = false; }
    }
}
