using System;

namespace AlvoFen;

/// <summary>
/// Metadata for one of the GTA‑family custom layouts.
/// </summary>
public class GtaLayoutInfo
{
    /// <summary>
    /// Id and Index are set independently, and nothing here checks that they agree.
    /// </summary>
    public GtaLayoutId Id { get; init; }
    /// <summary>
    /// Text members default to empty strings and Callouts to an empty array, so a partial
    /// initializer gives blank text and no hints.
    /// </summary>
    public int Index { get; init; }

    /// <summary>Layout's name as shown in the UI.</summary>
    public string SchemeName { get; init; } = "";

    /// <summary>Short profile label used when applying the custom layout.</summary>
    public string ProfileName { get; init; } = "";

    /// <summary>Game family / edition that ships this layout.</summary>
    public string Subtitle { get; init; } = "";

    /// <summary>Description of the layout.</summary>
    public string Summary { get; init; } = "";

    /// <summary>Callout hints for the layout's buttons.</summary>
    public CalloutSpec[] Callouts { get; init; } = Array.Empty<CalloutSpec>();
}
