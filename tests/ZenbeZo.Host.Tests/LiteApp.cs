using System.Net;
using System.Net.Http.Json;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using ZenbeZo.Core.Licensing;
using ZenbeZo.Host.Launcher;

namespace ZenbeZo.Host.Tests;

/// <summary>
/// The real host through the Linux launcher's factory, on a store folder of its own, with a licence
/// server that knows no key.
/// </summary>
public sealed class LiteApp(string? storeFolder = null) : LiteHostFactory
{
    public string StoreFolder { get; } = storeFolder ?? Path.Combine(Path.GetTempPath(), "zenbezo-host-" + Guid.NewGuid().ToString("N"));

    public RefusingLicenceServer LicenceServer { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        base.ConfigureWebHost(builder);
        builder.UseSetting("Lite:StorePath", StoreFolder);
        builder.ConfigureTestServices(services =>
        {
            services.AddHttpClient<ILicenceClient, HttpLicenceClient>().ConfigurePrimaryHttpMessageHandler(() => LicenceServer);
        });
    }

    /// <summary>A client as the desktop makes it: cookies kept, the client header on every call.</summary>
    public HttpClient Desktop()
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Add("X-Lite-Client", "desktop");
        return client;
    }

    public static void DeleteFolder(string folder)
    {
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, recursive: true);
        }
    }
}

/// <summary>Stands in for RennoRex's licence endpoints: it knows no key, so it refuses every one.</summary>
public sealed class RefusingLicenceServer : HttpMessageHandler
{
    public List<string> Calls { get; } = [];

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Calls.Add(request.RequestUri!.AbsolutePath);
        return Task.FromResult(new HttpResponseMessage(HttpStatusCode.BadRequest)
        {
            Content = new StringContent("""{"code":"invalid_key","errors":["That licence key is not valid. Check it against the email we sent you."]}""",
                Encoding.UTF8, "application/json"),
        });
    }
}
