namespace ZenbeZo.Desktop.ViewModels;

// One entry of a module's search choices: [Index] is the search column to filter on.
public sealed record SearchField(string Label, int Index)
{
    /// <summary>
    /// Controls that show the item as text display the label.
    /// </summary>
    public override string ToString() => Label;
}
