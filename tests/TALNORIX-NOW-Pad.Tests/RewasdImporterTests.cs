/*
 * Tests RewasdImporter.Import on three kinds of input. A sample reWASD config is copied beside the
 * test binaries, a minimal config has no name, and two files are malformed. An imported profile
 * gets the Custom layout id and input names spelled the way InputNames uses them.
 */
using Xunit;

namespace AlvoFen.Tests;

public class RewasdImporterTests : DataFolder
{
    [Fact]
    public void Import_TurnsBaseLayerKeyMappingsIntoBindings()
    {
        // AppContext.BaseDirectory is the test output folder, so the sample must be copied there
        // under Data.
        var p = RewasdImporter.Import(Path.Combine(AppContext.BaseDirectory, "Data", "sample.rewasd"));

        Assert.Equal(("GTA Test Config", GtaLayoutId.Custom), (p.Name, p.LayoutId));
        // Tuples are compared in order, so this also fixes the order in which bindings come out.
        var got = p.Bindings.Select(b => (b.Input, b.Target, b.Activator, b.Mode, b.Note, b.Scenario)).ToList();
        // D1 appears twice, once with RT and once with RB, with the same activator, mode and note.
        Assert.Equal(new[]
        {
            ("W", PadTarget.A, KeyActivator.SingleTap, BindMode.Hold, "Jump", "All"),
            ("LShiftKey", PadTarget.LS, KeyActivator.LongHold, BindMode.Toggle, "", "All"),
            ("D1", PadTarget.RT, KeyActivator.DoubleTap, BindMode.Turbo, "Fire", "All"),
            ("D1", PadTarget.RB, KeyActivator.DoubleTap, BindMode.Turbo, "Fire", "All"),
            ("Oemcomma", PadTarget.Start, KeyActivator.Regular, BindMode.TapPulse, "", "All"),
            ("Home", PadTarget.Guide, KeyActivator.Regular, BindMode.Hold, "", "All"),
        }, got);
        // Each turbo binding gets an 80 ms interval.
        Assert.All(p.Bindings.Where(b => b.Mode == BindMode.Turbo), b => Assert.Equal(80, b.TurboMs));
        Assert.All(p.Bindings, b => Assert.True(InputNames.ToCode(b.Input) > 0, b.Input));
    }

    [Fact]
    public void Import_NamesTheProfileAfterTheFileWhenTheConfigHasNoName()
    {
        // Root is the temporary folder from DataFolder, deleted when the test ends.
        string file = Path.Combine(Root, "My Layout.rewasd");
        // Without a config name, the profile name comes from the file name without its extension.
        File.WriteAllText(file, """{ "config": {}, "masks": [], "mappings": [] }""");
        var p = RewasdImporter.Import(file);
        Assert.Equal("My Layout", p.Name);
        Assert.Empty(p.Bindings);
    }

    /// <summary>
    /// One input is not JSON at all; the other is JSON with no "mappings" entry. ThrowsAny accepts
    /// any exception type.
    /// </summary>
    [Theory]
    [InlineData("this is not json")]
    [InlineData("""{ "config": { "name": "x" }, "masks": [] }""")]
    public void Import_ThrowsOnAFileThatIsNotAReWasdConfig(string content)
    {
        string file = Path.Combine(Root, "bad.rewasd");
        File.WriteAllText(file, content);
        Assert.ThrowsAny<Exception>(() => RewasdImporter.Import(file));
    }
}
