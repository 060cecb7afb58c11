/*
 * Lists the help content provider's articles for a school after the base class's access check; no
 * role or permission attribute is applied here.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Support;

namespace RennoRex.Controllers.School;

/// <summary>
/// Serves the help centre's articles.
/// </summary>
[Route("school/{schoolId:guid}/support/faq")]
public class SupportFaqController : SchoolScopedControllerBase
{
    private readonly IHelpContentProvider _helpContent;

    public SupportFaqController(IHelpContentProvider helpContent)
    {
        _helpContent = helpContent;
    }

    [HttpGet]
    public IActionResult List(Guid schoolId)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        // Projects each article to just Title and Body; the query is enumerated when the response
        // is written.
        var articles = _helpContent.GetArticles().Select(a => new HelpArticleDto(a.Title, a.Body));
        return Ok(articles);
    }
}

public record HelpArticleDto(string Title, string Body);
