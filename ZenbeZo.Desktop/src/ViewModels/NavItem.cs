/*
 * A navigation entry whose Create builds its screen; displays as Title.
 */
namespace ZenbeZo.Desktop.ViewModels;

    public sealed record NavItem(string Title, Func<object> Create, string Group = "", string Glyph = "")
    {
        public override string ToString() => Title;
    }
