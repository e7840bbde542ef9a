/*
 * Converts input names to numeric codes and back, turns names into short display labels, and
 * labels controller targets in Xbox or PlayStation style. Mouse buttons use small codes, wheel
 * directions use 4097 and 4098, and keys come from the Windows Forms Keys enum cut down to their
 * low byte. A snapshot struct holds raw controller state, with pressed targets stored as bits in
 * one mask.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AlvoFen;

public static class InputNames
{
    /// <summary>
    /// These equal the Keys values for LButton, RButton, MButton, XButton1 and XButton2, so those
    /// key names parse to the same codes.
    /// </summary>
    const int MOUSE_LEFT = 1, MOUSE_RIGHT = 2, MOUSE_MIDDLE = 4, MOUSE_X1 = 5, MOUSE_X2 = 6;
    const int MOUSE_WHEEL_UP = 4097, MOUSE_WHEEL_DOWN = 4098;
    public const int WheelUp = MOUSE_WHEEL_UP, WheelDown = MOUSE_WHEEL_DOWN, Max = 4096 + 256;

    public static int ToCode(string name) => name switch
    {
        "Mouse1" => MOUSE_LEFT, "Mouse2" => MOUSE_RIGHT, "Mouse3" => MOUSE_MIDDLE,
        "Mouse4" => MOUSE_X1,  "Mouse5" => MOUSE_X2, "WheelUp" => MOUSE_WHEEL_UP, "WheelDown" => MOUSE_WHEEL_DOWN,
        _ => Enum.TryParse<Keys>(name, true, out var k) ? (int)k & 0xFF : 0,
    };

    public static string ToName(int code) => code switch
    {
        MOUSE_LEFT => "Mouse1", MOUSE_RIGHT => "Mouse2", MOUSE_MIDDLE => "Mouse3",
        MOUSE_X1 => "Mouse4", MOUSE_X2 => "Mouse5", MOUSE_WHEEL_UP => "WheelUp", MOUSE_WHEEL_DOWN => "WheelDown",
        13 => "Return",
        _ => ((Keys)code).ToString(),
    };

    public static string Pretty(string name) => name switch
    {
        "Mouse1" => "L-Click", "Mouse2" => "R-Click", "Mouse3" => "M-Click",
        "Mouse4" => "Mouse 4", "Mouse5" => "Mouse 5",
        "WheelUp" => "Wheel ↑", "WheelDown" => "Wheel ↓",
        "LShiftKey" => "L-Shift", "RShiftKey" => "R-Shift",
        "LControlKey" => "L-Ctrl", "RControlKey" => "R-Ctrl",
        "LMenu" => "L-Alt", "RMenu" => "R-Alt",
        "Return" => "Enter", "Back" => "Backspace",
        "Oemcomma" => ",", "OemPeriod" => ".", "OemMinus" => "-", "Oemplus" => "=",
        "OemQuestion" => "/", "OemSemicolon" => ";", "OemQuotes" => "'",
        "OemOpenBrackets" => "[", "OemCloseBrackets" => "]", "OemPipe" => "\\", "Oemtilde" => "`",
        "Capital" => "Caps", "Escape" => "Esc", "LWin" => "Win", "RWin" => "R-Win",
        _ when name.StartsWith("D") && name.Length == 2 && char.IsDigit(name[1]) => name[1..],
        _ => name,
    };

    /// <summary>
    /// Only PlayStation style renames the face, shoulder, trigger and menu buttons, and Xbox style
    /// keeps enum names such as "LB".
    /// </summary>
    public static string ShortTarget(PadTarget t, ControllerType type = ControllerType.Xbox) {
        if (type == ControllerType.PlayStation) {
            return t switch {
                PadTarget.A => "✕", PadTarget.B => "○", PadTarget.X => "□", PadTarget.Y => "△",
                PadTarget.LB => "L1", PadTarget.RB => "R1", PadTarget.LT => "L2", PadTarget.RT => "R2",
                PadTarget.LS => "L3", PadTarget.RS => "R3", PadTarget.Back => "Share", PadTarget.Start => "Opt",
                PadTarget.Guide => "PS",
                PadTarget.LStickUp => "L3↑", PadTarget.LStickDown => "L3↓", PadTarget.LStickLeft => "L3←", PadTarget.LStickRight => "L3→",
                PadTarget.RStickUp => "R3↑", PadTarget.RStickDown => "R3↓", PadTarget.RStickLeft => "R3←", PadTarget.RStickRight => "R3→",
                PadTarget.DUp => "D↑", PadTarget.DDown => "D↓", PadTarget.DLeft => "D←", PadTarget.DRight => "D→",
                _ => t.ToString()
            };
        }
        return t switch {
            PadTarget.LStickUp => "LS↑",    PadTarget.LStickDown => "LS↓",
            PadTarget.LStickLeft => "LS←",  PadTarget.LStickRight => "LS→",
            PadTarget.RStickUp => "RS↑",    PadTarget.RStickDown => "RS↓",
            PadTarget.RStickLeft => "RS←",  PadTarget.RStickRight => "RS→",
            PadTarget.DUp => "D↑",   PadTarget.DDown => "D↓",
            PadTarget.DLeft => "D←", PadTarget.DRight => "D→",
            _ => t.ToString(),
        };
    }
}

public struct PadSnapshot
{
    public uint  ButtonsMask;
    public byte  LT, RT;
    public short LX, LY, RX, RY;

    public readonly bool Has(PadTarget t) => (ButtonsMask & (1 << (int)t)) != 0;

    public readonly string FormatButtons()
    {
        if (ButtonsMask == 0) return "—";
        var names = new List<string>(8);
        foreach (var t in Enum.GetValues<PadTarget>())
            if ((int)t != 0 && Has(t)) names.Add(t.ToString());
        return string.Join(" + ", names);
    }
}
