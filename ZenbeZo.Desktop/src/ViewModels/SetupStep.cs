using System.Windows;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

/// <summary>
/// One of the steps it takes to get a school's first report card out, as the setup
/// guide's list shows it: the step's number until it is done, then a tick; and the
/// rule and the light beside the step.
/// </summary>
public sealed class SetupStep : ObservableObject
{
    private bool _done;
    private bool _current;
    private bool _leftLit;

    /// <summary>What there is to read about the step; empty for one with nothing behind it.</summary>
    public string Description { get; init; } = "";

    public SetupStep(int number, string title)
    {
        Number = number;
        Title = title;
    }

    /// <summary>The step's place in the list.</summary>
    public int Number { get; }

    public string Title { get; }

    /// <summary>The first step has no rule above it; the last has none below it.</summary>
    public bool IsFirst { get; init; }
    public bool IsLast { get; init; }

    /// <summary>The light in the rule above this step.</summary>
    public bool LeftLit
    {
        get => _leftLit;
        // LeftLit is set from outside, as the light above depends on the step before this one.
        set => Set(ref _leftLit, value);
    }

    /// <summary>The light in the rule below this step: it comes on once this step is done.</summary>
    public bool RightLit => _done;

    public bool Done
    {
        get => _done;
        // Mark and RightLit both come from Done, so both must be raised when it changes.
        set { if (Set(ref _done, value)) { Raise(nameof(Mark)); Raise(nameof(RightLit)); } }
    }

    /// <summary>The step this user is on now.</summary>
    public bool IsCurrent
    {
        get => _current;
        set => Set(ref _current, value);
    }

    /// <summary>The step's number while it is not done, and the app's font's own tick once it is.</summary>
    public string Mark => _done ? "\uE73E" : Number.ToString();

    /// <summary>Said to someone who cannot see the tick or the shade: that this one is done or not.</summary>
    public string StatusText => _done ? "done" : "not done yet";

    /// <summary>
    /// Built from the number, title and state, so a screen reader reading the item hears whether
    /// the step is done.
    /// </summary>
    public override string ToString() => $"Step {Number}: {Title}, {(_done ? "done" : "not done yet")}";
}
