/*
 * Declares the Win32 structs and P/Invoke signatures for low-level keyboard and mouse hooks, the
 * thread message loop, the cursor position, timer resolution, the input desktop and the foreground
 * window. The only logic here is hiding the system cursors. SetSystemCursorHidden and
 * RestoreSystemCursors share the _cursorsHidden flag and take the same lock, so calls from
 * different threads cannot interleave a hide with a restore.
 */
using System.Runtime.InteropServices;

namespace AlvoFen;

/// <summary>The Win32 calls the engine and the app make: low-level hooks, cursor, timer, desktop and focus.</summary>
internal static class Native
{
    /// <summary>
    /// Sequential layout keeps the fields in declaration order, so the struct matches the native
    /// layout when it is marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT { public int X, Y; }

    /// <summary>
    /// Whoever passes a delegate to SetWindowsHookEx has to keep a reference to it until
    /// UnhookWindowsHookEx; otherwise it can be garbage-collected while Windows still calls it.
    /// </summary>
    public delegate nint HookProc(int nCode, nint wParam, nint lParam);

    [StructLayout(LayoutKind.Sequential)]
    public struct KBDLLHOOKSTRUCT { public uint vkCode, scanCode, flags, time; public nint dwExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    public struct MSLLHOOKSTRUCT { public POINT pt; public uint mouseData, flags, time; public nint dwExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG { public nint hwnd; public uint message; public nint wParam, lParam; public uint time; public POINT pt; }

    [DllImport("user32.dll", SetLastError = true)]
    public static extern nint SetWindowsHookEx(int idHook, HookProc lpfn, nint hMod, uint dwThreadId);

    [DllImport("user32.dll")]
    public static extern bool UnhookWindowsHookEx(nint hhk);

    [DllImport("user32.dll")]
    public static extern nint CallNextHookEx(nint hhk, int nCode, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    public static extern int GetMessage(out MSG lpMsg, nint hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

    [DllImport("user32.dll")]
    public static extern bool PostThreadMessage(uint idThread, uint msg, nint wParam, nint lParam);

    [DllImport("kernel32.dll")]
    public static extern uint GetCurrentThreadId();

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    public static extern nint GetModuleHandle(string? lpModuleName);

    [DllImport("user32.dll")]
    public static extern bool GetCursorPos(out POINT lpPoint);

    [DllImport("user32.dll")]
    public static extern bool SetCursorPos(int x, int y);

    [DllImport("user32.dll")]
    public static extern int GetSystemMetrics(int nIndex);

    /// <summary>
    /// Every timeBeginPeriod call has to be matched by a timeEndPeriod with the same value.
    /// </summary>
    [DllImport("winmm.dll")]
    public static extern uint timeBeginPeriod(uint uPeriod);

    [DllImport("winmm.dll")]
    public static extern uint timeEndPeriod(uint uPeriod);

    /// <summary>
    /// A nonzero handle returned here has to be released with CloseDesktop.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern nint OpenInputDesktop(uint dwFlags, bool fInherit, uint dwDesiredAccess);

    [DllImport("user32.dll")]
    public static extern bool CloseDesktop(nint hDesktop);

    [DllImport("user32.dll")]
    public static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    public static extern uint GetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

    [DllImport("user32.dll")]
    private static extern nint CreateCursor(nint hInst, int xHotSpot, int yHotSpot, int nWidth, int nHeight, byte[] pvANDPlane, byte[] pvXORPlane);

    [DllImport("user32.dll")]
    private static extern bool SetSystemCursor(nint hcur, uint id);

    [DllImport("user32.dll")]
    private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, nint pvParam, uint fWinIni);

    private const uint SPI_SETCURSORS = 0x57;
    private static readonly uint[] CursorIds = { 32512, 32513, 32514, 32515, 32516, 32642, 32643, 32644, 32645, 32646, 32648, 32649, 32650, 32651 };
    private static readonly object CursorLock = new();
    private static bool _cursorsHidden;

    /// <summary>Replaces every standard system cursor with a blank one (true), or puts the user's cursors back (false).</summary>
    public static void SetSystemCursorHidden(bool hidden)
    {
        lock (CursorLock)
        {
            // Makes repeated calls with the same value do nothing, so hiding twice does not create
            // and install a second set of blank cursors.
            if (hidden == _cursorsHidden) return;
            if (!hidden) { RestoreSystemCursors(); return; }
            _cursorsHidden = true;
            // The AND plane is all ones and the XOR plane all zeros, so every pixel leaves the
            // screen unchanged and the cursor is invisible; 32*32/8 is 128 bytes, one bit per
            // pixel.
            var and = Enumerable.Repeat((byte)0xFF, 32 * 32 / 8).ToArray();
            var xor = new byte[32 * 32 / 8];
            foreach (var id in CursorIds)   // SetSystemCursor takes ownership, so each id gets its own blank cursor
                SetSystemCursor(CreateCursor(GetModuleHandle(null), 0, 0, 32, 32, and, xor), id);
        }
    }

    /// <summary>Puts the user's cursors back, whatever state the hiding was left in.</summary>
    public static void RestoreSystemCursors()
    {
        lock (CursorLock)
        {
            // SPI_SETCURSORS reloads the system cursors from the user's settings, which undoes any
            // SetSystemCursor replacement.
            SystemParametersInfo(SPI_SETCURSORS, 0, nint.Zero, 0);
            // The flag is cleared even if the cursors were never hidden, so after a restore the
            // next hide always runs.
            _cursorsHidden = false;
        }
    }
}
