using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AlvoFen;

/// <summary>The program's own settings, kept between runs in settings.json beside the profiles folder.</summary>
public class AppSettings
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

    private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TALNORIX NOW Pad", "settings.json");

    /// <summary>Loaded once; a missing or unreadable file gives the defaults.</summary>
    public static AppSettings Instance { get; } = Load();

    public string Language { get; set; } = "en";
    public bool HasCompletedLanguageSetup { get; set; }
    public bool HasCompletedInitialSetup { get; set; }
    public string LastSelectedProfile { get; set; } = "";
    public ControllerType ControllerType { get; set; } = ControllerType.PlayStation;

    /// <summary>Monitor the hidden cursor locks onto; -1 is the active monitor.</summary>
    public int LockMonitorIndex { get; set; } = -1;
    public bool AutoSwitchVehicleOnF { get; set; }
    public bool AutoSwitchAimOnRightClick { get; set; }

    /// <summary>Repository ("owner/name") of the update check; empty means none is set.</summary>
    public string GitHubRepo { get; set; } = "";

    private static AppSettings Load()
    {
        try { return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), Json) ?? new(); }
        catch { return new(); }
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this, Json));
    }
}
