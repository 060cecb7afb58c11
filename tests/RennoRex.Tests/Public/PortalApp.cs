using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing.Handlers;
using Microsoft.AspNetCore.SignalR.Client;

namespace RennoRex.Tests.Public;

/// <summary>
/// The school of <see cref="SchoolApp"/> with a class, its notification addresses set, and the helpers
/// the public and parent tests share.
/// </summary>
public class PortalApp : SchoolApp
{
    public const string MobileBypass = "local-turnstile-bypass";

    public Guid ClassId { get; private set; }

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        ClassId = await AddClassAsync($"Basic 6 {Tag}", [.. SubjectIds]);
        await ReadAsync(await Admin.PutAsJsonAsync(School("notification-settings"), new { NotificationEmail = $"alerts-{Tag}@school.test", NotificationPhone = Outside.NewPhone() }));
    }

    /// <summary>A parent signed in as the mobile app: the tokens come in the body and go back as a bearer token.</summary>
    public async Task<(HttpClient Client, JsonElement Tokens)> ParentMobileSignInAsync(string phone, string password)
    {
        var client = NewClient();
        client.DefaultRequestHeaders.Add("X-Turnstile-Bypass", MobileBypass);
        var me = await ReadAsync(await client.PostAsJsonAsync("/parent/auth/password-login", new { PhoneNumber = phone, Password = password }));
        var tokens = me.GetProperty("tokens");
        client.DefaultRequestHeaders.Authorization = new("Bearer", tokens.GetProperty("accessToken").GetString());
        return (client, tokens);
    }

    /// <summary>A client keeping its cookies in <paramref name="cookies"/>, so that a hub connection can carry them too.</summary>
    public HttpClient CookieClient(CookieContainer cookies) => CreateDefaultClient(new Uri("https://localhost"), new CookieContainerHandler(cookies));

    /// <summary>A SignalR client on the test server, long polling, with the caller's cookies or bearer token.</summary>
    public HubConnection Hub(string path, CookieContainer? cookies = null, string? accessToken = null) =>
        new HubConnectionBuilder()
            .WithUrl(new Uri(new Uri("https://localhost"), path), HttpTransportType.LongPolling, options =>
            {
                options.HttpMessageHandlerFactory = _ => cookies is null
                    ? Server.CreateHandler()
                    : new CookieContainerHandler(cookies) { InnerHandler = Server.CreateHandler() };
                if (accessToken is not null)
                    options.AccessTokenProvider = () => Task.FromResult<string?>(accessToken);
            })
            .Build();
}
