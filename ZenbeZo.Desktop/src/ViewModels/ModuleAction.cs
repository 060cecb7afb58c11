using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenbeZo.Desktop.Infrastructure;

namespace ZenbeZo.Desktop.ViewModels;

// One toolbar/row action a module offers. [Command] runs without a row and is only
// enabled when the action needs none; [RowCommand] runs on a given row.
// A split action carries [Choices].
public sealed class ModuleAction
{
    public ModuleAction(string title, bool row, Func<Row?, Task> run,
        Func<Row, bool>? predicate = null, bool main = false,
        IReadOnlyList<ModuleAction>? sub = null)
    {
        Title = title;
        NeedsRow = row;
        Primary = main;
        Choices = sub ?? Array.Empty<ModuleAction>();
        // A row-needing action gets a command that is never enabled here, so it runs only through
        // RowCommand.
        Command = new AsyncCommand(() => run(null), () => !row);
        // The same run is used for both commands; through this one it always receives a non-null
        // row.
        RowCommand = new RowCommand(run, predicate);
    }

    public string Title { get; }
    public bool NeedsRow { get; }
    public bool Primary { get; }
    public IReadOnlyList<ModuleAction> Choices { get; }
    public bool HasChoices => Choices.Count > 0;
    public AsyncCommand Command { get; }
    public RowCommand RowCommand { get; }

    // A split toolbar control lists its items as "Title" lines.
    public override string ToString() => Title;
}

// A toolbar action that runs on the table's selected rows.
public sealed class ModuleBulkAction
{
    public ModuleBulkAction(string title, Func<IReadOnlyList<Row>, Task> run, bool danger = false)
    {
        Title = title;
        Danger = danger;
        _run = run;
    }

    private readonly Func<IReadOnlyList<Row>, Task> _run;

    public string Title { get; }
    public bool Danger { get; }

    // Reads `table.SelectedRows` when it runs.
    public AsyncCommand Command { get; private set; } = null!;

    /// <summary>
    /// Command stays null until Bind runs, so Bind must be called before the toolbar uses it.
    /// </summary>
    internal void Bind(ModuleViewModel table) =>
        Command = new AsyncCommand(() => _run(table.SelectedRows));

    // A split action lists its bulk items as "Title" lines.
    public override string ToString() => Title;
}
