/*
 * Tests Profile persistence and the built-in GTA presets. Each test runs against a new temporary
 * data folder set up by DataFolder. They cover how LoadAll seeds and repairs presets, the
 * save/load round trip, Clone's independence from the original, the way layouts differ, and
 * whether every preset binding can be hooked.
 */
using Xunit;

namespace AlvoFen.Tests;

public class ProfileTests : DataFolder
{
    /// <summary>
    /// The layout ids in the order LoadAll must return the seeded presets; the assert at 256 shows
    /// this matches the order of GtaLayouts.
    /// </summary>
    private static readonly GtaLayoutId[] BuiltIn = { GtaLayoutId.AlvoFen, GtaLayoutId.Default, GtaLayoutId.Classic, GtaLayoutId.LeftHanded };

    [Fact]
    public void LoadAll_OnAnEmptyFolder_CreatesAndSavesTheFourPresetsInLayoutOrder()
    {
        var list = Profile.LoadAll();

        Assert.Equal(BuiltIn, list.Select(p => p.LayoutId));
        Assert.Equal(Profile.GtaLayouts.Select(l => l.ProfileName), list.Select(p => p.Name));
        // Four JSON files show the presets were saved to disk, not only built in memory.
        Assert.Equal(4, Directory.GetFiles(Profile.Folder, "*.json").Length);
        Assert.Equal(4, Profile.LoadAll().Count);   // a second start finds them and adds none
    }

    [Fact]
    public void SavedProfile_LoadsBackWithItsBindingsMouseSettingsAndEnums()
    {
        // The name holds "/", which a file name can't; Save must still write a file and Load must
        // give back the name unchanged.
        var p = new Profile { Name = "My / Setup", ControllerType = ControllerType.Xbox, UnlockMode = UnlockMode.Hold, BlockUnmappedKeys = true, ActiveScenario = "Melee" };
        p.Mouse.Stick = MouseStick.Left; p.Mouse.SensitivityX = 22.5; p.Mouse.InvertY = true;
        // Each field is set away from its default, so the tuple assert below catches any field
        // that is lost.
        p.Bindings.Add(new Binding { Input = "Mouse4", Target = PadTarget.DLeft, Activator = KeyActivator.DoubleTap, Mode = BindMode.Turbo, TurboMs = 45, Scenario = "Aiming", Note = "n" });
        p.Save();

        var back = Profile.Load(p.FilePath)!;

        Assert.Equal("My / Setup", back.Name);
        Assert.Equal((ControllerType.Xbox, UnlockMode.Hold, true, "Melee"), (back.ControllerType, back.UnlockMode, back.BlockUnmappedKeys, back.ActiveScenario));
        Assert.Equal((MouseStick.Left, 22.5, true), (back.Mouse.Stick, back.Mouse.SensitivityX, back.Mouse.InvertY));
        var b = Assert.Single(back.Bindings);
        Assert.Equal(("Mouse4", PadTarget.DLeft, KeyActivator.DoubleTap, BindMode.Turbo, 45, "Aiming", "n"), (b.Input, b.Target, b.Activator, b.Mode, b.TurboMs, b.Scenario, b.Note));
    }

    [Fact]
    public void Clone_IsDeep()
    {
        var original = Profile.CreateGta6Preset(GtaLayoutId.Default);
        int count = original.Bindings.Count;
        var clone = original.Clone();

        // Input is changed before Clear, so a Binding object shared with the original would show
        // "F9" there instead of "Home".
        clone.Name = "Copy"; clone.Bindings[0].Input = "F9"; clone.Bindings.Clear(); clone.Mouse.Curve = 2; clone.Processes.Clear();

        Assert.Equal("GTA 6 — 2/4 Default", original.Name);
        Assert.Equal(count, original.Bindings.Count);
        Assert.Equal("Home", original.Bindings[0].Input);
        Assert.Equal(1.0, original.Mouse.Curve);
        Assert.NotEmpty(original.Processes);
    }

