/*
 * Stores a profile, a named list of bindings from keyboard and mouse inputs to gamepad targets
 * together with mouse settings and a process list, and saves it as indented JSON, one file per
 * profile, in a per-user folder. LoadAll reads every file in that folder and deletes files named
 * after retired built-in presets. It then regenerates the bindings of untouched built-ins whose
 * PresetVersion is behind CurrentPresetVersion, recreates any missing built-in, and returns the
 * list sorted. The GtaLayouts table holds each built-in's names and on-screen callouts, and
 * CreateGta6Preset fills its bindings. A built-in is recognised only by a matching LayoutId and
 * ProfileName, so the two must stay in step.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AlvoFen;

/// <summary>A named set of bindings.</summary>
public class Profile
{
    /// <summary>
    /// Save, Load and Clone all share these options, so files and clones round-trip the same way.
    /// The string enum converter writes enum values by name, so renaming an enum member makes files
    /// saved with the old name fail to deserialize, and LoadAll then skips them.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

    /// <summary>
    /// Name also picks the file name (see FilePath). For built-ins, LoadAll compares it with the
    /// layout's ProfileName to decide whether the preset is untouched.
    /// </summary>
    public string Name { get; set; } = "New Profile";
    public ControllerType ControllerType { get; set; } = ControllerType.PlayStation;
    /// <summary>
    /// CreateGta6Preset fills this list through a collection initializer, which adds to this
    /// already-created list rather than replacing it.
    /// </summary>
    public List<string> Processes { get; set; } = new();
    public MouseSettings Mouse { get; set; } = new();
    /// <summary>
    /// One Input may appear several times under different Scenario values; the built-in presets do
    /// this for W, Space, Mouse1 and others.
    /// </summary>
    public List<Binding> Bindings { get; set; } = new();

    /// <summary>The built-in control scheme this profile was created from.</summary>
    public GtaLayoutId LayoutId { get; set; }

    /// <summary>When true, bindings only relay while one of <see cref="Processes"/> has focus.</summary>
    public bool OnlyWhenProcessFocused { get; set; }

    /// <summary>Swallow unmapped keyboard keys while in game (only affects keys that currently have no binding).</summary>
    public bool BlockUnmappedKeys { get; set; }

    public UnlockMode UnlockMode { get; set; }

    /// <summary>
    /// Revision of the built-in preset contents. Set when built-in presets are (re)built from
    /// <see cref="CreateGta6Preset"/>; a preset still carrying the default name and an older revision is
    /// regenerated on load, so editing the built-in presets never needs a separate migration step.
    /// </summary>
    public int PresetVersion { get; set; }

    /// <summary>Scenario the profile was last used under.</summary>
    public string ActiveScenario { get; set; } = "On Foot";

    /// <summary>
    /// Every read creates the folder if it is absent (CreateDirectory does nothing when it exists),
    /// so FilePath and LoadAll never see a missing directory.
    /// </summary>
    public static string Folder
    {
        get
        {
            // Resolves to the roaming application-data folder of the current user, with two fixed
            // subfolders below it.
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TALNORIX NOW Pad", "Profiles");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// Where this profile saves to. Derived from the name — renaming and saving writes a second file
    /// rather than renaming, so the caller deletes the previous path to keep that from becoming a clone.
    /// </summary>
    public string FilePath => Path.Combine(Folder, string.Join("_", Name.Split(Path.GetInvalidFileNameChars())) + ".json");

    /// <summary>
    /// Overwrites the file at FilePath and lets IO errors propagate. Invalid file-name characters
    /// in Name are each replaced by an underscore, so "GTA 6 — 2/4 Default" is written as "GTA 6 —
    /// 2_4 Default.json" because '/' is invalid in file names. Two names that differ only in such
    /// characters share one file.
    /// </summary>
    public void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(this, Json));

    /// <summary>Throws if the file is missing or malformed; <see cref="LoadAll"/> skips those.</summary>
    public static Profile? Load(string path) => JsonSerializer.Deserialize<Profile>(File.ReadAllText(path), Json);

    /// <summary>A deep copy made by round-trip so later edits can be discarded.</summary>
    public Profile Clone() => JsonSerializer.Deserialize<Profile>(JsonSerializer.Serialize(this, Json), Json)!;

    /// <summary>
    /// Has side effects beyond reading: it deletes stale preset files, rewrites outdated built-ins
    /// and writes missing ones. Call it once to build the profile list rather than as a cheap
    /// query.
    /// </summary>
    public static List<Profile> LoadAll()
    {
        // Collects the profiles that survive the filtering below, in directory order until the
        // final sort.
        var list = new List<Profile>();
        // Names of earlier built-in presets; files still carrying them are removed.
        var stale = new[]
        {
            "GTA 6 (Keyboard + Mouse)",
            // First naming pass — replaced once the game's own scheme names were settled on.
            "GTA 6 — Layout 1: Standard FPS (Your Setup)",
            "GTA 6 — Layout 2: GTA Standard (Default)",
            "GTA 6 — Layout 3: Standard FPS 2",
            "GTA 6 — Layout 4: Alternate",
            // Second naming pass.
            "GTA 6 — 1/3 Default", "GTA 6 — 2/3 Classic", "GTA 6 — 3/3 Left-Handed",
            "GTA 6 — 1/4 ★ Your reWASD Config", "GTA 6 — 1/4 ★ AlvoFen",
        };
        // Only top-level .json files in Folder are scanned; subfolders are ignored.
        foreach (var file in Directory.GetFiles(Folder, "*.json"))
        {
            // Any exception while reading or deserializing a file, such as malformed JSON or an
            // unknown enum name, skips that file silently, so one bad file never stops the rest
            // from loading.
            try
            {
                var p = Load(file);
                // Deserialize returns null when the file holds the JSON literal null; such files
                // are left in place and skipped.
                if (p is null) continue;
                // The name match ignores case. A failed delete is ignored, and the profile is
                // dropped from the list either way.
                if (stale.Contains(p.Name, StringComparer.OrdinalIgnoreCase)) { try { File.Delete(file); } catch { } continue; }

                // A built-in preset still carrying its default name and an older revision is regenerated
                // from the current code. Once renamed it is the player's own work and is never reseated.
                var info = GtaLayouts.FirstOrDefault(x => x.Id == p.LayoutId);
                // All three conditions must hold. For example, a file named "GTA 6 — 3/4 Classic"
                // with LayoutId Classic and PresetVersion 2 gets fresh bindings, but the same file
                // renamed "My Classic" keeps its own. A file written without a PresetVersion field
                // reads as 0 and so counts as outdated.
                if (info != null && p.PresetVersion < CurrentPresetVersion && string.Equals(p.Name, info.ProfileName, StringComparison.OrdinalIgnoreCase))
                {
                    // Only Bindings and PresetVersion are replaced; Mouse, Processes, the focus
                    // and blocking flags and the other settings stay as saved.
                    p.Bindings    = CreateGta6Preset(p.LayoutId).Bindings;
                    p.PresetVersion = CurrentPresetVersion;
                    // A failed save is ignored. The in-memory profile still carries the new
                    // bindings, but the file stays outdated, so the same regeneration runs again
                    // on the next load.
                    try { p.Save(); } catch { }
                }
                // Profiles with no matching layout, or with a custom name, are added unchanged as
                // user profiles.
                list.Add(p);
            }
            catch { }
        }

        // Runs after the scan, so it sees files that were just regenerated as present.
        foreach (var info in GtaLayouts)
        {
            // A renamed built-in does not count as present, so renaming one leaves a user profile
            // plus a freshly created preset after the next LoadAll. Changing a ProfileName in
            // GtaLayouts does the same to existing files. The Save in the next line is not wrapped
            // in try, so a write failure there propagates out of LoadAll.
            var exists = list.Any(p => p.LayoutId == info.Id && string.Equals(p.Name, info.ProfileName, StringComparison.OrdinalIgnoreCase));
            // The four per-layout presets are built in — recreate any that are missing.
            if (!exists) { var cfg = CreateGta6Preset(info.Id); cfg.Save(); list.Add(cfg); }
        }
        // Profiles with LayoutId None get key 99, so they sort after the built-ins, which follow
        // the numeric order of their enum values. Ties are broken by Name in ordinal order.
        return list.OrderBy(p => p.LayoutId == GtaLayoutId.None ? 99 : (int)p.LayoutId).ThenBy(p => p.Name).ToList();
    }

    /// <summary>Fresh GTA 6 keyboard preset — the first built-in layout.</summary>
    public static Profile Gta6Default() => CreateGta6Preset(GtaLayoutId.AlvoFen);

    /// <summary>
    /// Defines the four built-in layouts. LoadAll and CreateGta6Preset match ProfileName against
    /// saved names, and CreateGta6Preset falls back to the first entry, so that entry's position
    /// matters. Each CalloutSpec gives a pad target, a glyph and a caption, an optional second
    /// caption (the hold action in tap/hold pairs such as HOLSTER/LOADOUT), and the IsLeft side
    /// flag. Entries that omit IsLeft use the record's default.
    /// </summary>
    public static readonly GtaLayoutInfo[] GtaLayouts =
    [
        new GtaLayoutInfo { Id = GtaLayoutId.AlvoFen, Index = 1, SchemeName = "★ TALNORIX NOW Pad",
            ProfileName = "GTA 6 — 1/4 ★ TALNORIX NOW Pad",
            Subtitle = "1 / 4  ·  TALNORIX NOW Pad Custom Preset (Q/Tab=LB, E/M3=RB, Ctrl/C=R3, X/Back=B, R=X, F/Wheel=Y, Shift=L3, Space=A)",
            Summary  = "TALNORIX NOW Pad custom GTA 6 keybinds: Q & Tab → LB, E & Middle-Click → RB, L-Ctrl & C → R3, X & Backspace → B, R → X, F & Wheel → Y, L-Shift → L3, Space & Enter → A, B/N/Z/T + Arrows → D-Pad, V/M → Back, Esc/, → Start.",
            Callouts =
            [
                new CalloutSpec(PadTarget.Back,  "⧉",     "MAP (M / V)"),
                new CalloutSpec(PadTarget.LB,    "LB",    "HOLSTER (Q / Tab)", "LOADOUT"),
                new CalloutSpec(PadTarget.LT,    "LT",    "AIM / INTERACT"),
                new CalloutSpec(PadTarget.DUp,   "✚↑",    "CELLPHONE (Up / B)", "WAINK APP"),
                new CalloutSpec(PadTarget.DLeft, "✚←",    "RADIO (Left / N)", "RADIO MENU"),
                new CalloutSpec(PadTarget.DDown, "✚↓",    "MINIMAP (Down / Z)", "QUICK NAVIGATION"),
                new CalloutSpec(PadTarget.DRight,"✚→",    "DETONATE (Right / T)", "PARTNER MENU"),
                new CalloutSpec(PadTarget.LS,    "L3",    "RUN (L-Shift)"),
                new CalloutSpec(PadTarget.LStickUp, "L",  "MOVE (W A S D)"),
                new CalloutSpec(PadTarget.Start, "≡",    "PAUSE (Esc / ,)", IsLeft: false),
                new CalloutSpec(PadTarget.RB,    "RB",   "ACTION / COVER (E)", IsLeft: false),
                new CalloutSpec(PadTarget.RT,    "RT",   "SHOOT (L-Click)", IsLeft: false),
                new CalloutSpec(PadTarget.Y,     "Y",    "VEHICLE (F / Wheel)", IsLeft: false),
                new CalloutSpec(PadTarget.X,     "X",    "RELOAD / MELEE (R)", IsLeft: false),
                new CalloutSpec(PadTarget.B,     "B",    "CROUCH (X / Back)", "REST", false),
                new CalloutSpec(PadTarget.A,     "A",    "JUMP (Space / Enter)", IsLeft: false),
                new CalloutSpec(PadTarget.RS,    "R3",   "CROUCH / LOOK (Ctrl/C)", IsLeft: false),
                new CalloutSpec(PadTarget.RStickUp, "R", "LOOK (Mouse)", IsLeft: false),
            ] },
        new GtaLayoutInfo { Id = GtaLayoutId.Default, Index = 2, SchemeName = "Default",
            ProfileName = "GTA 6 — 2/4 Default",
            Subtitle = "2 / 4  ·  GTA 6 In-Game 'Default' Scheme (L3 Run · A Jump/Climb · B Crouch/Rest · RB Cover · LB Holster/Loadout)",
            Summary  = "GTA 6 In-Game Control Scheme (Default). L3 is Run (L-Shift), A is Jump/Climb (Space), B is Crouch (Tap) / Rest (Hold) (L-Ctrl), RB is Cover (Q/E), and LB is Holster (Tap) / Loadout (Hold) (Tab).",
            Callouts =
            [
                new CalloutSpec(PadTarget.Back,  "⧉",     "MAP"),
                new CalloutSpec(PadTarget.LB,    "LB",    "HOLSTER", "LOADOUT"),
                new CalloutSpec(PadTarget.LT,    "LT",    "AIM / INTERACT"),
                new CalloutSpec(PadTarget.DUp,   "✚↑",    "CELLPHONE", "WAINK APP"),
                new CalloutSpec(PadTarget.DLeft, "✚←",    "RADIO CONTROLS", "RADIO MENU"),
                new CalloutSpec(PadTarget.DDown, "✚↓",    "OBJECTIVE / MINIMAP", "QUICK NAVIGATION"),
                new CalloutSpec(PadTarget.DRight,"✚→",    "DETONATE EXPLOSIVES", "PARTNER MENU"),
                new CalloutSpec(PadTarget.LS,    "L3",    "RUN"),
                new CalloutSpec(PadTarget.LStickUp, "L",  "MOVE"),
                new CalloutSpec(PadTarget.Start, "≡",    "PAUSE", IsLeft: false),
                new CalloutSpec(PadTarget.RB,    "RB",   "COVER", IsLeft: false),
                new CalloutSpec(PadTarget.RT,    "RT",   "SHOOT", IsLeft: false),
                new CalloutSpec(PadTarget.Y,     "Y",    "INTERACT", IsLeft: false),
                new CalloutSpec(PadTarget.X,     "X",    "MELEE", IsLeft: false),
                new CalloutSpec(PadTarget.B,     "B",    "CROUCH", "REST", false),
                new CalloutSpec(PadTarget.A,     "A",    "JUMP / CLIMB", IsLeft: false),
                new CalloutSpec(PadTarget.RS,    "R3",   "LOOK BEHIND", IsLeft: false),
                new CalloutSpec(PadTarget.RStickUp, "R", "LOOK", IsLeft: false),
            ] },
        new GtaLayoutInfo { Id = GtaLayoutId.Classic, Index = 3, SchemeName = "Classic",
            ProfileName = "GTA 6 — 3/4 Classic",
            Subtitle = "3 / 4  ·  GTA 6 In-Game 'Classic' Scheme (A Run · X Jump/Climb · B Melee · L3 Crouch/Rest · RB Cover)",
            Summary  = "GTA 6 In-Game Control Scheme (Classic). A is Run (L-Shift), X is Jump/Climb (Space), B is Melee (R/X), L3 is Crouch (Tap) / Rest (Hold) (L-Ctrl), RB is Cover, and LB is Holster/Loadout.",
            Callouts =
            [
                new CalloutSpec(PadTarget.Back,  "⧉",     "MAP"),
                new CalloutSpec(PadTarget.LB,    "LB",    "HOLSTER", "LOADOUT"),
                new CalloutSpec(PadTarget.LT,    "LT",    "AIM / INTERACT"),
                new CalloutSpec(PadTarget.DUp,   "✚↑",    "CELLPHONE", "WAINK APP"),
                new CalloutSpec(PadTarget.DLeft, "✚←",    "RADIO CONTROLS", "RADIO MENU"),
                new CalloutSpec(PadTarget.DDown, "✚↓",    "OBJECTIVE / MINIMAP", "QUICK NAVIGATION"),
                new CalloutSpec(PadTarget.DRight,"✚→",    "DETONATE EXPLOSIVES", "PARTNER MENU"),
                new CalloutSpec(PadTarget.LS,    "L3",    "CROUCH", "REST", true),
                new CalloutSpec(PadTarget.LStickUp, "L",  "MOVE"),
                new CalloutSpec(PadTarget.Start, "≡",    "PAUSE", IsLeft: false),
                new CalloutSpec(PadTarget.RB,    "RB",   "COVER", IsLeft: false),
                new CalloutSpec(PadTarget.RT,    "RT",   "SHOOT", IsLeft: false),
                new CalloutSpec(PadTarget.Y,     "Y",    "INTERACT", IsLeft: false),
                new CalloutSpec(PadTarget.X,     "X",    "JUMP / CLIMB", IsLeft: false),
                new CalloutSpec(PadTarget.B,     "B",    "MELEE", IsLeft: false),
                new CalloutSpec(PadTarget.A,     "A",    "RUN", IsLeft: false),
                new CalloutSpec(PadTarget.RS,    "R3",   "LOOK BEHIND", IsLeft: false),
                new CalloutSpec(PadTarget.RStickUp, "R", "LOOK", IsLeft: false),
            ] },
        new GtaLayoutInfo { Id = GtaLayoutId.LeftHanded, Index = 4, SchemeName = "Left-Handed",
            ProfileName = "GTA 6 — 4/4 Left-Handed",
            Subtitle = "4 / 4  ·  GTA 6 In-Game 'Left-Handed' Scheme (LT Shoot · RT Aim · LB Cover · RB Holster/Loadout · R3 Run · R-Stick Move)",
            Summary  = "GTA 6 In-Game Control Scheme (Left-Handed). Swaps triggers, bumpers, and sticks: LT is Shoot, RT is Aim, LB is Cover, RB is Holster/Loadout, R3 is Run, R-Stick is Move, and L-Stick is Look.",
            Callouts =
            [
                new CalloutSpec(PadTarget.Back,  "⧉",     "MAP"),
                new CalloutSpec(PadTarget.LB,    "LB",    "COVER",                      IsLeft: true),
                new CalloutSpec(PadTarget.LT,    "LT",    "SHOOT",                      IsLeft: true),
                new CalloutSpec(PadTarget.DUp,   "✚↑",    "CELLPHONE", "WAINK APP"),
                new CalloutSpec(PadTarget.DLeft, "✚←",    "RADIO CONTROLS", "RADIO MENU"),
                new CalloutSpec(PadTarget.DDown, "✚↓",    "OBJECTIVE / MINIMAP", "QUICK NAVIGATION"),
                new CalloutSpec(PadTarget.DRight,"✚→",    "DETONATE EXPLOSIVES", "PARTNER MENU"),
                new CalloutSpec(PadTarget.LS,    "L3",    "LOOK BEHIND",                IsLeft: true),
                new CalloutSpec(PadTarget.LStickUp, "L",  "LOOK",                        IsLeft: true),
                new CalloutSpec(PadTarget.Start, "≡",    "PAUSE", IsLeft: false),
                new CalloutSpec(PadTarget.RB,    "RB",   "HOLSTER", "LOADOUT", false),
                new CalloutSpec(PadTarget.RT,    "RT",   "AIM / INTERACT", IsLeft: false),
                new CalloutSpec(PadTarget.Y,     "Y",    "INTERACT", IsLeft: false),
                new CalloutSpec(PadTarget.X,     "X",    "MELEE", IsLeft: false),
                new CalloutSpec(PadTarget.B,     "B",    "CROUCH", "REST", false),
                new CalloutSpec(PadTarget.A,     "A",    "JUMP / CLIMB", IsLeft: false),
                new CalloutSpec(PadTarget.RS,    "R3",   "RUN", IsLeft: false),
                new CalloutSpec(PadTarget.RStickUp, "R", "MOVE", IsLeft: false),
            ] },
    ];

    /// <summary>Revision of the built-in preset contents; see <see cref="PresetVersion"/>.</summary>
    public const int CurrentPresetVersion = 3;

    /// <summary>
    /// Builds the built-in preset for one GTA 6 control scheme. An unknown id takes the first layout's name.
    /// </summary>
    public static Profile CreateGta6Preset(GtaLayoutId id)
    {
        // An id with no entry, such as None, takes the first layout's name and LayoutId. Its
        // bindings still follow the id, so it reaches the switch's default branch and gets the
        // Default layout's bindings under the first layout's name.
        var info = GtaLayouts.FirstOrDefault(x => x.Id == id) ?? GtaLayouts[0];
        // PresetVersion is stamped with the current revision, so LoadAll does not regenerate a
        // preset that was just built.
        var p = new Profile
        {
            Name            = info.ProfileName,
            LayoutId        = info.Id,
            PresetVersion   = CurrentPresetVersion,
            Processes       = { "Moonlight.exe", "chiaki.exe", "RemotePlay.exe", "Greenlight.exe", "XboxPcApp.exe", "GameBar.exe", "chrome.exe", "msedge.exe", "brave.exe", "GTA6.exe", "PlayGTA6.exe" },
        };
        // Adds one binding; by default a held key active in every scenario.
        void Bind(string k, PadTarget t, string n = "", KeyActivator act = KeyActivator.Regular, BindMode mode = BindMode.Hold, string sc = "All")
            => p.Bindings.Add(new Binding { Input = k, Target = t, Note = n, Activator = act, Mode = mode, Scenario = sc });

        // Added before the layout branches, so every layout, including the early-returning first
        // one, binds Home to Guide.
        Bind("Home", PadTarget.Guide, "PS Button / Home");

        // The first layout builds its whole binding set here and returns early. It skips the
        // shared context binds and the switch below, so changes meant for all layouts must be made
        // in both places.
        if (id == GtaLayoutId.AlvoFen)
        {
            // ============================================================
            // LAYOUT 1: 1/4 ★ TALNORIX NOW Pad — Your Personal Setup
            // ============================================================
            // MOUSE/CAMERA: R-stick = Look.
            p.Mouse.Stick = MouseStick.Right;
            // Only this layout sets sensitivity, anti-deadzone and smoothing; the other layouts
            // set just the stick and keep MouseSettings defaults.
            p.Mouse.SensitivityX = 14; p.Mouse.SensitivityY = 14; p.Mouse.AntiDeadzone = 32.5; p.Mouse.SmoothingMs = 12;

            // CONTEXT: Pause / Map / Phone / Radio / Detonate / Back
            Bind("Escape", PadTarget.Start, "Pause Menu (Start)");
            // Context binds here carry their own notes and repeat the shared set below with
            // different wording.
            Bind("Back", PadTarget.B, "Cancel / Back (B)");
            Bind("Return", PadTarget.A, "Accept (A)");
            Bind("V", PadTarget.Back, "Camera / Map (Back)");
            Bind("M", PadTarget.Back, "Map (Back)");
            Bind("Oemcomma", PadTarget.Start, "Pause Menu (Start)");
            Bind("Up", PadTarget.DUp, "Cellphone / Waink App (D-Up)");
            Bind("B", PadTarget.DUp, "Cellphone / Waink App (D-Up)");
            Bind("Left", PadTarget.DLeft, "Radio Controls / Menu (D-Left)");
            Bind("N", PadTarget.DLeft, "Radio Controls / Menu (D-Left)");
            Bind("Right", PadTarget.DRight, "Detonate / Partner Menu (D-Right)");
            Bind("T", PadTarget.DRight, "Detonate / Partner Menu (D-Right)");
            Bind("Down", PadTarget.DDown, "Objective / Quick Nav (D-Down)");
            Bind("Z", PadTarget.DDown, "Objective / Quick Nav (D-Down)");

            // ---------------------------------------------------------
            // COLUMN 1: ON FOOT / EXPLORE
            // ---------------------------------------------------------
            const string OnFoot = "On Foot";
            // Tab and Q both press LB on foot; one target may have several inputs.
            Bind("Tab", PadTarget.LB, "Weapon Wheel / Holster (LB)", sc: OnFoot);
            Bind("Q", PadTarget.LB, "Take Cover (LB)", sc: OnFoot);
            Bind("W", PadTarget.LStickUp, "Move Forward (LS Up)", sc: OnFoot);
            Bind("E", PadTarget.RB, "Action / Horn (RB)", sc: OnFoot);
            Bind("R", PadTarget.X, "Reload / Melee (X)", sc: OnFoot);
            // LControlKey and C both press R3 on foot.
            Bind("LControlKey", PadTarget.RS, "Crouch / Look Behind (R3)", sc: OnFoot);
            Bind("A", PadTarget.LStickLeft, "Move Left (LS Left)", sc: OnFoot);
            Bind("S", PadTarget.LStickDown, "Move Back (LS Down)", sc: OnFoot);
            Bind("D", PadTarget.LStickRight, "Move Right (LS Right)", sc: OnFoot);
            Bind("F", PadTarget.Y, "Enter Vehicle / Interact (Y)", sc: OnFoot);
            Bind("LShiftKey", PadTarget.LS, "Run / Sprint (L3)", sc: OnFoot);
            Bind("X", PadTarget.B, "Crouch / Rest / Cancel (B)", sc: OnFoot);
            Bind("C", PadTarget.RS, "Look Behind (R3)", sc: OnFoot);
            Bind("Space", PadTarget.A, "Jump / Climb (A)", sc: OnFoot);
            Bind("Mouse1", PadTarget.RT, "Shoot (RT)", sc: OnFoot);
            Bind("Mouse2", PadTarget.LT, "Aim / Interact (LT)", sc: OnFoot);
            Bind("Mouse3", PadTarget.RB, "Action / Cover (RB)", sc: OnFoot);
            // Both wheel directions press the same Y button, so scroll direction is not
            // distinguished.
            Bind("WheelUp", PadTarget.Y, "Weapon Next (Y)", sc: OnFoot);
            Bind("WheelDown", PadTarget.Y, "Weapon Prev (Y)", sc: OnFoot);

            // ---------------------------------------------------------
            // COLUMN 2: IN VEHICLE / DRIVING
            // ---------------------------------------------------------
            const string Vehicles = "Land / Water Vehicles";
            // The scenario string must match the one used when bindings are looked up. Here W
            // presses RT, while in "On Foot" it moves the left stick.
            Bind("W", PadTarget.RT, "Accelerate / Gas (RT)", sc: Vehicles);
            Bind("S", PadTarget.LT, "Brake / Reverse (LT)", sc: Vehicles);
            Bind("A", PadTarget.LStickLeft, "Steer Left (LS Left)", sc: Vehicles);
            Bind("D", PadTarget.LStickRight, "Steer Right (LS Right)", sc: Vehicles);
            Bind("Space", PadTarget.RB, "Handbrake (RB)", sc: Vehicles);
            Bind("E", PadTarget.LS, "Horn / Siren (L3)", sc: Vehicles);
            Bind("Q", PadTarget.DLeft, "Next Radio Station", sc: Vehicles);
            Bind("Mouse2", PadTarget.LB, "Drive-by Aim (LB)", sc: Vehicles);
            // In vehicles Mouse1 presses RB, the same button Space uses as handbrake.
            Bind("Mouse1", PadTarget.RB, "Drive-by Shoot (RB while aiming)", sc: Vehicles);
            Bind("F", PadTarget.Y, "Exit Vehicle (Y)", sc: Vehicles);
            Bind("C", PadTarget.RS, "Look Behind (R3)", sc: Vehicles);

            // ---------------------------------------------------------
            // COLUMN 3: MELEE / HAND-TO-HAND COMBAT
            // ---------------------------------------------------------
            const string Melee = "Melee";
            // In melee Mouse1 and R both press B.
            Bind("Mouse1", PadTarget.B, "Punch / Melee Attack (B)", sc: Melee);
            Bind("Space", PadTarget.X, "Dodge / Evade / Counter (X)", sc: Melee);
            Bind("Mouse2", PadTarget.LT, "Lock-On Combat Target (LT)", sc: Melee);
            Bind("R", PadTarget.B, "Heavy Attack / Finisher (B)", sc: Melee);
            Bind("W", PadTarget.LStickUp, "Step Forward", sc: Melee);
            Bind("S", PadTarget.LStickDown, "Step Back", sc: Melee);
            Bind("A", PadTarget.LStickLeft, "Strafe Left", sc: Melee);
            Bind("D", PadTarget.LStickRight, "Strafe Right", sc: Melee);

            // ---------------------------------------------------------
            // COLUMN 4: AIMING / SECOND WIND
            // ---------------------------------------------------------
            const string Aiming = "Aiming";
            // The aiming scenario has no movement keys of its own, since WASD is bound only under
            // On Foot, Vehicles and Melee in this layout.
            Bind("Mouse1", PadTarget.RT, "Fire Weapon (RT)", sc: Aiming);
            Bind("Mouse2", PadTarget.LT, "Fine Aim / Zoom (LT)", sc: Aiming);
            Bind("R", PadTarget.X, "Reload Weapon (X)", sc: Aiming);
            Bind("LShiftKey", PadTarget.LS, "Hold Breath / Steady Scope (L3)", sc: Aiming);
            Bind("Q", PadTarget.LB, "Cover / Peek (LB)", sc: Aiming);
            Bind("Space", PadTarget.A, "Combat Roll (A)", sc: Aiming);
            // Returning here skips the shared binds and the vehicle helper, whose bindings this
            // layout has already added by hand.
            return p;
        }

        // Shared context/combat binds
        Bind("Escape", PadTarget.Start, "PAUSE");
        // From here on, the binds apply only to layouts 2 to 4 and to unknown ids. Each is a held
        // key active in all scenarios.
        Bind("Oemcomma", PadTarget.Start, "PAUSE");
        Bind("M", PadTarget.Back, "MAP");
        Bind("V", PadTarget.Back, "MAP");
        Bind("Return", PadTarget.A, "Accept / Select");
        Bind("Back", PadTarget.B, "Back / Cancel");
        Bind("Up", PadTarget.DUp, "Tap: CELLPHONE · Hold: WAINK APP");
        Bind("B", PadTarget.DUp, "Tap: CELLPHONE · Hold: WAINK APP");
        Bind("Left", PadTarget.DLeft, "Tap: RADIO CONTROLS · Hold: RADIO MENU");
        Bind("N", PadTarget.DLeft, "Tap: RADIO CONTROLS · Hold: RADIO MENU");
        Bind("Down", PadTarget.DDown, "Tap: OBJECTIVE / MINIMAP · Hold: QUICK NAVIGATION");
        Bind("Z", PadTarget.DDown, "Tap: OBJECTIVE / MINIMAP · Hold: QUICK NAVIGATION");
        Bind("Right", PadTarget.DRight, "Tap: DETONATE EXPLOSIVES · Hold: PARTNER MENU");
        Bind("T", PadTarget.DRight, "Tap: DETONATE EXPLOSIVES · Hold: PARTNER MENU");

        // Each branch sets which stick the mouse drives, binds all-scenario on-foot keys, then
        // adds vehicle-scenario binds through AddVehicleDrivingBinds.
        switch (id)
        {
            // ==========================================================
            // LAYOUT 2: 2/4 Default — L3 Run · A Jump/Climb · B Crouch/Rest · RB Cover · LB Loadout
            // ==========================================================
            case GtaLayoutId.Default:
            // Any id without its own case, including None, builds the Default layout.
            default:
                p.Mouse.Stick = MouseStick.Right;
                // Move with WASD on the keyboard
                Bind("W", PadTarget.LStickUp, "MOVE Forward"); Bind("A", PadTarget.LStickLeft, "MOVE Left");
                Bind("S", PadTarget.LStickDown, "MOVE Back");  Bind("D", PadTarget.LStickRight, "MOVE Right");
                Bind("LShiftKey", PadTarget.LS, "RUN (L3)");
                Bind("Space", PadTarget.A, "JUMP / CLIMB (A)");
                // LControlKey and X both press B; the tap/hold split named in the note is left to
                // the game.
                Bind("LControlKey", PadTarget.B, "Tap: CROUCH · Hold: REST (B)");
                Bind("X", PadTarget.B, "Tap: CROUCH · Hold: REST (B)");
                Bind("R", PadTarget.X, "MELEE / Reload (X)");
                Bind("F", PadTarget.Y, "INTERACT / Vehicle (Y)");
                Bind("WheelUp", PadTarget.Y, "INTERACT / Cycle (Y)");
                Bind("WheelDown", PadTarget.Y, "INTERACT / Cycle (Y)");
                Bind("Tab", PadTarget.LB, "Tap: HOLSTER · Hold: LOADOUT (LB)");
                Bind("Q", PadTarget.RB, "COVER (RB)");
                Bind("E", PadTarget.RB, "COVER / Action (RB)");
                Bind("Mouse3", PadTarget.RB, "COVER (RB)");
                Bind("Mouse1", PadTarget.RT, "SHOOT (RT)");
                Bind("Mouse2", PadTarget.LT, "AIM / INTERACT (LT)");
                Bind("C", PadTarget.RS, "LOOK BEHIND (R3)");
                // Default targets: gas RT, brake LT, steering on the left stick, handbrake and
                // drive-by shoot on RB, aim LB, horn L3, look behind R3.
                p.AddVehicleDrivingBinds(PadTarget.RT, PadTarget.LT, PadTarget.LStickLeft, PadTarget.LStickRight, PadTarget.RB, PadTarget.LB, PadTarget.LS, PadTarget.RS);
                break;

            // ==========================================================
            // LAYOUT 3: 3/4 Classic — A Run · X Jump/Climb · B Melee · L3 Crouch/Rest · RB Cover · LB Loadout
            // ==========================================================
            case GtaLayoutId.Classic:
                p.Mouse.Stick = MouseStick.Right;
                // Move with WASD on the keyboard
                Bind("W", PadTarget.LStickUp, "MOVE Forward"); Bind("A", PadTarget.LStickLeft, "MOVE Left");
                Bind("S", PadTarget.LStickDown, "MOVE Back");  Bind("D", PadTarget.LStickRight, "MOVE Right");
                // Classic moves run to A and jump to X, unlike Default.
                Bind("LShiftKey", PadTarget.A, "RUN (A)");
                Bind("Space", PadTarget.X, "JUMP / CLIMB (X)");
                // Crouch/rest is on L3 here instead of B.
                Bind("LControlKey", PadTarget.LS, "Tap: CROUCH · Hold: REST (L3)");
                Bind("R", PadTarget.B, "MELEE / Reload (B)");
                Bind("X", PadTarget.B, "MELEE (B)");
                Bind("F", PadTarget.Y, "INTERACT / Vehicle (Y)");
                Bind("WheelUp", PadTarget.Y, "INTERACT / Cycle (Y)");
                Bind("WheelDown", PadTarget.Y, "INTERACT / Cycle (Y)");
                Bind("Tab", PadTarget.LB, "Tap: HOLSTER · Hold: LOADOUT (LB)");
                Bind("Q", PadTarget.RB, "COVER (RB)");
                Bind("E", PadTarget.RB, "COVER / Action (RB)");
                Bind("Mouse3", PadTarget.RB, "COVER (RB)");
                Bind("Mouse1", PadTarget.RT, "SHOOT (RT)");
                Bind("Mouse2", PadTarget.LT, "AIM / INTERACT (LT)");
                Bind("C", PadTarget.RS, "LOOK BEHIND (R3)");
                // Classic passes the same vehicle targets as Default, so driving is identical in
                // both.
                p.AddVehicleDrivingBinds(PadTarget.RT, PadTarget.LT, PadTarget.LStickLeft, PadTarget.LStickRight, PadTarget.RB, PadTarget.LB, PadTarget.LS, PadTarget.RS);
                break;

            // ==========================================================
            // LAYOUT 4: 4/4 Left-Handed — Triggers & Bumpers Swapped · R3 Run · R-Stick Move · A Jump/Climb · B Crouch/Rest · X Melee
            // ==========================================================
            case GtaLayoutId.LeftHanded:
                // Left-handed puts mouse look on the left stick and moves WASD to the right stick.
                p.Mouse.Stick = MouseStick.Left;
                // Move with WASD on the keyboard
                Bind("W", PadTarget.RStickUp, "MOVE Forward (R-Stick)"); Bind("A", PadTarget.RStickLeft, "MOVE Left (R-Stick)");
                Bind("S", PadTarget.RStickDown, "MOVE Back (R-Stick)");  Bind("D", PadTarget.RStickRight, "MOVE Right (R-Stick)");
                // Run is on R3 because the sticks are swapped.
                Bind("LShiftKey", PadTarget.RS, "RUN (R3)");
                Bind("Space", PadTarget.A, "JUMP / CLIMB (A)");
                Bind("LControlKey", PadTarget.B, "Tap: CROUCH · Hold: REST (B)");
                Bind("X", PadTarget.B, "Tap: CROUCH · Hold: REST (B)");
                Bind("R", PadTarget.X, "MELEE / Reload (X)");
                Bind("F", PadTarget.Y, "INTERACT / Vehicle (Y)");
                Bind("WheelUp", PadTarget.Y, "INTERACT / Cycle (Y)");
                Bind("WheelDown", PadTarget.Y, "INTERACT / Cycle (Y)");
                Bind("Q", PadTarget.LB, "COVER (LB)");
                Bind("E", PadTarget.LB, "COVER (LB)");
                // Holster/loadout moves to RB and cover to LB, mirroring the bumpers of the
                // Default layout.
                Bind("Tab", PadTarget.RB, "Tap: HOLSTER · Hold: LOADOUT (RB)");
                Bind("Mouse3", PadTarget.RB, "Tap: HOLSTER · Hold: LOADOUT (RB)");
                // The triggers are swapped: Mouse1 shoots with LT and Mouse2 aims with RT.
                Bind("Mouse1", PadTarget.LT, "SHOOT (LT)");
                Bind("Mouse2", PadTarget.RT, "AIM / INTERACT (RT)");
                Bind("C", PadTarget.LS, "LOOK BEHIND (L3)");
                // Every argument is mirrored from Default: gas LT, brake RT, steering on the right
                // stick, handbrake LB, aim RB, horn R3, look behind L3.
                p.AddVehicleDrivingBinds(PadTarget.LT, PadTarget.RT, PadTarget.RStickLeft, PadTarget.RStickRight, PadTarget.LB, PadTarget.RB, PadTarget.RS, PadTarget.LS);
                break;
        }
        // Reached for layouts 2 to 4 and for unknown ids.
        return p;
    }

    /// <summary>
    /// Always uses Xbox names, whatever the profile's ControllerType, so generated notes show Xbox
    /// labels even on PlayStation profiles. The text is fixed into Note when the binding is
    /// created.
    /// </summary>
    internal static string XboxLabel(PadTarget t) => InputNames.ShortTarget(t, ControllerType.Xbox);

    /// <summary>
    /// Adds eleven bindings to this profile, all under the vehicles scenario. The caller chooses
    /// the targets, so mirrored layouts reuse one key set; F always presses Y and Q always presses
    /// D-Left.
    /// </summary>
    private void AddVehicleDrivingBinds(PadTarget gas, PadTarget brake, PadTarget steerL, PadTarget steerR, PadTarget handbrake, PadTarget aim, PadTarget horn, PadTarget lookBehind)
    {
        // Must equal the scenario string used by the first layout's vehicle column so that all
        // layouts share one vehicle scenario.
        const string Vehicles = "Land / Water Vehicles";
        // Unlike CreateGta6Preset's local Bind, this one fixes Scenario to the vehicles value and
        // has no optional parameters.
        void Bind(string key, PadTarget t, string note) => Bindings.Add(new Binding { Input = key, Target = t, Note = note, Activator = KeyActivator.Regular, Mode = BindMode.Hold, Scenario = Vehicles });
        // The note is built from the chosen target; with Default's gas of RT it reads "Accelerate
        // (" plus the Xbox label of RT plus ")".
        Bind("W", gas,      $"Accelerate ({XboxLabel(gas)})");
        Bind("S", brake,    $"Brake / Reverse ({XboxLabel(brake)})");
        Bind("A", steerL,   $"Steer Left ({XboxLabel(steerL)})");
        Bind("D", steerR,   $"Steer Right ({XboxLabel(steerR)})");
        Bind("Space", handbrake,$"Handbrake ({XboxLabel(handbrake)})");
        Bind("E", horn,     $"Horn ({XboxLabel(horn)})");
        Bind("F", PadTarget.Y,     "Exit Vehicle (Y)");
        Bind("C", lookBehind, $"Look Behind ({XboxLabel(lookBehind)})");
        Bind("Mouse2", aim, $"Drive-by Aim ({XboxLabel(aim)})");
        // Drive-by shoot reuses the handbrake target, so Mouse1 and Space press the same button in
        // vehicles.
        Bind("Mouse1", handbrake,$"Drive-by Shoot ({XboxLabel(handbrake)} while aiming)");
        // Q's radio binding and Space's handbrake sit alongside the all-scenario Q and Space binds
        // that the layouts add earlier.
        Bind("Q", PadTarget.DLeft, "Radio Station (D-Left)");
    }
}
