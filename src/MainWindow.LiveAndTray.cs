/*
 * Refreshes the window's live controller and keyboard display, and runs the notification-area icon
 * and the shutdown cleanup. Live reads one engine snapshot and pushes it into the button shapes,
 * the two sets of stick dots, the text readouts and the keyboard caps. SetupTray builds the tray
 * icon and menu and hides the window when it is minimized, so the tray becomes the way back in.
 * OnClosed saves the profile, disposes the engine and removes the tray icon, in that order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WF = System.Windows.Forms;

namespace AlvoFen
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static brushes shared by every refresh, so drawing reuses these objects instead of
        /// allocating new ones.
        /// </summary>
        private static readonly Brush DarkBtnFill = new SolidColorBrush(Color.FromRgb(34, 34, 43));
        private static readonly Brush DarkInk = new SolidColorBrush(Color.FromRgb(26, 12, 36));
        private static readonly Brush WhiteGrad = new LinearGradientBrush(Colors.White, Color.FromRgb(223, 206, 232), 0);
        private static readonly Brush OnFill = new SolidColorBrush(Color.FromRgb(61, 220, 151));
        private static readonly Brush PinkFill = new SolidColorBrush(Color.FromRgb(246, 135, 179));
        private static readonly Brush SelStroke = new SolidColorBrush(Color.FromRgb(255, 200, 87));
        private static readonly Brush DefStroke = new SolidColorBrush(Color.FromRgb(72, 72, 90));
        private static readonly Brush MappedCapBg = new SolidColorBrush(Color.FromRgb(74, 34, 88)); // '#4A2258'
        private static readonly Brush UnmappedCapBg = new SolidColorBrush(Color.FromRgb(44, 22, 56)); // '#2C1638'
        private static readonly string[] PreviewCategories = { "On Foot", "Aiming", "Melee", "Land / Water Vehicles", "Aircraft", "Bicycle" };

        /// <summary>
        /// Each entry pairs a pad target with two canvas coordinates, a size, a label glyph and a
        /// flag. The LS and RS coordinates match the stick centres that Live moves its dots around:
        /// (465,250) and (585,312).
        /// </summary>
        private static readonly PadSpot[] Spots =
        {
            new(PadTarget.LT, 465, 162, 16, "LT", true),  new(PadTarget.RT, 615, 162, 16, "RT", true),
            new(PadTarget.LB, 455, 192, 15, "LB", true),  new(PadTarget.RB, 625, 192, 15, "RB", true),
            new(PadTarget.Guide, 540, 218, 15, "❖", false),
            new(PadTarget.Back, 512, 250, 9, "⧉", false), new(PadTarget.Start, 568, 250, 9, "≡", false),
            new(PadTarget.Y, 618, 226, 13, "Y", false), new(PadTarget.X, 596, 248, 13, "X", false),
            new(PadTarget.B, 640, 248, 13, "B", false), new(PadTarget.A, 618, 270, 13, "A", false),
            new(PadTarget.LS, 465, 250, 22, "L", false), new(PadTarget.RS, 585, 312, 22, "R", false),
            new(PadTarget.DUp, 502, 294, 10, "▲", false), new(PadTarget.DDown, 502, 330, 10, "▼", false),
            new(PadTarget.DLeft, 484, 312, 10, "◀", false), new(PadTarget.DRight, 520, 312, 10, "▶", false),
        };

        private static readonly string[] AllScenarioOptions = { "All", "On Foot", "Land / Water Vehicles", "Melee", "Aiming", "Aircraft", "Bicycle" };

        /// <summary>
        /// Reads Snapshot once and uses that one object for every widget below, so all readouts in
        /// a refresh come from the same value.
        /// </summary>
        private void Live()
        {
            var s = _engine.Snapshot;
            foreach (var (t, sh) in _shapes)
            {
                // A trigger counts as pressed on any nonzero analog value, even when the button
                // set does not flag it.
                bool on = s.Has(t) || (t == PadTarget.LT && s.LT > 0) || (t == PadTarget.RT && s.RT > 0);
                sh.Fill = on ? OnFill : DarkBtnFill;
            }
            // Dividing by 32767 maps stick axes to about -1..1. The Y axes are negated because
            // canvas Y grows downward. For example, LX = 16384 gives 0.5, and LY = -32768 gives
            // about 1.00003, slightly past the edge.
            double nLx = s.LX / 32767.0, nLy = -s.LY / 32767.0, nRx = s.RX / 32767.0, nRy = -s.RY / 32767.0;
            // 18 is the dot's travel in pad canvas units, and 4 is subtracted from each
            // coordinate. At full right deflection the left edge is 465 + 18 - 4 = 479.
            Canvas.SetLeft(_padLsDot, 465 + nLx * 18 - 4);
            Canvas.SetTop(_padLsDot, 250 + nLy * 18 - 4);
            Canvas.SetLeft(_padRsDot, 585 + nRx * 18 - 4);
            Canvas.SetTop(_padRsDot, 312 + nRy * 18 - 4);
            // The separate stick widgets use centre 48, travel 38 and an offset of 5, so full left
            // deflection gives 48 - 38 - 5 = 5.
            Canvas.SetLeft(LsDot, 48 + nLx * 38 - 5);
            Canvas.SetTop(LsDot, 48 + nLy * 38 - 5);
            Canvas.SetLeft(RsDot, 48 + nRx * 38 - 5);
            Canvas.SetTop(RsDot, 48 + nRy * 38 - 5);
            // The width of 6 right-aligns each axis so the text stays steady. -32768 fills exactly
            // 6 characters.
            LsText.Text = $"LS: {s.LX,6}, {s.LY,6}";
            RsText.Text = $"RS: {s.RX,6}, {s.RY,6}";
            LiveText.Text = $"LT: {s.LT,3}   RT: {s.RT,3}\nButtons: {s.FormatButtons()}";
            // Blank when the engine reports no foreground process name.
            FgProc.Text = string.IsNullOrEmpty(_engine.ForegroundProcess) ? "" : "Focused: " + _engine.ForegroundProcess;
            foreach (var cap in _kbCaps)
            {
                // Caps with a code of 0 or below have no raw key to poll and keep their current
                // colour.
                if (cap.Code > 0)
                {
                    bool down = _engine.IsRawDown(cap.Code);
                    // A pressed cap gets a new brush of the same colour as OnFill on every
                    // refresh.
                    cap.TopText.Foreground = down ? new SolidColorBrush(Color.FromRgb(61, 220, 151)) : Brushes.White;
                }
            }
        }

        /// <summary>
        /// The icon is looked up in order: embedded app.ico resource, then the running executable's
        /// associated icon, then the system default. Each lookup's failure is swallowed so the next
        /// one is tried.
        /// </summary>
        private void SetupTray()
        {
            try
            {
                System.Drawing.Icon? trayIcon = null;
                try
                {
                    var res = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/app.ico", UriKind.Absolute));
                    if (res?.Stream != null)
                        using (res.Stream) { trayIcon = new System.Drawing.Icon(res.Stream); }
                }
                catch { }
                if (trayIcon == null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(Environment.ProcessPath))
                            trayIcon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath!);
                    }
                    catch { }
                }
                // Guarantees the tray always has some icon before it is created.
                if (trayIcon == null) trayIcon = System.Drawing.SystemIcons.Application;

                _tray = new WF.NotifyIcon
                {
                    Icon = trayIcon,
                    Visible = true,
                    Text = "TALNORIX NOW Pad",
                };
                // Show comes first because a hidden window must be made visible again before
                // restoring its state and focusing it.
                _tray.DoubleClick += (_, _) => { Show(); WindowState = WindowState.Normal; Activate(); };
                var menu = new WF.ContextMenuStrip();
                menu.Items.Add("Open TALNORIX NOW Pad", null, (_, _) => { Show(); WindowState = WindowState.Normal; Activate(); });
                // Calls the start button handler directly with a null sender and null arguments.
                menu.Items.Add("Start / Stop Virtual Controller", null, (_, _) => StartBtn_Click(null, null));
                // In a WinForms ToolStrip, the text "-" produces a separator line rather than a
                // clickable item.
                menu.Items.Add("-");
                // Close raises OnClosed, so exiting from the tray runs the same cleanup as closing
                // the window.
                menu.Items.Add("Exit", null, (_, _) => Close());
                _tray.ContextMenuStrip = menu;

                // Minimizing hides the window entirely, leaving the tray icon or its menu as the
                // way to restore it. If any earlier step threw, this handler is never attached.
                StateChanged += (_, _) => { if (WindowState == WindowState.Minimized) Hide(); };
            }
            catch (Exception) { }
        }

        /// <summary>
        /// SyncProfile runs while the engine is still undisposed. The tray is hidden before
        /// disposal so the icon leaves the notification area.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            SyncProfile();
            _engine.Dispose();
            try
            {
                if (_tray != null)
                {
                    _tray.Visible = false;
                    _tray.Dispose();
                }
            }
            catch { }
            base.OnClosed(e);
        }

        /// <summary>
        /// Holds the controls of one callout row together with its slot index and which side it
        /// sits on.
        /// </summary>
        private record CalloutRowUI(
            int SlotIndex,
            bool IsLeft,
            Border RowBorder,
            TextBlock ActionText,
            TextBlock KeyBadgeText,
            TextBlock GlyphText,
            Ellipse HoldRing
        );

        /// <summary>
        /// Draws a translucent curved trunk from the base to a top point shifted by tiltX, then six
        /// strokes fanning out from that top. For baseX=100, baseY=300, height=200 and tiltX=20,
        /// the top is (120,100) and the trunk's control point is (108,200).
        /// </summary>
        private void DrawPalmSilhouette(double baseX, double baseY, double height, double tiltX)
        {
            try
            {
                var innerBrush = new SolidColorBrush(Color.FromArgb(0x30, 0x10, 0x05, 0x18));
                double lastX = baseX + tiltX;
                double lastY = baseY - height;

                var controlX = baseX + tiltX * 0.4;
                var controlY = baseY - height * 0.5;
                // Invariant formatting keeps '.' as the decimal separator, which Geometry.Parse
                // path syntax requires. "0.#" rounds each coordinate to one decimal.
                var startData = FormattableString.Invariant($"M {baseX:0.#},{baseY:0.#} Q {controlX:0.#},{controlY:0.#} {lastX:0.#},{lastY:0.#}");
                var startPath = new System.Windows.Shapes.Path
                {
                    Stroke = innerBrush,
                    StrokeThickness = 11,
                    Data = Geometry.Parse(startData)
                };
                Pad.Children.Add(startPath);

                // The first three strokes end to the left of the top point (negative X offsets)
                // and the last three end to the right.
                var fingers = new[]
                {
                    FormattableString.Invariant($"M {lastX:0.#},{lastY:0.#} Q {lastX - 65:0.#},{lastY - 30:0.#} {lastX - 115:0.#},{lastY + 25:0.#}"),
                    FormattableString.Invariant($"M {lastX:0.#},{lastY:0.#} Q {lastX - 55:0.#},{lastY - 5:0.#}  {lastX - 95:0.#},{lastY + 60:0.#}"),
                    FormattableString.Invariant($"M {lastX:0.#},{lastY:0.#} Q {lastX - 35:0.#},{lastY - 55:0.#} {lastX - 75:0.#},{lastY - 25:0.#}"),
                    FormattableString.Invariant($"M {lastX:0.#},{lastY:0.#} Q {lastX + 45:0.#},{lastY - 50:0.#} {lastX + 90:0.#},{lastY - 15:0.#}"),
                    FormattableString.Invariant($"M {lastX:0.#},{lastY:0.#} Q {lastX + 65:0.#},{lastY - 20:0.#} {lastX + 115:0.#},{lastY + 30:0.#}"),
                    FormattableString.Invariant($"M {lastX:0.#},{lastY:0.#} Q {lastX + 50:0.#},{lastY + 5:0.#}  {lastX + 85:0.#},{lastY + 65:0.#}"),
                };
                foreach (var fingerData in fingers)
                {
                    var tip = new System.Windows.Shapes.Path
                    {
                        Stroke = innerBrush,
                        StrokeThickness = 7,
                        StrokeEndLineCap = PenLineCap.Round,
                        Data = Geometry.Parse(fingerData)
                    };
                    Pad.Children.Add(tip);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Formats with at most two decimals and invariant culture. For example, 3.14159 becomes
        /// "3.14" and 2.0 becomes "2".
        /// </summary>
        internal static string Fmt(double x) => x.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }
}
