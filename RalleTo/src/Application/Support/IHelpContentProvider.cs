namespace RalleTo.Application.Support;

/// <summary>
/// Help content source for both the support assistant and the Help center.
/// </summary>
public interface IHelpContentProvider
{
    /// <summary>The flattened help text fed to the support assistant.</summary>
    string GetAllContent();
    /// <summary>Structured articles (grouped by section) for the app's Help center.</summary>
    IReadOnlyList<HelpArticle> GetArticles();
}
