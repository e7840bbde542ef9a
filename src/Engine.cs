/*
 * Turns physical keyboard and mouse input into a virtual Xbox 360 or DualShock 4 pad through the
 * ViGEm client. A background hook thread installs low-level keyboard and mouse hooks. It records
 * per-code press, tap and double-tap counters and adds up mouse offsets, swallowing handled events
 * while the engine is running, locked and the focused process matches. A second thread, started by
 * Start and ended by Stop, runs about every millisecond. It compares those counters with
 * per-binding copies to decide which bindings are active, smooths mouse motion into a stick and
 * submits the result. SetProfile swaps the compiled binding arrays under a lock that the output
 * loop also takes each tick.
 */
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Nefarius.ViGEm.Client;
using Nefarius.ViGEm.Client.Targets;
using Nefarius.ViGEm.Client.Targets.Xbox360;
using Nefarius.ViGEm.Client.Targets.DualShock4;

namespace AlvoFen;

/// <summary>
/// Input translation core. Low-level keyboard/mouse hooks swallow PC input while
/// active, compute the pad state, and a 1 ms output loop streams it to the
/// virtual controller.
/// </summary>
public sealed class Engine : IDisposable
{
    /// <summary>
    /// One-shot capture callback: the next physical key or mouse-button down is reported by name
    /// through it and swallowed. The field is cleared before the call, so only one input is
    /// captured. It runs on the hook thread, so a slow callback delays input handling.
    /// </summary>
    public volatile Action<string>? Capture;

    public Engine()
    {
        // The hook delegates are kept in readonly fields so the garbage collector cannot reclaim
        // them while the native hooks still point at them.
        _kbProc = KbHook;
        _msProc = MsHook;
        // Low-level hooks are serviced by the message loop of the thread that installs them. This
        // dedicated background thread therefore owns both hooks for the engine's whole lifetime,
        // independent of Start and Stop.
        _hookThread = new Thread(HookLoop) { IsBackground = true, Name = "TALNORIX NOW Pad hooks", Priority = ThreadPriority.Highest };
        _hookThread.Start();
    }

    /// <summary>
    /// Compiles the bindings into code/binding pairs and marks each used code in _mapped. It drops
    /// bindings whose input resolves to a code of zero or less, or whose target is None. The
    /// last-seen counters are seeded from the current global counters, so presses made before the
    /// switch do not fire as new events. New arrays replace the old ones rather than being edited,
    /// so the output loop keeps a consistent set copied under the same lock.
    /// </summary>
    public void SetProfile(Profile p)
    {
        lock (_lock)
        {
            _profile = p;
            var list = new List<CBind>();
            var m = new bool[InputNames.Max];
            foreach (var b in p.Bindings)
            {
                int c = InputNames.ToCode(b.Input);
                if (c <= 0 || b.Target == PadTarget.None) continue;
                list.Add(new CBind(c, b));
                // A code with several bindings is simply marked once; every binding for it is
                // evaluated in the output loop.
                m[c] = true;
            }
            _binds = list.ToArray();
            _mapped = m;
            _toggleState = new bool[_binds.Length];
            _lastPress = new int[_binds.Length];
            _lastTap = new int[_binds.Length];
            _lastDoubleTap = new int[_binds.Length];
            _pulseUntil = new long[_binds.Length];
            for (int i = 0; i < _binds.Length; i++)
            {
                int code = _binds[i].Code;
                _lastPress[i] = _pressCount[code];
                _lastTap[i] = _tapCount[code];
                _lastDoubleTap[i] = _doubleTapCount[code];
            }
        }
    }

