namespace AlvoFen;

/// <summary>
/// A single remap or action entry: keyboard key/mouse button mapped to a physical
/// controller target, with input, amount, mode and turbo settings, and a scenario.
/// </summary>
public class Binding
{
    public PadTarget Target { get; set; }
    public KeyActivator Activator { get; set; }
    public string Input { get; set; } = "";
    public BindMode Mode { get; set; }
    /// <summary>
    /// Amount defaults to 100. No range is enforced here.
    /// </summary>
    public int Amount { get; set; } = 100;
    /// <summary>
    /// Turbo repeat interval in milliseconds, 60 by default.
    /// </summary>
    public int TurboMs { get; set; } = 60;
    public string Note { get; set; } = "";

    // Scenario this binding activates on.
    public string Scenario { get; set; } = "On Foot";
}

/// <summary>
/// Mouse-look behavior: which stick mouse movement drives, per-axis sensitivity,
/// anti-deadzone, curve, smoothing and Y-axis inversion.
/// </summary>
public class MouseSettings
{
    public MouseStick Stick { get; set; }
    /// <summary>
    /// Both axes default to 14, so horizontal and vertical look speed match until one is changed.
    /// </summary>
    public double SensitivityX { get; set; } = 14;
    public double SensitivityY { get; set; } = 14;
    public double AntiDeadzone { get; set; } = 32.5;
    public double Curve { get; set; } = 1.0;
    /// <summary>
    /// Smoothing window in milliseconds, 12 by default.
    /// </summary>
    public double SmoothingMs { get; set; } = 12;
    public bool InvertY { get; set; }
}
