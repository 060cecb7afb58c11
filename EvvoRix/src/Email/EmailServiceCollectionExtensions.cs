using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EvvoRix.Email;

public static class EmailServiceCollectionExtensions
{
    /// <summary>
    /// Registers SmtpEmailSender. Binds the "ResendSettings" and "MailTrapSettings" sections of the
    /// given configuration.
    /// </summary>
    public static IServiceCollection AddRenvovexEmail(this IServiceCollection services, IConfiguration configuration)
    {
        // Section names come from nameof, so renaming either settings class changes the
        // configuration key it binds.
        services.Configure<ResendSettings>(configuration.GetSection(nameof(ResendSettings)));
        services.Configure<MailTrapSettings>(configuration.GetSection(nameof(MailTrapSettings)));
        // Scoped lifetime: each scope gets its own sender.
        services.AddScoped<IEmailSender, SmtpEmailSender>();
        return services;
    }
}
