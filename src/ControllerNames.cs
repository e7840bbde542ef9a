/*
 * Turns a PadTarget into display text for the active controller. The PlayStation branch has its
 * own names and glyphs, and any other ControllerType value gets the Xbox-style text. Any target
 * missing from a switch falls back to its enum name through ToString. ButtonName gives the long
 * form, such as "✕ Cross" or "Left Stick ↑". Glyph gives the compact form, and every stick
 * direction collapses to just "L" or "R". FormatLabel rewrites Xbox-style button words inside free
 * text. All three members are pure functions with no shared state, so they can be called in any
 * order.
 */
namespace AlvoFen;

/// <summary>
/// Canonical names and glyphs for PlayStation and Xbox controller controls, and
/// helpers to straighten button words that appear *inside* other labels.
/// </summary>
public static class ControllerNames
{
    /// <summary>The human-facing name of a pad control on the given controller.</summary>
    public static string ButtonName(PadTarget target, ControllerType type) => type == ControllerType.PlayStation
        ? target switch
        {
            PadTarget.A => "✕ Cross", PadTarget.B => "○ Circle", PadTarget.X => "□ Square", PadTarget.Y => "△ Triangle",
            PadTarget.LB => "L1", PadTarget.RB => "R1", PadTarget.LT => "L2", PadTarget.RT => "R2",
            PadTarget.LS => "L3", PadTarget.RS => "R3", PadTarget.Back => "Share / Touchpad", PadTarget.Start => "Options",
            PadTarget.Guide => "PS Button", PadTarget.DUp => "D-Pad ↑", PadTarget.DDown => "D-Pad ↓",
            PadTarget.DLeft => "D-Pad ←", PadTarget.DRight => "D-Pad →",
            PadTarget.LStickUp => "Left Stick ↑", PadTarget.LStickDown => "Left Stick ↓",
            PadTarget.LStickLeft => "Left Stick ←", PadTarget.LStickRight => "Left Stick →",
            PadTarget.RStickUp => "Right Stick ↑", PadTarget.RStickDown => "Right Stick ↓",
            PadTarget.RStickLeft => "Right Stick ←", PadTarget.RStickRight => "Right Stick →",
            _ => target.ToString()
        }
        : target switch
        {
            PadTarget.A => "A", PadTarget.B => "B", PadTarget.X => "X", PadTarget.Y => "Y",
            PadTarget.LB => "LB", PadTarget.RB => "RB", PadTarget.LT => "LT", PadTarget.RT => "RT",
            PadTarget.LS => "L3", PadTarget.RS => "R3", PadTarget.Back => "Back / View", PadTarget.Start => "Start / Menu",
            PadTarget.Guide => "Xbox Guide", PadTarget.DUp => "D-Pad ↑", PadTarget.DDown => "D-Pad ↓",
            PadTarget.DLeft => "D-Pad ←", PadTarget.DRight => "D-Pad →",
            PadTarget.LStickUp => "Left Stick ↑", PadTarget.LStickDown => "Left Stick ↓",
            PadTarget.LStickLeft => "Left Stick ←", PadTarget.LStickRight => "Left Stick →",
            PadTarget.RStickUp => "Right Stick ↑", PadTarget.RStickDown => "Right Stick ↓",
            PadTarget.RStickLeft => "Right Stick ←", PadTarget.RStickRight => "Right Stick →",
            _ => target.ToString()
        };

    // Compact native glyph for the face/shoulder buttons; other controls use their word.
    public static string Glyph(PadTarget target, ControllerType type) => type == ControllerType.PlayStation
        ? target switch
        {
            PadTarget.A => "✕", PadTarget.B => "○", PadTarget.X => "□", PadTarget.Y => "△",
            PadTarget.LB => "L1", PadTarget.RB => "R1", PadTarget.LT => "L2", PadTarget.RT => "R2",
            PadTarget.LS => "L3", PadTarget.RS => "R3", PadTarget.Back => "SHARE", PadTarget.Start => "OPT", PadTarget.Guide => "PS",
            PadTarget.DUp => "✚↑", PadTarget.DDown => "✚↓", PadTarget.DLeft => "✚←", PadTarget.DRight => "✚→",
            PadTarget.LStickUp or PadTarget.LStickDown or PadTarget.LStickLeft or PadTarget.LStickRight => "L",
            PadTarget.RStickUp or PadTarget.RStickDown or PadTarget.RStickLeft or PadTarget.RStickRight => "R",
            _ => target.ToString()
        }
        : target switch
        {
            PadTarget.A => "A", PadTarget.B => "B", PadTarget.X => "X", PadTarget.Y => "Y",
            PadTarget.LB => "LB", PadTarget.RB => "RB", PadTarget.LT => "LT", PadTarget.RT => "RT",
            PadTarget.LS => "L3", PadTarget.RS => "R3", PadTarget.Back => "⧉", PadTarget.Start => "≡", PadTarget.Guide => "❖",
            PadTarget.DUp => "✚↑", PadTarget.DDown => "✚↓", PadTarget.DLeft => "✚←", PadTarget.DRight => "✚→",
            PadTarget.LStickUp or PadTarget.LStickDown or PadTarget.LStickLeft or PadTarget.LStickRight => "L",
            PadTarget.RStickUp or PadTarget.RStickDown or PadTarget.RStickLeft or PadTarget.RStickRight => "R",
            _ => target.ToString()
        };

    /// <summary>
    /// Renames native button words inside free text (a mapping reason, a combo title)
    /// to the active controller's names. Returns the label unchanged for Xbox, so
    /// callers can run every label through it unconditionally.
    /// </summary>
    public static string FormatLabel(string label, ControllerType type)
    {
        // A null or empty label comes back as it is, so null stays null. The check is "not
        // PlayStation" rather than "is Xbox", so every non-PlayStation type skips the rewrite.
        if (string.IsNullOrEmpty(label) || type != ControllerType.PlayStation)
            return label;
        // Each Replace is an ordinal, case-sensitive substring swap applied wherever the text
        // occurs. The replacements ("L1", "○" and so on) never contain an earlier search string,
        // so the order of the chain cannot cause a value to be rewritten twice. Bare face letters
        // are left alone because A, B, X and Y also appear in ordinary words. Only the "/ A)" form
        // inside a closing parenthesis is touched. For example, "Sprint (LB / A)" becomes "Sprint
        // (L1 / A)" after the first call and then "Sprint (L1 / ✕)". A lowercase "lb" or a spaced
        // "L B" passes through unchanged.
        return label
            .Replace("LB", "L1").Replace("RB", "R1").Replace("LT", "L2").Replace("RT", "R2")
            .Replace("/ B)", "/ ○)").Replace("/ A)", "/ ✕)").Replace("/ X)", "/ □)").Replace("/ Y)", "/ △)");
    }
}
