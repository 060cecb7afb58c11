using System.Net.Http.Json;
using System.Text.Json;

namespace RennoRex.Tests.People;

/// <summary>What the people and administration tests do as a desk user does.</summary>
public static class Desk
{
    /// <summary>A new browser signed in to the desk; the client and who the desk says it is.</summary>
    public static async Task<(HttpClient Client, JsonElement Me)> SignInAsync(SchoolApp app, string email, string password)
    {
        var client = app.NewClient();
        var me = await SchoolApp.ReadAsync(await client.PostAsJsonAsync("/auth/login", new { Email = email, Password = password, SchoolApp.TurnstileToken }));
        return (client, me);
    }
}
