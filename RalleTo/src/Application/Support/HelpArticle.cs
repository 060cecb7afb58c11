/*
 * Positional record holding a title and body; equality compares both values.
 */
namespace RalleTo.Application.Support;

public record HelpArticle(string Title, string Body);
