using System.Diagnostics;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ZenbeZo.Core.Licensing;

/// <summary>
/// A machine's stable identity, hashed so the raw value never leaves the device.
/// Nothing reversible is shared; on a machine with no readable ID this falls back to
/// the machine name, so a given machine always reports the same fingerprint.
/// </summary>
public static partial class MachineIdentity
{
 public static string Fingerprint()
 {
  // The raw identifier is hashed to 64 hex characters, so it is never sent as is.
  var raw = Raw() ?? Environment.MachineName;

  return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(raw)));
 }

 private static string? Raw()
 {
  if (OperatingSystem.IsWindows())
  {
   return WindowsGuid();
  }

  if (OperatingSystem.IsMacOS())
  {
   return MacUuid();
  }

  // Other systems always fall back to the machine name, so renaming the machine changes its
  // fingerprint.
  return null;
 }

 [SupportedOSPlatform("windows")]
 private static string? WindowsGuid()
 {
  try
  {
   return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography")?.GetValue("MachineGuid") as string;
  }
  catch (Exception exception) when (exception is System.Security.SecurityException or UnauthorizedAccessException or IOException)
  {
   return null;
  }
 }

 private static string? MacUuid()
 {
  try
  {
   using var process = Process.Start(new ProcessStartInfo("/usr/sbin/ioreg") { RedirectStandardOutput = true, UseShellExecute = false, ArgumentList = { "-rd1", "-c", "IOPlatformExpertDevice" } });

   if (process is null)
   {
    return null;
   }

   var output = process.StandardOutput.ReadToEnd();

   // Output is read to the end before waiting; after 10 seconds without exit, no UUID is used.
   return process.WaitForExit(10_000) ? ParseMacUuid(output) : null;
  }
  catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or IOException or InvalidOperationException)
  {
   return null;
  }
 }

 public static string? ParseMacUuid(string ioregOutput)
 {
  var match = IoPlatformUuid().Match(ioregOutput);

  return match.Success ? match.Groups[1].Value : null;
 }

 /// <summary>
 /// Requires at least 20 hex or dash characters inside quotes after "IOPlatformUUID" =; group 1 is
 /// the value.
 /// </summary>
 [GeneratedRegex("\"IOPlatformUUID\"\\s*=\\s*\"([0-9A-Fa-f-]{20,})\"")]
 private static partial Regex IoPlatformUuid();
}
