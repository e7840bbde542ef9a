// Stand-in for Nefarius.ViGEm.Client, the ViGEmBus driver's client library, which no package registry here serves.
// It lets the app build and run off Windows; on Windows the app uses the real package. It holds only the types and
// members that Engine.cs calls. No driver is behind it: a pad keeps the button, trigger and stick state set on it,
// Connect/Disconnect track whether it is plugged in, and SubmitReport keeps a copy of that state as the last report.
using Nefarius.ViGEm.Client.Targets;
using Nefarius.ViGEm.Client.Targets.DualShock4;
using Nefarius.ViGEm.Client.Targets.Xbox360;

namespace Nefarius.ViGEm.Client
{
    public sealed class ViGEmClient : IDisposable
    {
        public IXbox360Controller CreateXbox360Controller() => new Xbox360Controller();
        public IDualShock4Controller CreateDualShock4Controller() => new DualShock4Controller();
        public void Dispose() { }
    }
}

namespace Nefarius.ViGEm.Client.Targets
{
    /// <summary>The state of one virtual pad: what is set on it, and the copy of it that the last report presented.</summary>
    public class VirtualPad<TButton, TSlider, TAxis, TAxisValue>
        where TButton : notnull where TSlider : notnull where TAxis : notnull
    {
        public record Report(IReadOnlyDictionary<TButton, bool> Buttons, IReadOnlyDictionary<TSlider, byte> Sliders,
                             IReadOnlyDictionary<TAxis, TAxisValue> Axes, DualShock4DPadDirection DPad, byte SpecialButtons);

        private readonly Dictionary<TButton, bool> _buttons = new();
        private readonly Dictionary<TSlider, byte> _sliders = new();
        private readonly Dictionary<TAxis, TAxisValue> _axes = new();
        protected DualShock4DPadDirection _dpad = DualShock4DPadDirection.None;
        protected byte _special;

        public bool AutoSubmitReport { get; set; } = true;
        public bool IsConnected { get; private set; }
        public Report? LastReport { get; private set; }

        public void Connect() => IsConnected = true;
        public void Disconnect() => IsConnected = false;

        public void SetButtonState(TButton button, bool pressed) { _buttons[button] = pressed; Changed(); }
        public void SetSliderValue(TSlider slider, byte value) { _sliders[slider] = value; Changed(); }
        public void SetAxisValue(TAxis axis, TAxisValue value) { _axes[axis] = value; Changed(); }

        public void SubmitReport()
        {
            if (!IsConnected) throw new InvalidOperationException("The virtual pad is not plugged in.");
            LastReport = new Report(new Dictionary<TButton, bool>(_buttons), new Dictionary<TSlider, byte>(_sliders),
                                    new Dictionary<TAxis, TAxisValue>(_axes), _dpad, _special);
        }

        protected void Changed() { if (AutoSubmitReport && IsConnected) SubmitReport(); }
    }

    public interface IXbox360Controller
    {
        bool AutoSubmitReport { get; set; }
        void Connect();
        void Disconnect();
        void SetButtonState(Xbox360Button button, bool pressed);
        void SetSliderValue(Xbox360Slider slider, byte value);
        void SetAxisValue(Xbox360Axis axis, short value);
        void SubmitReport();
    }

    public interface IDualShock4Controller
    {
        bool AutoSubmitReport { get; set; }
        void Connect();
        void Disconnect();
        void SetButtonState(DualShock4Button button, bool pressed);
        void SetSliderValue(DualShock4Slider slider, byte value);
        void SetAxisValue(DualShock4Axis axis, byte value);
        void SetDPadDirection(DualShock4DPadDirection direction);
        void SetSpecialButtonsFull(byte buttons);
        void SubmitReport();
    }

    internal sealed class Xbox360Controller : VirtualPad<Xbox360Button, Xbox360Slider, Xbox360Axis, short>, IXbox360Controller { }

    internal sealed class DualShock4Controller : VirtualPad<DualShock4Button, DualShock4Slider, DualShock4Axis, byte>, IDualShock4Controller
    {
        public void SetDPadDirection(DualShock4DPadDirection direction) { _dpad = direction; Changed(); }
        public void SetSpecialButtonsFull(byte buttons) { _special = buttons; Changed(); }
    }
}

namespace Nefarius.ViGEm.Client.Targets.Xbox360
{
    public enum Xbox360Button { A, B, X, Y, LeftShoulder, RightShoulder, Back, Start, Guide, LeftThumb, RightThumb, Up, Down, Left, Right }
    public enum Xbox360Slider { LeftTrigger, RightTrigger }
    public enum Xbox360Axis { LeftThumbX, LeftThumbY, RightThumbX, RightThumbY }
}

namespace Nefarius.ViGEm.Client.Targets.DualShock4
{
    public enum DualShock4Button { Cross, Circle, Square, Triangle, ShoulderLeft, ShoulderRight, TriggerLeft, TriggerRight, ThumbLeft, ThumbRight, Options }
    public enum DualShock4DPadDirection { None, North, Northeast, East, Southeast, South, Southwest, West, Northwest }
    public enum DualShock4Slider { LeftTrigger, RightTrigger }
    public enum DualShock4Axis { LeftThumbX, LeftThumbY, RightThumbX, RightThumbY }
}
