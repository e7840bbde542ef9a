/*
 * Reads a reWASD JSON config and builds a new Profile from it. Masks are indexed by id first,
 * because each mapping refers to its trigger key only through a mask id. A mapping is kept only if
 * it is on the base layer, its mask holds exactly one key, and that key's description begins with
 * "DIK_". Its macro steps are then reduced to the distinct known gamepad buttons, and one Binding
 * is made per button. The activator's type and mode set how the binding fires. KeyName converts
 * the DirectInput key name into the key name the binding stores.
 */
using System.IO;
using System.Text.Json.Nodes;

namespace AlvoFen;

/// <summary>
/// Turns a reWASD config (.rewasd, JSON) into a new profile: each base-layer mapping of one keyboard key onto
/// gamepad buttons becomes one binding per button. Shift layers, combos, mouse or gamepad sources and gamepad
/// outputs that have no PadTarget have no place in a profile and are left out.
/// </summary>
public static class RewasdImporter
{
    // DirectInput key names that differ from the WinForms Keys names InputNames uses.
    private static readonly Dictionary<string, string> DikNames = new()
    {
        ["LCONTROL"] = "LControlKey", ["RCONTROL"] = "RControlKey", ["LSHIFT"] = "LShiftKey", ["RSHIFT"] = "RShiftKey",
        ["LMENU"] = "LMenu", ["RMENU"] = "RMenu", ["MINUS"] = "OemMinus", ["EQUALS"] = "Oemplus",
        ["LBRACKET"] = "OemOpenBrackets", ["RBRACKET"] = "OemCloseBrackets", ["SEMICOLON"] = "OemSemicolon",
        ["APOSTROPHE"] = "OemQuotes", ["GRAVE"] = "Oemtilde", ["BACKSLASH"] = "OemPipe", ["COMMA"] = "Oemcomma",
        ["PERIOD"] = "OemPeriod", ["SLASH"] = "OemQuestion", ["PRIOR"] = "PageUp", ["NEXT"] = "PageDown",
    };

    // reWASD gamepad button ids.
    private static readonly Dictionary<int, PadTarget> PadButtons = new()
    {
        [1] = PadTarget.A, [2] = PadTarget.B, [3] = PadTarget.X, [4] = PadTarget.Y, [5] = PadTarget.LB, [6] = PadTarget.RB,
        [7] = PadTarget.Back, [8] = PadTarget.Start, [9] = PadTarget.LS, [10] = PadTarget.RS, [11] = PadTarget.Guide,
        [33] = PadTarget.DUp, [34] = PadTarget.DDown, [35] = PadTarget.DLeft, [36] = PadTarget.DRight,
        [51] = PadTarget.LT, [52] = PadTarget.RT,
    };

    public static Profile Import(string path)
    {
        var root = JsonNode.Parse(File.ReadAllText(path));
        // Throws when the JSON has no "mappings" array; malformed JSON or an unreadable file
        // throws from the two calls before.
        var mappings = root?["mappings"] as JsonArray ?? throw new InvalidDataException("This is not a reWASD config: it has no mappings list.");
        var masks = new Dictionary<int, JsonArray?>();
        // A missing "masks" list leaves the index empty, so every mapping is skipped. A repeated
        // id keeps the last set.
        foreach (var m in root!["masks"] as JsonArray ?? new JsonArray())
            if (m?["id"] is JsonValue id) masks[(int)id] = m["set"] as JsonArray;

        string? name = (string?)root["config"]?["name"];
        // Falls back to the file name, so "Race.rewasd" with no config name gives a profile named
        // "Race".
        var p = new Profile { Name = string.IsNullOrWhiteSpace(name) ? Path.GetFileNameWithoutExtension(path) : name };

        foreach (var mapping in mappings)
        {
            var condition = mapping?["condition"];
            // A missing shiftId counts as the base layer; any nonzero one is a shift layer and is
            // skipped.
            if ((int?)condition?["shiftId"] is int shift && shift != 0) continue;
            // A set of more than one key is a combo and is skipped; a mask id that is not in the
            // index, or a set that is not an array, is skipped as well.
            if (condition?["mask"]?["id"] is not JsonValue maskId || !masks.TryGetValue((int)maskId, out var set) || set?.Count != 1) continue;
            string dik = (string?)set[0]?["description"] ?? "";
            if (!dik.StartsWith("DIK_")) continue;

            var activator = condition["mask"]?["activator"];
            // Macro steps with no gamepad buttonId, or with an id that is not in PadButtons, are
            // dropped. Distinct makes a button pressed twice in one macro give one binding, and a
            // mapping with no known button adds nothing.
            var targets = (mapping!["macros"] as JsonArray ?? new JsonArray())
                .Select(step => (int?)step?["gamepad"]?["buttonId"])
                .Where(id => id.HasValue && PadButtons.ContainsKey(id.Value))
                .Select(id => PadButtons[id!.Value]).Distinct();
            foreach (var target in targets)
            {
                var b = new Binding
                {
                    Input = KeyName(dik[4..]),
                    Target = target,
                    Activator = (string?)activator?["type"] switch
                    {
                        "single" => KeyActivator.SingleTap, "long" => KeyActivator.LongHold, "double" => KeyActivator.DoubleTap, _ => KeyActivator.Regular,
                    },
                    Note = (string?)mapping["description"] ?? "",
                    Scenario = "All",
                };
                // Any other or missing mode leaves Mode at the value Binding gives it.
                switch ((string?)activator?["mode"])
                {
                    case "hold_until_release": b.Mode = BindMode.Hold; break;
                    // TurboMs is taken from the "pause" parameter only when that is an integer;
                    // otherwise the Binding's own TurboMs stays.
                    case "turbo": b.Mode = BindMode.Turbo; if ((int?)activator!["params"]?["pause"] is int ms) b.TurboMs = ms; break;
                    case "toggle": b.Mode = BindMode.Toggle; break;
                    case "onetime": b.Mode = BindMode.TapPulse; break;
                }
                p.Bindings.Add(b);
            }
        }
        return p;
    }

    /// <summary>
    /// Tried in order: the table ("RSHIFT" to "RShiftKey"), a single digit ("5" to "D5"), a numpad
    /// key ("NUMPAD7" to "NumPad7"), and otherwise the first letter kept with the rest lowercased
    /// ("SPACE" to "Space", "F1" unchanged).
    /// </summary>
    private static string KeyName(string dik) =>
        DikNames.TryGetValue(dik, out var name) ? name
        : dik.Length == 1 && char.IsDigit(dik[0]) ? "D" + dik
        : dik.StartsWith("NUMPAD") ? "NumPad" + dik[6..]
        : dik[..1] + dik[1..].ToLowerInvariant();
}
