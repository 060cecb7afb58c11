// Stand-in for the host operating system on Linux. ZenbeZo.Host's Program protects the store key
// with Windows DPAPI or the macOS keychain and refuses on other systems; this starts that same
// Program, changed in one thing only: the machine key protector is KeyedMachineKeyProtector over
// FileMachineSecretStore. Settings, environment and everything else are the program's own.
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Security;

namespace ZenbeZo.Host.Launcher;

public class LiteHostFactory : WebApplicationFactory<Program>
{
    public LiteHostFactory()
    {
        // The host's files (settings, wwwroot) are copied beside this program, as beside the host.
        Environment.SetEnvironmentVariable("ASPNETCORE_TEST_CONTENTROOT_ZENBEZO_HOST", AppContext.BaseDirectory);
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // WebApplicationFactory would run the program as Development; keep what a plain start gets.
        builder.UseEnvironment(Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
            ?? Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT")
            ?? Environments.Production);

        builder.ConfigureServices(services => services.Replace(ServiceDescriptor.Singleton<IMachineKeyProtector>(sp =>
        {
            var options = sp.GetRequiredService<LiteHostOptions>();
            var paths = string.IsNullOrWhiteSpace(options.StorePath) ? LiteStorePaths.Default() : new LiteStorePaths(options.StorePath);
            return new KeyedMachineKeyProtector(new FileMachineSecretStore(paths.Root));
        })));
    }
}
