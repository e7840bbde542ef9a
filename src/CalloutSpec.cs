namespace AlvoFen;

/// <summary>
/// Immutable specification for a callout hint: a physical button, its glyph, and
/// the action(s) it performs (tap, hold).
/// </summary>
public record CalloutSpec(
    PadTarget Target,
    string ButtonGlyph,
    string TapLabel,
    string? HoldLabel = null,
    bool IsLeft = true);
