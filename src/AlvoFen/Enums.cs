/*
 * Shared enumerations for bind behaviour, controller style, layouts, key activation,
 * mouse-to-stick routing, gamepad targets, schematic views and unlock mode. They hold values only
 * and contain no logic.
 */
namespace AlvoFen;

public enum BindMode
{
    Hold,
    TapPulse,
    HoldPulse,
    Toggle,
    Turbo
}

public enum ControllerType
{
    Xbox,
    PlayStation
}

public enum GtaLayoutId
{
    Custom,
    /// <summary>
    /// None is an alias of Custom and both equal zero, so the two compare equal and a default
    /// layout value matches both.
    /// </summary>
    None = Custom,
    AlvoFen,
    Default,
    Classic,
    LeftHanded
}

public enum KeyActivator
{
    Regular,
    SingleTap,
    LongHold,
    DoubleTap
}

public enum MouseStick
{
    Right,
    Left,
    None
}

public enum PadTarget
{
    None,
    A,
    B,
    X,
    Y,
    LB,
    RB,
    Back,
    Start,
    Guide,
    LS,
    RS,
    DUp,
    DDown,
    DLeft,
    DRight,
    LT,
    RT,
    LStickUp,
    LStickDown,
    LStickLeft,
    LStickRight,
    RStickUp,
    RStickDown,
    RStickLeft,
    RStickRight
}

public enum SchematicHoldView
{
    TapAndHold,
    TapOnly,
    HoldOnly
}

public enum UnlockMode
{
    Toggle,
    Hold
}
