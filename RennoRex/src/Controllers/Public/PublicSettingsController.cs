/*
 * Returns three contact details for the public site. Each comes from the stored app information,
 * and only when that is null does it fall back to the matching key in the App section of
 * configuration.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;

namespace RennoRex.Controllers.Public;

[ApiController]
[Route("public/settings")]
public class PublicSettingsController : ControllerBase
{
    private readonly IAppInformationService _appInfo;
    private readonly IConfiguration _config;

    public PublicSettingsController(IAppInformationService appInfo, IConfiguration config)
    {
        _appInfo = appInfo;
        _config = config;
    }

    // Unauthenticated because the public landing page calls it before any session exists. Only three public contact details are returned.
    [HttpGet]
    [AllowAnonymous]
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        // Only null triggers the fallback; an empty stored string is returned as is rather than
        // replaced by the configured value.
        var email = await _appInfo.GetStringAsync("ContactEmail", cancellationToken) ?? _config["App:ContactEmail"];
        var whatsapp = await _appInfo.GetStringAsync("ContactWhatsApp", cancellationToken) ?? _config["App:ContactWhatsApp"];
        var call = await _appInfo.GetStringAsync("ContactCall", cancellationToken) ?? _config["App:ContactCall"];

        // The three values become the properties of an anonymous object; any value absent from
        // both sources is returned as null.
        return Ok(new { email, whatsapp, call });
    }
}