    /// <summary>
    /// If already running, it returns true at once. The ViGEm client is created once and reused,
    /// but each start creates a fresh controller of the type set in ControllerType. Any failure
    /// sets Error, raises StateChanged and returns false without starting the output thread.
    /// </summary>
    public bool Start()
    {
        if (Running) return true;
        try
        {
            _client ??= new ViGEmClient();
            if (ControllerType == ControllerType.PlayStation)
            {
                _ds4Pad = _client.CreateDualShock4Controller();
                // Automatic submission is off, so Submit can set every button and axis first and
                // send them together as one report.
                _ds4Pad.AutoSubmitReport = false;
                _ds4Pad.Connect();
            }
            else
            {
                _xboxPad = _client.CreateXbox360Controller();
                _xboxPad.AutoSubmitReport = false;
                _xboxPad.Connect();
            }
            Error = null;
        }
        catch (Exception ex)
        {
            Error = "ViGEmBus driver not available: " + ex.Message;
            StateChanged?.Invoke();
            return false;
        }
        // _stop must be cleared before the thread starts, or a true left over from the last Stop
        // would end the new loop at once.
        _stop = false;
        Running = true;
        // Starting locks the mouse right away. SetLocked refuses to lock unless Running is already
        // true, which is why Running is set first.
        SetLocked(true);
        _tickThread = new Thread(TickLoop) { IsBackground = true, Name = "TALNORIX NOW Pad output", Priority = ThreadPriority.AboveNormal };
        _tickThread.Start();
        StateChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Waits at most 500 ms for the output loop to end; its finally block sends a neutral report.
    /// It then unlocks, restores cursors and disconnects the pad, ignoring disconnect errors. The
    /// hook and the process check queue this method on the thread pool instead of calling it
    /// inline.
    /// </summary>
    public void Stop()
    {
        if (!Running) return;
        _stop = true;
        _tickThread?.Join(500);
        SetLocked(false);
        Native.RestoreSystemCursors();
        Running = false;
        try { _xboxPad?.Disconnect(); } catch { }
        try { _ds4Pad?.Disconnect(); } catch { }
        _xboxPad = null;
        _ds4Pad = null;
        StateChanged?.Invoke();
    }

    public void ToggleLock() => SetLocked(!Locked);

    /// <summary>
    /// Locking saves the real cursor position, picks a centre point and warps the cursor there;
    /// unlocking shows the cursor and puts it back. Either way, pending mouse offsets, held mapped
    /// inputs and double-tap holds are cleared, so nothing stays pressed across the change.
    /// </summary>
    private void SetLocked(bool v)
    {
        if (v && !Running) v = false; // cannot lock in place if the engine is off
        if (Locked == v) return;
        if (v)
        {
            // Record actual cursor location before hiding/moving cursor
            Native.GetCursorPos(out _savedCursorPos);

            // Fallback centre, used if the monitor lookup below throws and the screen metrics are
            // unusable.
            int cx = 960, cy = 540;
            try
            {
                var screens = System.Windows.Forms.Screen.AllScreens;
                int idx = AppSettings.Instance.LockMonitorIndex;
                System.Drawing.Rectangle b;
                // A valid LockMonitorIndex picks that monitor. Otherwise the monitor under the
                // saved cursor is used, and with no screens listed GetSystemMetrics(0) and (1)
                // give the primary size. Example: a 2560x1440 monitor at Left 1920, Top 0 gives
                // centre (3200, 720).
                if (idx >= 0 && idx < screens.Length)
                    b = screens[idx].Bounds;
                else if (screens.Length > 0)
                    b = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(_savedCursorPos.X, _savedCursorPos.Y)).Bounds;
                else
                    b = new System.Drawing.Rectangle(0, 0, Native.GetSystemMetrics(0), Native.GetSystemMetrics(1));

                if (b.Width > 0 && b.Height > 0)
                {
                    cx = b.Left + b.Width / 2;
                    cy = b.Top + b.Height / 2;
                }
            }
            catch
            {
                int w = Native.GetSystemMetrics(0), h = Native.GetSystemMetrics(1);
                if (w > 0 && h > 0) { cx = w / 2; cy = h / 2; }
            }

            _centerPt = new Native.POINT { X = cx, Y = cy };
            _lastPt = _centerPt;
            _anchor = _centerPt;
            // Marks the warp so the mouse hook drops the move event it produces instead of
            // counting it as motion.
            _isResettingCursor = true;
            Native.SetCursorPos(cx, cy);
        }
        else
        {
            Native.SetSystemCursorHidden(false);
            // A saved position with no coordinate above zero, such as (0, 0) or a point left of
            // and above the primary monitor, is not restored.
            if (_savedCursorPos.X > 0 || _savedCursorPos.Y > 0)
                Native.SetCursorPos(_savedCursorPos.X, _savedCursorPos.Y);
        }
        Interlocked.Exchange(ref _accX, 0);
        Interlocked.Exchange(ref _accY, 0);
        // Only engine-held state is cleared. _rawDown keeps the physical state, and the press and
        // tap counters are untouched, so bindings see no new events.
        Array.Clear(_down);
        Array.Clear(_isDoubleTapHold);
        Locked = v;
        // Runs after Locked is set because Active reads it.
        Native.SetSystemCursorHidden(Active);
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Auto-repeat downs are ignored while the code is already down. A new press counts as a double
    /// tap when it comes within 280 ms of the previous press. Example: presses at 1000 and 1200 ms
    /// are 200 apart, so _doubleTapCount rises and the hold is flagged as a double-tap hold until
    /// release.
    /// </summary>
    private void RecordKeyDown(int code)
    {
        long now = Environment.TickCount64;
        if (!_down[code])
        {
            bool isDoubleTap = (now - _downTick[code]) <= 280;
            _downTick[code] = now;
            _down[code] = true;
            _pressCount[code]++;
            _isDoubleTapHold[code] = isDoubleTap;
            if (isDoubleTap) _doubleTapCount[code]++;
        }
    }

    /// <summary>
    /// A release within 220 ms of its recorded press counts as a tap. Example: pressed at 1000 and
    /// released at 1180 gives 180, one tap; released at 1300 gives 300, no tap. A release whose
    /// press was not recorded never counts.
    /// </summary>
    private void RecordKeyUp(int code)
    {
        long now = Environment.TickCount64;
        if (_down[code] && (now - _downTick[code]) <= 220)
            _tapCount[code]++;
        _down[code] = false;
        _isDoubleTapHold[code] = false;
    }

    // ---------------- hooks ----------------

    private void HookLoop()
    {
        // Stored so Dispose can post a quit message to this thread.
        _hookThreadId = Native.GetCurrentThreadId();
        var mod = Native.GetModuleHandle(null);
        // Hook ids 13 and 14 are the low-level keyboard and mouse hooks; thread id 0 makes them
        // system-wide.
        _kbHook = Native.SetWindowsHookEx(13, _kbProc, mod, 0);
        _msHook = Native.SetWindowsHookEx(14, _msProc, mod, 0);
        while (Native.GetMessage(out _, nint.Zero, 0, 0) > 0) ;
        // GetMessage returns 0 on the quit message that Dispose posts, which ends the loop. The
        // hooks are then removed on the same thread that installed them.
        Native.UnhookWindowsHookEx(_kbHook);
        Native.UnhookWindowsHookEx(_msHook);
    }

    /// <summary>
    /// Checks run in a fixed order, and any of them can end the event: capture, panic chord, lock
    /// key, scenario hotkeys, release of a swallowed key, then mapped or blocked downs. Returning 1
    /// keeps the event from later hooks and the target window. Anything not handled goes on through
    /// CallNextHookEx.
    /// </summary>
    private nint KbHook(int n, nint w, nint l)
    {
        // A negative hook code must be passed on untouched.
        if (n < 0) return Native.CallNextHookEx(_kbHook, n, w, l);
        var hs = Marshal.PtrToStructure<Native.KBDLLHOOKSTRUCT>(l);
        if ((hs.flags & 0x10) != 0) return Native.CallNextHookEx(_kbHook, n, w, l); // injected (our own SendInput)
        int msg = (int)w;
        // 0x100 and 0x104 are key-down and system-key-down; every other message, including both
        // key-up kinds, counts as a release.
        bool down = msg == 0x100 || msg == 0x104;
        // Masking to the low byte keeps the index below 256.
        int code = (int)hs.vkCode & 0xFF;
        // Every physical key is tracked here, mapped or not, which the Ctrl and Alt checks below
        // rely on.
        _rawDown[code] = down;

        if (down)
        {
            var cap = Capture;
            if (cap != null)
            {
                Capture = null;
                // Marking the code as swallowed makes the matching key-up get swallowed too, so
                // the focused window does not see a lone release.
                _swallowedDown[code] = true;
                cap(InputNames.ToName(code));
                return 1;
            }
        }

        // Ctrl+Alt+Del = panic: release everything and stop.
        bool ctrl = _rawDown[0xA2] | _rawDown[0xA3] | _rawDown[0x11];
        bool alt = _rawDown[0xA4] | _rawDown[0xA5] | _rawDown[0x12];
        // Delete or Backspace with any Ctrl and any Alt key held stops the engine. Stop is queued
        // so the hook returns at once, and the chord itself is passed on.
        if (Running && down && ctrl && alt && (code == 0x2E || code == 0x08))
        {
            ThreadPool.QueueUserWorkItem(_ => Stop());
            return Native.CallNextHookEx(_kbHook, n, w, l);
        }

        // Win key = unlock/lock the mouse (single tap or hold mode).
        if (Running && ProcessOk && (code == 0x5B || code == 0x5C || code == 0xC0 || hs.scanCode == 41))
        {
            var mode = _profile?.UnlockMode ?? UnlockMode.Toggle;
            if (down && !_winHeld)
            {
                _winHeld = true;
                if (mode == UnlockMode.Toggle) SetLocked(!Locked); else SetLocked(false);
            }
            else if (!down)
            {
                _winHeld = false;
                if (mode == UnlockMode.Hold) SetLocked(true);
            }
            return 1; // always swallow Win so the Start menu never opens
        }

        // scenario hotkeys (engine on): F1..F4 switch gameplay context.
        if (Active && down)
        {
            // F1 to F4 set the scenario directly and are swallowed. They also clear the
            // right-click aim flag, so releasing the right button later does not override the
            // chosen scenario.
            if (code == 0x70) { _aimSwitchedFromOnFoot = false; CurrentScenario = "On Foot"; StateChanged?.Invoke(); return 1; }
            if (code == 0x71) { _aimSwitchedFromOnFoot = false; CurrentScenario = "Land / Water Vehicles"; StateChanged?.Invoke(); return 1; }
            if (code == 0x72) { _aimSwitchedFromOnFoot = false; CurrentScenario = "Melee"; StateChanged?.Invoke(); return 1; }
            if (code == 0x73) { _aimSwitchedFromOnFoot = false; CurrentScenario = "Aiming"; StateChanged?.Invoke(); return 1; }

            // With AutoSwitchVehicleOnF set, a fresh F press flips between On Foot and Land /
            // Water Vehicles and leaves other scenarios alone. F is not swallowed here, so it
            // still reaches the mapping logic below.
            if (code == 0x46 && !_down[code])
            {
                if (AppSettings.Instance.AutoSwitchVehicleOnF)
                {
                    if (CurrentScenario.Equals("On Foot", StringComparison.OrdinalIgnoreCase))
                    {
                        CurrentScenario = "Land / Water Vehicles";
                        StateChanged?.Invoke();
                    }
                    else if (CurrentScenario.Equals("Land / Water Vehicles", StringComparison.OrdinalIgnoreCase))
                    {
                        CurrentScenario = "On Foot";
                        StateChanged?.Invoke();
                    }
                }
            }
        }

        // Release of a key whose press was swallowed: the release is recorded and swallowed too.
        // This runs even when the engine is no longer active, so keys pressed before an unlock are
        // still released in the engine.
        if (!down && _swallowedDown[code])
        {
            _swallowedDown[code] = false;
            RecordKeyUp(code);
            return 1;
        }

        // While active, mapped downs are recorded and swallowed. With BlockUnmappedKeys, every
        // other down is swallowed as well but not recorded. Key-ups that reach this point are
        // passed on.
        if (Active)
        {
            bool mapped = _mapped[code];
            if (down)
            {
                if (mapped) RecordKeyDown(code);
                if (mapped || (_profile?.BlockUnmappedKeys ?? false))
                {
                    _swallowedDown[code] = true;
                    return 1;
                }
            }
        }
        return Native.CallNextHookEx(_kbHook, n, w, l);
    }

    /// <summary>
    /// Each mouse message is reduced to an input code and a down flag: 1, 2 and 4 for left, right
    /// and middle, and 5 or 6 for the side buttons. The wheel codes only ever arrive as a down.
    /// Moves keep code 0 and are handled separately.
    /// </summary>
    private nint MsHook(int n, nint w, nint l)
    {
        if (n < 0) return Native.CallNextHookEx(_msHook, n, w, l);
        var ms = Marshal.PtrToStructure<Native.MSLLHOOKSTRUCT>(l);
        if ((ms.flags & 1) != 0) return Native.CallNextHookEx(_msHook, n, w, l); // injected
        int msg = (int)w;
        int code = 0;
        bool? down = null;
        switch (msg)
        {
            case 0x201: code = 1; down = true; break;     // LBUTTONDOWN
            case 0x202: code = 1; down = false; break;    // LBUTTONUP
            case 0x204: code = 2; down = true; break;     // RBUTTONDOWN
            case 0x205: code = 2; down = false; break;    // RBUTTONUP
            case 0x207: code = 4; down = true; break;     // MBUTTONDOWN
            case 0x208: code = 4; down = false; break;    // MBUTTONUP
            // The high word of mouseData names the side button; 1 gives code 5 and anything else
            // gives 6.
            case 0x20B: code = (ms.mouseData >> 16) == 1 ? 5 : 6; down = true; break; // XBUTTON1/2
            case 0x20C: code = (ms.mouseData >> 16) == 1 ? 5 : 6; down = false; break;
            // The high word is a signed wheel delta, so a positive value means up.
            case 0x20A: code = (short)(ms.mouseData >> 16) > 0 ? InputNames.WheelUp : InputNames.WheelDown; down = true; break; // WHEEL up/down
        }
        // Only codes below 256 are written here; wheel state is also set each tick by the output
        // loop from the pulse deadlines.
        if (code > 0 && code < 256 && down.HasValue) _rawDown[code] = down.Value;

        if (down == true && code != 0)
        {
            var cap = Capture;
            if (cap != null)
            {
                Capture = null;
                if (code < 256) _swallowedDown[code] = true;
                cap(InputNames.ToName(code));
                return 1;
            }
        }

        // Releasing the right button ends an aim that the right-click auto-switch started and
        // returns to On Foot. This runs before the Active test, so it also happens while unlocked.
        if (down == false && code == 2 && _aimSwitchedFromOnFoot)
        {
            _aimSwitchedFromOnFoot = false;
            CurrentScenario = "On Foot";
            StateChanged?.Invoke();
        }

        // Release of a swallowed button is recorded and swallowed, keeping press and release
        // paired for the target window.
        if (down == false && code != 0 && code < 256 && _swallowedDown[code])
        {
            _swallowedDown[code] = false;
            RecordKeyUp(code);
            return 1;
        }

        if (!Active) return Native.CallNextHookEx(_msHook, n, w, l);

        // Pressing the right button while On Foot switches to Aiming when
        // AutoSwitchAimOnRightClick is set, and the flag remembers that the switch was automatic.
        // The click itself still goes through the mapping checks below.
        if (code == 2 && down == true && AppSettings.Instance.AutoSwitchAimOnRightClick &&
            CurrentScenario.Equals("On Foot", StringComparison.OrdinalIgnoreCase))
        {
            _aimSwitchedFromOnFoot = true;
            CurrentScenario = "Aiming";
            StateChanged?.Invoke();
        }

        if (msg == 0x200) // WM_MOUSEMOVE -> raw deltas, cursor re-centred (jump events absorbed)
        {
            // The first move landing exactly on the centre after a warp is the warp's own event,
            // so it is dropped.
            if (_isResettingCursor && ms.pt.X == _centerPt.X && ms.pt.Y == _centerPt.Y)
            {
                _isResettingCursor = false;
                _lastPt = ms.pt;
                return 1;
            }
            _isResettingCursor = false;

            // While active, every move is swallowed, so the offset from the centre is taken as
            // this event's motion. Example: with centre (960, 540), an event at (967, 536) adds 7
            // to _accX and -4 to _accY.
            int dx = ms.pt.X - _centerPt.X;
            int dy = ms.pt.Y - _centerPt.Y;
            if (dx != 0 || dy != 0)
            {
                // Interlocked, because the output loop reads and resets these totals on its own
                // thread.
                Interlocked.Add(ref _accX, dx); 
                Interlocked.Add(ref _accY, dy);
                Volatile.Write(ref _lastMoveTick, Environment.TickCount64);
            }
            return 1;
        }

        // Mapped button downs are swallowed. A wheel notch has no release, so it starts a 70 ms
        // pulse and bumps the press counter. Other buttons are recorded as held and marked
        // swallowed, so their release is caught above. Unmapped clicks pass through.
        if (code != 0 && down == true && _mapped[code])
        {
            long now = Environment.TickCount64;
            if (code == InputNames.WheelUp) { _wheelUpUntil = now + 70; _pressCount[code]++; }      // wheel up -> pulse
            else if (code == InputNames.WheelDown) { _wheelDownUntil = now + 70; _pressCount[code]++; }
            else { RecordKeyDown(code); _swallowedDown[code] = true; }
            return 1;
        }
        return Native.CallNextHookEx(_msHook, n, w, l);
    }

    // ---------------- output loop ----------------

    private void TickLoop()
    {
        // Requesting 1 ms timer resolution lets Sleep(1) return close to one millisecond; it is
        // paired with timeEndPeriod in the finally block. ax and ay carry the smoothed mouse
        // velocity from one iteration to the next.
        Native.timeBeginPeriod(1);
        var sw = Stopwatch.StartNew();
        double prevMs = 0, ax = 0, ay = 0;
        long nextProcCheck = 0;
        try
        {
            while (!_stop)
            {
                Thread.Sleep(1);
                double md = sw.Elapsed.TotalMilliseconds;
                // dt is the real frame time in milliseconds, floored at 0.25 for the smoothing
                // step below.
                double dt = Math.Max(0.25, md - prevMs);
                prevMs = md;
                long now = Environment.TickCount64;
                // The desktop and foreground-process check runs every 250 ms rather than every
                // tick.
                if (now >= nextProcCheck) { nextProcCheck = now + 250; CheckProcess(); }

                Profile p;
                CBind[] binds;
                bool[] toggleState; int[] lastPress, lastTap, lastDoubleTap; long[] pulseUntil;
                // The profile and per-binding arrays are copied as one set under the lock, so a
                // concurrent SetProfile cannot mix old and new arrays within a tick.
                lock (_lock) { p = _profile!; binds = _binds; toggleState = _toggleState; lastPress = _lastPress; lastTap = _lastTap; lastDoubleTap = _lastDoubleTap; pulseUntil = _pulseUntil; }
                // With no profile yet, the tick is skipped without submitting, so the pad keeps
                // its last report.
                if (p == null) continue;

                uint btn = 0;
                double lt = 0, rt = 0, lx = 0, ly = 0, rx = 0, ry = 0;
                bool on = Active;

                // Wheel codes read as held in both state tables while their 70 ms pulse lasts.
                _down[InputNames.WheelUp] = _rawDown[InputNames.WheelUp] = now < _wheelUpUntil;
                _down[InputNames.WheelDown] = _rawDown[InputNames.WheelDown] = now < _wheelDownUntil;

                if (on)
                {
                    // ovCodes marks each code that has a binding for exactly the current scenario.
                    var ovCodes = ScenarioOverrides(binds, CurrentScenario);
                    for (int i = 0; i < binds.Length; i++)
                    {
                        var (code, b) = binds[i];
                        // A binding is skipped when it has no scenario or All while its code has a
                        // binding for the current scenario, or when it names another scenario.
                        // Skipped bindings resync their counters, so presses made meanwhile do not
                        // fire once they become eligible again.
                        if (((string.IsNullOrEmpty(b.Scenario) || b.Scenario.Equals("All", StringComparison.OrdinalIgnoreCase)) && ovCodes[code]) ||
                            (!string.IsNullOrEmpty(b.Scenario) && !b.Scenario.Equals("All", StringComparison.OrdinalIgnoreCase) && !b.Scenario.Equals(CurrentScenario, StringComparison.OrdinalIgnoreCase)))
                        {
                            lastPress[i] = _pressCount[code];
                            lastTap[i] = _tapCount[code];
                            lastDoubleTap[i] = _doubleTapCount[code];
                            continue;
                        }

                        // hardEvent means a new press, tap or double tap since this binding last
                        // looked; isHeld is the continuous state. Each activator derives them by
                        // comparing the global counters with this binding's copies.
                        bool hardEvent = false;
                        bool isHeld = false;

                        switch (b.Activator)
                        {
                            case KeyActivator.Regular:
                                isHeld = _down[code];
                                if (_pressCount[code] != lastPress[i]) { lastPress[i] = _pressCount[code]; hardEvent = true; }
                                break;
                            case KeyActivator.SingleTap:
                                if (_tapCount[code] != lastTap[i]) { lastTap[i] = _tapCount[code]; hardEvent = true; }
                                break;
                            case KeyActivator.LongHold:
                                // LongHold counts as held only after 260 ms; its press event fires
                                // on the first tick past that point, once per press.
                                isHeld = _down[code] && (now - _downTick[code] >= 260);
                                if (isHeld && _pressCount[code] != lastPress[i]) { lastPress[i] = _pressCount[code]; hardEvent = true; }
                                break;
                            case KeyActivator.DoubleTap:
                                // DoubleTap is held only for a press that began as a double tap.
                                isHeld = _down[code] && _isDoubleTapHold[code];
                                if (_doubleTapCount[code] != lastDoubleTap[i]) { lastDoubleTap[i] = _doubleTapCount[code]; hardEvent = true; }
                                break;
                        }

                        // Hold follows isHeld, plus a 90 ms pulse for single taps and a 140 ms
                        // pulse for double taps, so a quick tap still shows up. Turbo with TurboMs
                        // 50 alternates 50 ms on and 50 ms off while held; values below 10 act as
                        // 10.
                        bool active = false;
                        switch (b.Mode)
                        {
                            case BindMode.Hold:
                                if (b.Activator == KeyActivator.SingleTap && hardEvent) pulseUntil[i] = now + 90;
                                else if (b.Activator == KeyActivator.DoubleTap && hardEvent) pulseUntil[i] = now + 140;
                                active = isHeld || now < pulseUntil[i];
                                break;
                            case BindMode.TapPulse:
                                if (hardEvent) pulseUntil[i] = now + 90;
                                active = now < pulseUntil[i];
                                break;
                            case BindMode.HoldPulse:
                                // HoldPulse keeps the output on for 650 ms after each event, and a
                                // new event restarts the window.
                                if (hardEvent) pulseUntil[i] = now + 650;
                                active = now < pulseUntil[i];
                                break;
                            case BindMode.Toggle:
                                // Toggle state persists across ticks and is reset to off by
                                // SetProfile.
                                if (hardEvent) toggleState[i] = !toggleState[i];
                                active = toggleState[i];
                                break;
                            case BindMode.Turbo:
                                active = isHeld && (now / Math.Max(10, b.TurboMs)) % 2 == 0;
                                break;
                        }

                        if (active)
                        {
                            // Amount is a percentage clamped to 0..100. Triggers take the largest
                            // active value, stick directions add up so opposite ones cancel, and
                            // any other target sets the button bit numbered by its enum value.
                            double v = Math.Clamp(b.Amount, 0, 100) / 100.0;
                            switch (b.Target)
                            {
                                case PadTarget.LT: lt = Math.Max(lt, v); break;
                                case PadTarget.RT: rt = Math.Max(rt, v); break;
                                case PadTarget.LStickUp: ly += v; break;
                                case PadTarget.LStickDown: ly -= v; break;
                                case PadTarget.LStickLeft: lx -= v; break;
                                case PadTarget.LStickRight: lx += v; break;
                                case PadTarget.RStickUp: ry += v; break;
                                case PadTarget.RStickDown: ry -= v; break;
                                case PadTarget.RStickLeft: rx -= v; break;
                                case PadTarget.RStickRight: rx += v; break;
                                default: btn |= (uint)(1 << (int)b.Target); break;
                            }
                        }
                    }
                    // Stick sums longer than 1 are pulled back onto the unit circle.
                    Circle(ref lx, ref ly);
                    Circle(ref rx, ref ry);
                }

                // Offsets gathered since the last tick are taken and reset even when the mouse is
                // not mapped, so they cannot pile up.
                int mx = Interlocked.Exchange(ref _accX, 0);
                int my = Interlocked.Exchange(ref _accY, 0);
                var m = p.Mouse;
                if (on && m.Stick != MouseStick.None)
                {
                    // The smoothing window N is clamped to 2..40 ms. Example: with N = 10 and dt =
                    // 1, f is about 0.905, and a steady 10 counts per tick settles ax near 1 /
                    // 0.095, about 10.5.
                    double N = Math.Clamp(m.SmoothingMs, 2.0, 40.0);
                    double f = Math.Exp(-dt / N);   // frame-rate independent EMA: feel is stable at any poll rate
                    ax = ax * f + mx / N;
                    ay = ay * f + my / N;
                    long idle = now - Volatile.Read(ref _lastMoveTick);
                    // After more than max(14, 1.4 N) ms with no motion, the velocity shrinks by
                    // 0.45 per tick and snaps to zero below 0.015, so the stick recentres quickly.
                    if (mx == 0 && my == 0 && idle > Math.Max(14.0, N * 1.4))
                    {
                        ax *= 0.45; ay *= 0.45;
                        if (Math.Abs(ax) < 0.015) ax = 0;
                        if (Math.Abs(ay) < 0.015) ay = 0;
                    }
                    // Dividing sensitivity by 60 gives stick units: ax = 3 with SensitivityX = 20
                    // gives 1.0. Screen Y grows downward, so Y is negated before the optional
                    // invert.
                    double dxCounts = ax * m.SensitivityX / 60.0;
                    double dyCounts = -ay * m.SensitivityY / 60.0;
                    if (m.InvertY) dyCounts = -dyCounts;
                    double mag = Math.Sqrt(dxCounts * dxCounts + dyCounts * dyCounts);
                    // Motion below 0.003 is ignored. Otherwise the direction is kept and the
                    // length remapped. Example: mag 0.5 with Curve 2 and AntiDeadzone 20 gives
                    // curve 0.25 and scale 0.2 + 0.8 × 0.25 = 0.4. Any larger motion deflects the
                    // stick at least to the anti-deadzone floor.
                    if (mag > 0.003)
                    {
                        double curve = Math.Min(1.0, Math.Pow(Math.Min(mag, 1.0), Math.Max(0.1, m.Curve)));
                        double floor = Math.Clamp(m.AntiDeadzone, 0, 95) / 100.0;
                        double scale = Math.Min(1.0, floor + (1 - floor) * curve);
                        double sx = dxCounts / mag * scale, sy = dyCounts / mag * scale;
                        // Mouse output is added on top of the bound stick directions and clamped
                        // per axis to -1..1.
                        if (m.Stick == MouseStick.Right) { rx = Math.Clamp(rx + sx, -1, 1); ry = Math.Clamp(ry + sy, -1, 1); }
                        else { lx = Math.Clamp(lx + sx, -1, 1); ly = Math.Clamp(ly + sy, -1, 1); }
                    }
                }
                else ax = ay = 0;

                Submit(btn, lt, rt, lx, ly, rx, ry);
            }
        }
        finally
        {
            // A neutral report is sent however the loop ends, so no button or axis stays held on
            // the pad.
            Submit(0, 0, 0, 0, 0, 0, 0);
            Native.timeEndPeriod(1);
        }
    }

    /// <summary>
    /// The result is cached by array identity and scenario name. SetProfile always installs a new
    /// binds array, so a profile change or a scenario switch rebuilds it, and other ticks reuse it.
    /// Example: with a Space binding for no scenario and another for Melee, Space counts as
    /// overridden only in Melee.
    /// </summary>
    private bool[] ScenarioOverrides(CBind[] binds, string scenario)
    {
        if (binds == _ovBinds && string.Equals(scenario, _ovScenario, StringComparison.OrdinalIgnoreCase)) return _ovCodes;
        var ov = new bool[InputNames.Max];
        foreach (var (code, b) in binds)
            if (!string.IsNullOrEmpty(b.Scenario) && b.Scenario.Equals(scenario, StringComparison.OrdinalIgnoreCase)) ov[code] = true;
        _ovCodes = ov; _ovBinds = binds; _ovScenario = scenario;
        return ov;
    }

    /// <summary>
    /// Scales a stick vector longer than 1 back onto the unit circle, keeping its direction: (1, 1)
    /// has length 1.414 and becomes (0.707, 0.707). Shorter vectors are unchanged.
    /// </summary>
    private static void Circle(ref double x, ref double y)
    {
        double m = Math.Sqrt(x * x + y * y);
        if (m > 1.0) { x /= m; y /= m; }
    }

    /// <summary>
    /// Maps -1..1 to a signed 16-bit axis: 0.5 gives Math.Round(16383.5) = 16384 under
    /// round-half-to-even, and -1 gives -32767.
    /// </summary>
    private static short Ax(double v) => (short)Math.Clamp(Math.Round(v * 32767), -32768, 32767);

    /// <summary>
    /// Always publishes the new snapshot to Snapshot, then sends it to whichever pad is connected,
    /// but only if it differs from the last report sent. Triggers become 0..255, so 0.5 gives
    /// Math.Round(127.5) = 128.
    /// </summary>
    private void Submit(uint btnMask, double lt, double rt, double lx, double ly, double rx, double ry)
    {
        var s = new PadSnapshot
        {
            ButtonsMask = btnMask,
            LT = (byte)Math.Round(Math.Clamp(lt, 0, 1) * 255),
            RT = (byte)Math.Round(Math.Clamp(rt, 0, 1) * 255),
            LX = Ax(lx), LY = Ax(ly), RX = Ax(rx), RY = Ax(ry)
        };

        void Btn(Xbox360Button w, PadTarget t) => _xboxPad!.SetButtonState(w, s.Has(t));
        void DsBtn(DualShock4Button w, PadTarget t) => _ds4Pad!.SetButtonState(w, s.Has(t));

        Snapshot = s;
        if (_xboxPad == null && _ds4Pad == null) return;
        if (_hasSent && s.ButtonsMask == _lastSent.ButtonsMask && s.LT == _lastSent.LT && s.RT == _lastSent.RT &&
            s.LX == _lastSent.LX && s.LY == _lastSent.LY && s.RX == _lastSent.RX && s.RY == _lastSent.RY) return; // nothing changed since the last report
        // Recorded before sending; any exception from the pad calls is caught below and ignored.
        _lastSent = s; _hasSent = true;
        try
        {
            if (_ds4Pad != null)
            {
                DsBtn(DualShock4Button.Cross, PadTarget.A);
                DsBtn(DualShock4Button.Circle, PadTarget.B);
                DsBtn(DualShock4Button.Square, PadTarget.X);
                DsBtn(DualShock4Button.Triangle, PadTarget.Y);
                DsBtn(DualShock4Button.ShoulderLeft, PadTarget.LB);
                DsBtn(DualShock4Button.ShoulderRight, PadTarget.RB);
                DsBtn(DualShock4Button.TriggerLeft, PadTarget.LT);
                DsBtn(DualShock4Button.TriggerRight, PadTarget.RT);
                DsBtn(DualShock4Button.ThumbLeft, PadTarget.LS);
                DsBtn(DualShock4Button.ThumbRight, PadTarget.RS);
                DsBtn(DualShock4Button.Options, PadTarget.Start);

                // Guide and Back go into the DualShock 4 special-button byte as bits 0x01 and
                // 0x02.
                byte special = 0;
                if (s.Has(PadTarget.Guide)) special |= 0x01;
                if (s.Has(PadTarget.Back)) special |= 0x02;
                _ds4Pad.SetSpecialButtonsFull(special);

                bool up = s.Has(PadTarget.DUp);
                bool down = s.Has(PadTarget.DDown);
                bool left = s.Has(PadTarget.DLeft);
                bool right = s.Has(PadTarget.DRight);

                // The four d-pad flags collapse into one of eight directions. Diagonals are
                // checked first, and a conflicting pair falls through the order below, so up
                // together with down gives North.
                var dir = DualShock4DPadDirection.None;
                if (up && right) dir = DualShock4DPadDirection.Northeast;
                else if (up && left) dir = DualShock4DPadDirection.Northwest;
                else if (down && right) dir = DualShock4DPadDirection.Southeast;
                else if (down && left) dir = DualShock4DPadDirection.Southwest;
                else if (up) dir = DualShock4DPadDirection.North;
                else if (down) dir = DualShock4DPadDirection.South;
                else if (left) dir = DualShock4DPadDirection.West;
                else if (right) dir = DualShock4DPadDirection.East;
                _ds4Pad.SetDPadDirection(dir);

                _ds4Pad.SetSliderValue(DualShock4Slider.LeftTrigger, s.LT);
                _ds4Pad.SetSliderValue(DualShock4Slider.RightTrigger, s.RT);

                // Signed axes are shifted to 0..65535 and divided by 257 into a byte: 0 gives
                // 32768 / 257 = 127, 32767 gives 255 and -32768 gives 0. Y is negated first, so
                // pushing up gives a small byte value.
                byte lsx = (byte)Math.Clamp((s.LX + 32768) / 257, 0, 255);
                byte lsy = (byte)Math.Clamp((-s.LY + 32768) / 257, 0, 255);
                byte rsx = (byte)Math.Clamp((s.RX + 32768) / 257, 0, 255);
                byte rsy = (byte)Math.Clamp((-s.RY + 32768) / 257, 0, 255);

                _ds4Pad.SetAxisValue(DualShock4Axis.LeftThumbX, lsx);
                _ds4Pad.SetAxisValue(DualShock4Axis.LeftThumbY, lsy);
                _ds4Pad.SetAxisValue(DualShock4Axis.RightThumbX, rsx);
                _ds4Pad.SetAxisValue(DualShock4Axis.RightThumbY, rsy);

                _ds4Pad.SubmitReport();
            }
            else if (_xboxPad != null)
            {
                // The Xbox 360 report takes every button, the d-pad included, as its own flag, and
                // the signed axes unchanged.
                Btn(Xbox360Button.A, PadTarget.A);
                Btn(Xbox360Button.B, PadTarget.B);
                Btn(Xbox360Button.X, PadTarget.X);
                Btn(Xbox360Button.Y, PadTarget.Y);
                Btn(Xbox360Button.LeftShoulder, PadTarget.LB);
                Btn(Xbox360Button.RightShoulder, PadTarget.RB);
                Btn(Xbox360Button.Back, PadTarget.Back);
                Btn(Xbox360Button.Start, PadTarget.Start);
                Btn(Xbox360Button.Guide, PadTarget.Guide);
                Btn(Xbox360Button.LeftThumb, PadTarget.LS);
                Btn(Xbox360Button.RightThumb, PadTarget.RS);
                Btn(Xbox360Button.Up, PadTarget.DUp);
                Btn(Xbox360Button.Down, PadTarget.DDown);
                Btn(Xbox360Button.Left, PadTarget.DLeft);
                Btn(Xbox360Button.Right, PadTarget.DRight);

                _xboxPad.SetSliderValue(Xbox360Slider.LeftTrigger, s.LT);
                _xboxPad.SetSliderValue(Xbox360Slider.RightTrigger, s.RT);
                _xboxPad.SetAxisValue(Xbox360Axis.LeftThumbX, s.LX);
                _xboxPad.SetAxisValue(Xbox360Axis.LeftThumbY, s.LY);
                _xboxPad.SetAxisValue(Xbox360Axis.RightThumbX, s.RX);
                _xboxPad.SetAxisValue(Xbox360Axis.RightThumbY, s.RY);

                _xboxPad.SubmitReport();
            }
        }
        catch { }
    }

    /// <summary>
    /// While running, an input desktop that cannot be opened with access denied stops the engine
    /// and skips the rest. ProcessOk is true with no profile, with OnlyWhenProcessFocused off, with
    /// an empty process list, or when a trimmed entry matches the foreground name ignoring case.
    /// Held keys are cleared, the cursor updated and StateChanged raised only when ProcessOk
    /// changes.
    /// </summary>
    private void CheckProcess()
    {
        var p = _profile;
        // Stays empty when there is no foreground window or its process cannot be read.
        string name = "";

        // Detect UAC-elevated secure desktop / lockscreen (Ctrl+Alt+Del prompt)
        if (Running)
        {
            var hDesk = Native.OpenInputDesktop(0, false, 1);
            if (hDesk == nint.Zero)
            {
                var err = Marshal.GetLastWin32Error();
                if (err == 5) // ERROR_ACCESS_DENIED (e.g. UAC prompt on Winlogon desktop)
                {
                    // Log off the pad instantly on UAC prompts to protect system security
                    ThreadPool.QueueUserWorkItem(_ => Stop());
                    return;
                }
            }
            else
            {
                Native.CloseDesktop(hDesk);
            }
        }

        var hwnd = Native.GetForegroundWindow();
        if (hwnd != nint.Zero)
        {
            try
            {
                Native.GetWindowThreadProcessId(hwnd, out uint pid);
                using var proc = Process.GetProcessById((int)pid);
                // ProcessName has no extension, so .exe is appended to compare with entries such
                // as game.exe.
                name = proc.ProcessName + ".exe";
            }
            catch {}
        }
        ForegroundProcess = name;
        bool ok = p == null || !p.OnlyWhenProcessFocused || p.Processes.Count == 0 ||
                  p.Processes.Any(x => string.Equals(x.Trim(), name, StringComparison.OrdinalIgnoreCase));
        if (ok != ProcessOk)
        {
            ProcessOk = ok;
            // Losing focus clears engine-held state, so nothing stays pressed while input passes
            // through.
            if (!ok) Array.Clear(_down);
            Native.SetSystemCursorHidden(Active);
            StateChanged?.Invoke();
        }
    }

    /// <summary>
    /// After stopping, posts message 0x12 (WM_QUIT) to the hook thread. This ends its GetMessage
    /// loop so it removes both hooks, and the ViGEm client is then disposed.
    /// </summary>
    public void Dispose()
    {
        Stop();
        Native.RestoreSystemCursors();
        if (_hookThreadId != 0) Native.PostThreadMessage(_hookThreadId, 0x12, 0, 0);
        _client?.Dispose();
    }

    // ---------------- state ----------------
    public event Action? StateChanged;
    public bool Running { get; private set; }
    public bool Locked { get; private set; }
    /// <summary>
    /// Input is translated and swallowed only when all three hold.
    /// </summary>
    public bool Active => Running && Locked && ProcessOk;
    public bool ProcessOk { get; private set; } = true;
    /// <summary>
    /// Read by Start, so a change takes effect at the next Start.
    /// </summary>
    public ControllerType ControllerType { get; set; }
    public string ForegroundProcess { get; private set; } = "";
    public string? Error { get; private set; }

    /// <summary>
    /// Set by the hook thread and by callers; every comparison against it ignores case.
    /// </summary>
    public string CurrentScenario { get; set; } = "On Foot";

    /// <summary>
    /// True when the input is physically down or held by the engine, which includes a running wheel
    /// pulse.
    /// </summary>
    public bool IsRawDown(int code) => code > 0 && code < InputNames.Max && (_rawDown[code] || _down[code]);

    private readonly object _lock = new();
    private Profile? _profile;
    private CBind[] _binds = Array.Empty<CBind>();
    private bool[] _mapped = new bool[InputNames.Max];
    /// <summary>
    /// _down holds engine-held state for mapped inputs and is cleared on lock changes and focus
    /// loss; _rawDown mirrors the physical state of every input the hooks see.
    /// </summary>
    private readonly bool[] _down = new bool[InputNames.Max];
    private readonly bool[] _rawDown = new bool[InputNames.Max];
    /// <summary>
    /// Per-code event counters that only grow. Each binding detects new events by comparing them
    /// with its own last-seen copy, so one binding reading an event does not hide it from another.
    /// </summary>
    private readonly int[] _pressCount = new int[InputNames.Max];
    private readonly int[] _tapCount = new int[InputNames.Max];
    private readonly int[] _doubleTapCount = new int[InputNames.Max];
    private readonly long[] _downTick = new long[InputNames.Max];
    private readonly bool[] _isDoubleTapHold = new bool[InputNames.Max];
    /// <summary>
    /// Codes whose down was swallowed, so their matching up is swallowed as well.
    /// </summary>
    private readonly bool[] _swallowedDown = new bool[InputNames.Max];
    /// <summary>
    /// Indexed like _binds and replaced together with it in SetProfile.
    /// </summary>
    private bool[] _toggleState = Array.Empty<bool>();
    private int[] _lastPress = Array.Empty<int>();
    private int[] _lastTap = Array.Empty<int>();
    private int[] _lastDoubleTap = Array.Empty<int>();
    private long[] _pulseUntil = Array.Empty<long>();

    /// <summary>
    /// Mouse offsets added by the hook and drained each tick by the output loop.
    /// </summary>
    private int _accX, _accY;
    private long _wheelUpUntil, _wheelDownUntil;
    private long _lastMoveTick;
    private Native.POINT _anchor;
    private Native.POINT _savedCursorPos;
    private Native.POINT _centerPt;
    private Native.POINT _lastPt;
    private volatile bool _isResettingCursor;
    private bool _winHeld;
    private bool _aimSwitchedFromOnFoot;
    private Thread? _hookThread, _tickThread;
    private uint _hookThreadId;
    private nint _kbHook, _msHook;
    private readonly Native.HookProc _kbProc, _msProc;
    private volatile bool _stop;
    private ViGEmClient? _client;
    private IXbox360Controller? _xboxPad;
    private IDualShock4Controller? _ds4Pad;
    /// <summary>
    /// Last computed pad state, updated every tick even when no pad is connected.
    /// </summary>
    public PadSnapshot Snapshot;
    private PadSnapshot _lastSent; private bool _hasSent;
    /// <summary>
    /// Cache key and result for ScenarioOverrides.
    /// </summary>
    private CBind[]? _ovBinds;
    private string? _ovScenario;
    private bool[] _ovCodes = new bool[InputNames.Max];

    /// <summary>
    /// Pairs an input code with its binding. The code is resolved once in SetProfile, so the output
    /// loop can index the state tables directly.
    /// </summary>
    private record struct CBind(int Code, Binding B);
}
