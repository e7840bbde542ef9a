/*
 * Checks the GitHub releases of the repository set in AppSettings for a newer build, and installs
 * one. CheckForUpdateAsync reads the latest release, takes its first .exe or .msi asset, and marks
 * the release available when the tag parses to a version above this assembly's. It returns errors
 * as text instead of throwing. DownloadAndInstallUpdateAsync takes that ReleaseInfo, streams the
 * asset into the temp folder with progress reports, starts it, and shuts down the application.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Windows;

namespace AlvoFen;

/// <summary>One GitHub release: its tag, title, notes and the installer asset that the update downloads.</summary>
public class ReleaseInfo
{
    public string TagName { get; set; } = "";
    public string Title { get; set; } = "";
    public string Notes { get; set; } = "";
    public string AssetName { get; set; } = "";
    public string AssetUrl { get; set; } = "";
}

/// <summary>This build's version, and the update check against the GitHub releases of <see cref="AppSettings.GitHubRepo"/>.</summary>
public static class Updater
{
    /// <summary>
    /// An assembly with no version counts as 1.0.0.
    /// </summary>
    private static Version CurrentVersion => Assembly.GetExecutingAssembly().GetName().Version ?? new Version(1, 0, 0);

    public static string CurrentVersionString => "v" + CurrentVersion.ToString(3);

    private static HttpClient NewClient()
    {
        var http = new HttpClient();
        // The GitHub API rejects requests that have no User-Agent header.
        http.DefaultRequestHeaders.UserAgent.ParseAdd("TALNORIX-NOW-Pad/" + CurrentVersion.ToString(3));
        return http;
    }

    public static async Task<(ReleaseInfo? release, bool available, string? error)> CheckForUpdateAsync()
    {
        string repo = AppSettings.Instance.GitHubRepo;
        if (string.IsNullOrWhiteSpace(repo)) return (null, false, "no update repository is set");
        try
        {
            using var http = NewClient();
            // A non-success status throws here and ends up in the catch, as does a missing
            // "tag_name" or "assets" property.
            using var doc = JsonDocument.Parse(await http.GetStringAsync($"https://api.github.com/repos/{repo}/releases/latest"));
            var r = doc.RootElement;
            var rel = new ReleaseInfo
            {
                TagName = r.GetProperty("tag_name").GetString() ?? "",
                Title = r.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "",
                Notes = r.TryGetProperty("body", out var b) ? b.GetString() ?? "" : "",
            };
            // Only the first .exe or .msi asset is used, whatever the case of the extension. If
            // there is none, AssetUrl stays empty and DownloadAndInstallUpdateAsync refuses the
            // release.
            foreach (var a in r.GetProperty("assets").EnumerateArray())
            {
                string name = a.GetProperty("name").GetString() ?? "";
                if (!name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !name.EndsWith(".msi", StringComparison.OrdinalIgnoreCase)) continue;
                rel.AssetName = name;
                rel.AssetUrl = a.GetProperty("browser_download_url").GetString() ?? "";
                break;
            }
            bool available = Version.TryParse(rel.TagName.TrimStart('v', 'V'), out var v) && v > CurrentVersion;
            return (rel, available, null);
        }
        catch (Exception ex)
        {
            return (null, false, ex.Message);
        }
    }

    /// <summary>Downloads the release's installer to a temporary file, starts it and closes the program.</summary>
    public static async Task DownloadAndInstallUpdateAsync(ReleaseInfo release, Action<int, string> progress)
    {
        if (string.IsNullOrEmpty(release.AssetUrl)) throw new InvalidOperationException("This release has no installer to download.");
        using var http = NewClient();
        // ResponseHeadersRead returns as soon as the headers arrive, so the body can be read in
        // chunks and progress reported as it comes.
        using var resp = await http.GetAsync(release.AssetUrl, HttpCompletionOption.ResponseHeadersRead);
        resp.EnsureSuccessStatusCode();
        // Without a Content-Length the total is 0, and the percentage stays at 0 until the final
        // 100.
        long total = resp.Content.Headers.ContentLength ?? 0;
        // File.Create overwrites any earlier file of the same name in the temp folder.
        string file = Path.Combine(Path.GetTempPath(), release.AssetName);
        // The block closes both streams before the installer starts, so the file is complete and
        // no longer held open.
        await using (var src = await resp.Content.ReadAsStreamAsync())
        await using (var dst = File.Create(file))
        {
            var buf = new byte[81920];
            long done = 0;
            int read;
            while ((read = await src.ReadAsync(buf)) > 0)
            {
                await dst.WriteAsync(buf.AsMemory(0, read));
                done += read;
                // With 40960 bytes done of 81920 this reports 50 percent and "40 KB".
                progress(total > 0 ? (int)(done * 100 / total) : 0, $"Downloading {release.AssetName}… {done / 1024} KB");
            }
        }
        progress(100, "Starting the installer…");
        Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
        // Shuts down right after starting the installer, without waiting for it.
        Application.Current.Shutdown();
    }
}
