/*
 * Checks the naming helpers. On PlayStation they swap Xbox button words for PlayStation ones.
 * Button names and glyphs follow the controller type, and input names round-trip through key
 * codes.
 */
using Xunit;

namespace AlvoFen.Tests;

public class NameTests
{
    [Fact]
    public void FormatLabel_RenamesButtonWordsForPlayStation_AndLeavesXboxLabelsAsTheyAre()
    {
        // The label uses Xbox words: for PlayStation LB becomes L1, RT becomes R2 and B becomes ○,
        // while X stays X.
        const string label = "Drive-by Aim (LB) · SHOOT (RT) · Crouch (X / B)";
        Assert.Equal("Drive-by Aim (L1) · SHOOT (R2) · Crouch (X / ○)", ControllerNames.FormatLabel(label, ControllerType.PlayStation));
        Assert.Equal(label, ControllerNames.FormatLabel(label, ControllerType.Xbox));
        Assert.Equal("", ControllerNames.FormatLabel("", ControllerType.PlayStation));
    }

    [Fact]
    public void ButtonNamesAndGlyphs_FollowTheControllerType()
    {
        Assert.Equal(("✕ Cross", "A"), (ControllerNames.ButtonName(PadTarget.A, ControllerType.PlayStation), ControllerNames.ButtonName(PadTarget.A, ControllerType.Xbox)));
        Assert.Equal(("SHARE", "⧉"), (ControllerNames.Glyph(PadTarget.Back, ControllerType.PlayStation), ControllerNames.Glyph(PadTarget.Back, ControllerType.Xbox)));
        // ShortTarget with no controller type gives the Xbox name, as "LT" shows.
        Assert.Equal(("L2", "LT"), (InputNames.ShortTarget(PadTarget.LT, ControllerType.PlayStation), InputNames.ShortTarget(PadTarget.LT)));
    }

    [Fact]
    public void InputNames_RoundTripThePresetKeysAndTheMouseAndWheelNames()
    {
        // Collects every input used by any layout's preset, plus a few extra mouse and key names;
        // Distinct checks each name once.
        var names = Profile.GtaLayouts.SelectMany(l => Profile.CreateGta6Preset(l.Id).Bindings).Select(b => b.Input)
            .Concat(new[] { "Mouse4", "Mouse5", "D0", "OemQuestion" }).Distinct();
        foreach (var name in names)
            Assert.Equal(name, InputNames.ToName(InputNames.ToCode(name)));
        // An unknown name maps to code 0, the value the preset and import tests treat as having no
        // key code.
        Assert.Equal(0, InputNames.ToCode("NoSuchKey"));
    }

    [Fact]
    public void Pretty_NamesKeysAndMouseButtonsForPeople()
    {
        // Compared by position: Mouse1 becomes "L-Click", LShiftKey becomes "L-Shift", Oemcomma
        // becomes "," and D1 becomes "1", while W stays as it is.
        Assert.Equal(new[] { "L-Click", "Wheel ↓", "L-Shift", "Enter", ",", "1", "Esc", "W" },
            new[] { "Mouse1", "WheelDown", "LShiftKey", "Return", "Oemcomma", "D1", "Escape", "W" }.Select(InputNames.Pretty));
    }
}
