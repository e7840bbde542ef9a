/*
 * Installs the ViGEmBus driver and creates Windows shortcuts. IsViGEmInstalled is the single test
 * of whether the driver is present, and it only looks for the driver's service key in the
 * registry. InstallViGEmAsync downloads the installer into memory, compares its SHA-256 with a
 * fixed value, writes it to a temporary file, runs it elevated and silently, and deletes the file.
 * It then judges success by that same registry test, not by the installer's exit code. Every step
 * reports progress through the status callback, and every failure comes back as a message instead
 * of an exception.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace AlvoFen;

/// <summary>Finds and installs the ViGEmBus virtual controller driver, and writes Windows shortcuts.</summary>
public static class DriverHelper
{
    // The driver's own release on its developer's GitHub, and the SHA-256 of that exact file.
    private const string InstallerUrl = "https://github.com/nefarius/ViGEmBus/releases/download/v1.22.0/ViGEmBus_1.22.0_x64_x86_arm64.exe";
    private const string InstallerSha256 = "89220A7865076B342892F98865F3499FB7C4CFD673159E89D352C360FD014C6A";

    public static bool IsViGEmInstalled()
    {
        // The key only has to exist for the driver to count as installed; whether the service is
        // running is not checked.
        using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\ViGEmBus");
        return key != null;
    }

    /// <summary>Downloads the installer, checks its hash, runs it elevated and reports whether the driver is installed afterwards.</summary>
    public static async Task<(bool ok, string message)> InstallViGEmAsync(Action<string> status)
    {
        byte[] data;
        status("Downloading the ViGEmBus driver installer…");
        try
        {
            using var http = new HttpClient();
            data = await http.GetByteArrayAsync(InstallerUrl);
        }
        catch (Exception ex)
        {
            return (false, "Could not download the ViGEmBus driver installer. Check your internet connection and try again.\n\n" + ex.Message);
        }

        status("Checking the installer's SHA-256…");
        // Convert.ToHexString gives uppercase hex, and the comparison is ordinal, so the constant
        // has to stay uppercase to match.
        if (Convert.ToHexString(SHA256.HashData(data)) != InstallerSha256)
            return (false, "The downloaded driver installer does not match the known ViGEmBus 1.22.0 installer, so it was not run. Try again later.");

        string file = Path.Combine(Path.GetTempPath(), "ViGEmBus_1.22.0_x64_x86_arm64.exe");
        int exitCode;
        try
        {
            await File.WriteAllBytesAsync(file, data);
            status("Installing the ViGEmBus driver (confirm the Windows prompt)…");
            // Verb "runas" only takes effect with UseShellExecute, and it brings up the Windows
            // elevation prompt; "/qn /norestart" goes to the installer as its arguments.
            using var proc = Process.Start(new ProcessStartInfo(file, "/qn /norestart") { UseShellExecute = true, Verb = "runas" })!;
            await proc.WaitForExitAsync();
            exitCode = proc.ExitCode;
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            return (false, "The driver was not installed: administrator permission was refused. Install again and confirm the Windows prompt.");
        }
        catch (Exception ex)
        {
            return (false, "Could not run the ViGEmBus driver installer.\n\n" + ex.Message);
        }
        finally
        {
            // Runs on every path after the download, including refusal, so no installer is left in
            // the temp folder; a failed delete is ignored.
            try { File.Delete(file); } catch { }
        }

        // The registry check decides the result, so an installer that exits nonzero but still
        // registers the driver counts as success.
        return IsViGEmInstalled()
            ? (true, "The ViGEmBus driver is installed.")
            : (false, $"The ViGEmBus driver installer ended with exit code {exitCode} and the driver is not installed. Restart Windows and try again.");
    }

    /// <summary>Writes a Windows .lnk through the WScript.Shell COM object.</summary>
    public static void CreateShortcut(string shortcutPath, string targetPath, string workingDirectory, string description)
    {
        // The WScript.Shell COM object is late-bound through dynamic, and passing true makes
        // GetTypeFromProgID throw if that ProgID is not registered.
        dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true)!)!;
        dynamic link = shell.CreateShortcut(shortcutPath);
        link.TargetPath = targetPath;
        link.WorkingDirectory = workingDirectory;
        link.Description = description;
        link.Save();
    }
}
