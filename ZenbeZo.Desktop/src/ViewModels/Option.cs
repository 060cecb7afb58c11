namespace ZenbeZo.Desktop.ViewModels;

/// <summary>A choice: the value sent to Renvovex and the words the person reads.</summary>
public sealed record Option(string Id, string Name)
{
    /// <summary>
    /// Combo boxes and lists show the name, while the id stays the value that is sent.
    /// </summary>
    public override string ToString() => Name;
}
