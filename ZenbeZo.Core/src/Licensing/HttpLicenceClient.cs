/*
 * Sends activation and check-in requests as JSON POSTs and turns every outcome into a
 * LicenceClientResult holding either the parsed licence data or an error code with a message an
 * educator can read. Successful bodies are read as LiteActivationDto and failed ones as a small
 * code-plus-errors record, with defaults for any missing part. Transport, cancellation and JSON
 * errors are caught and reported as either a certificate problem or the machine being offline.
 */
using System.Net.Http.Json;
using System.Text.Json;
using RalleTo.Application.LiteLicences;

namespace ZenbeZo.Core.Licensing;

/// <summary>
/// Talks to Renvovex's website over HTTPS. Anything that goes wrong is turned into a word
/// the educator can act on, rather than leaking an HTTP status code or a .NET exception type.
/// </summary>
public sealed class HttpLicenceClient(HttpClient http) : ILicenceClient
{
 public Task<LicenceClientResult> ActivateAsync(LiteActivationRequest request, CancellationToken cancellationToken)
 {
  return SendAsync("activate", request, cancellationToken);
 }

 public Task<LicenceClientResult> CheckInAsync(LiteActivationRequest request, CancellationToken cancellationToken)
 {
  return SendAsync("check-in", request, cancellationToken);
 }

 private async Task<LicenceClientResult> SendAsync(string action, LiteActivationRequest request, CancellationToken cancellationToken)
 {
  try
  {
   // The relative path is resolved against the client's BaseAddress, so that base needs a trailing
   // slash for the path to be appended rather than replacing its last segment.
   using var response = await http.PostAsJsonAsync($"public/renvovex-lite/{action}", request, cancellationToken);

   if (response.IsSuccessStatusCode)
   {
    var body = await response.Content.ReadFromJsonAsync<LiteActivationDto>(cancellationToken);
    // A body that is the JSON literal null deserialises to null, which is reported as
    // bad_response.
    return body is null
     ? new LicenceClientResult(null, "bad_response", "Renvovex sent an answer this app could not read.")
     : new LicenceClientResult(body, null, null);
   }

   var error = await response.Content.ReadFromJsonAsync<ErrorBody>(cancellationToken);
   // Only the first error message is shown; an unreadable or empty error body falls back to a
   // generic rejection.
   return new LicenceClientResult(null, error?.Code ?? "rejected", error?.Errors?.FirstOrDefault() ?? "Renvovex could not accept that licence key.");
  }
  catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or JsonException)
  {
   var host = http.BaseAddress?.Authority ?? "Renvovex";

   // A failed TLS handshake arrives as an HttpRequestException wrapping an
   // AuthenticationException, which is what separates certificate from offline.
   return exception.InnerException is System.Security.Authentication.AuthenticationException
    ? new LicenceClientResult(null, "certificate", $"This computer does not trust the secure connection to {host}. Please contact Renvovex.")
    : new LicenceClientResult(null, "offline", $"Could not reach Renvovex ({host}). Check this computer's internet connection and try again.");
  }
 }

 private sealed record ErrorBody(string? Code, string[]? Errors);
}

public sealed record LicenceActivationResult(bool Succeeded, string? Code, string? Message, string? SchoolName);