    [Fact]
    public void LoadAll_DeletesStalePresets_RebuildsOutdatedOnes_KeepsRenamedOnesAndSkipsBrokenFiles()
    {
        // A file named like a preset, but with a name that no current layout uses; LoadAll must
        // delete it.
        new Profile { Name = "GTA 6 — 1/3 Default" }.Save();                   // a stale preset name
        var outdated = Profile.CreateGta6Preset(GtaLayoutId.Classic);
        outdated.PresetVersion = 1; outdated.Bindings.Clear(); outdated.Save();  // default name, older revision
        var renamed = Profile.CreateGta6Preset(GtaLayoutId.Default);
        renamed.Name = "My Default"; renamed.PresetVersion = 1; renamed.Bindings.RemoveAt(0); renamed.Save();
        // Unreadable JSON must be skipped without making LoadAll fail.
        File.WriteAllText(Path.Combine(Profile.Folder, "broken.json"), "{ not json");

        var list = Profile.LoadAll();

        Assert.DoesNotContain(list, p => p.Name == "GTA 6 — 1/3 Default");
        // A new Profile with the same name gives the path, which shows the file itself was removed
        // and not only left out of the list.
        Assert.False(File.Exists(new Profile { Name = "GTA 6 — 1/3 Default" }.FilePath));
        var rebuilt = list.Single(p => p.Name == outdated.Name);
        Assert.Equal(Profile.CurrentPresetVersion, rebuilt.PresetVersion);
        Assert.Equal(Profile.CreateGta6Preset(GtaLayoutId.Classic).Bindings.Count, rebuilt.Bindings.Count);
        // Reading the file again shows the rebuilt preset was also written back to disk.
        Assert.Equal(Profile.CurrentPresetVersion, Profile.Load(outdated.FilePath)!.PresetVersion);
        var kept = list.Single(p => p.Name == "My Default");
        // The renamed copy keeps version 1 and its one missing binding, so LoadAll leaves alone an
        // outdated preset whose name no longer matches a preset name.
        Assert.Equal((1, renamed.Bindings.Count), (kept.PresetVersion, kept.Bindings.Count));
        Assert.Equal(5, list.Count);   // the four presets (Default recreated beside the renamed copy) and the renamed one
    }

    [Fact]
    public void EachLayout_GivesItsOwnPreset_AndAnUnknownIdGivesTheFirst()
    {
        foreach (var info in Profile.GtaLayouts)
        {
            var p = Profile.CreateGta6Preset(info.Id);
            Assert.Equal((info.ProfileName, info.Id, Profile.CurrentPresetVersion), (p.Name, p.LayoutId, p.PresetVersion));
            // W's target shows which stick the movement keys drive.
            var moveW = p.Bindings.First(b => b.Input == "W").Target;
            if (info.Id == GtaLayoutId.LeftHanded)
                Assert.Equal((MouseStick.Left, PadTarget.RStickUp), (p.Mouse.Stick, moveW));
            else
                Assert.Equal((MouseStick.Right, PadTarget.LStickUp), (p.Mouse.Stick, moveW));
        }
        var left = Profile.CreateGta6Preset(GtaLayoutId.LeftHanded);
        Assert.Equal(new[] { PadTarget.RStickUp, PadTarget.RStickLeft, PadTarget.RStickDown, PadTarget.RStickRight },
            new[] { "W", "A", "S", "D" }.Select(k => left.Bindings.First(b => b.Input == k).Target));

        // 99 is no defined layout id; it falls back to the first entry of GtaLayouts, as
        // Gta6Default also does.
        var unknown = Profile.CreateGta6Preset((GtaLayoutId)99);
        Assert.Equal((Profile.GtaLayouts[0].ProfileName, Profile.GtaLayouts[0].Id), (unknown.Name, unknown.LayoutId));
        Assert.Equal(Profile.GtaLayouts[0].Id, Profile.Gta6Default().LayoutId);
    }

    [Fact]
    public void EveryPresetBinding_HasATargetAndAKeyTheEngineCanHook()
    {
        foreach (var info in Profile.GtaLayouts)
            foreach (var b in Profile.CreateGta6Preset(info.Id).Bindings)
            {
                Assert.NotEqual(PadTarget.None, b.Target);
                // A code above zero means InputNames knows the key; the message names the scheme
                // and key that failed.
                Assert.True(InputNames.ToCode(b.Input) > 0, $"{info.SchemeName}: '{b.Input}' has no key code");
            }
    }
}
